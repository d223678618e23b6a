/*
 * Stand-in for the slot-machine game's charms (global PowerupScript, PowerupCategory): each charm
 * has an identifier, a category and a rarity; the static lists hold the charms not bought, the
 * equipped row, the drawer and the discard pile, and Equip, PutInDrawer_Quick and ThrowAway move
 * a charm between them.
 */
public enum PowerupCategory { Other, Stat }

public partial class PowerupScript
{
    public enum Rarity { Common, Uncommon, MildlyRare, Rare, VeryRare, Legendary }

    public static readonly List<PowerupScript> list_NotBought = new();
    public static readonly List<PowerupScript> list_EquippedNormal = new();
    public static readonly List<PowerupScript> list_Drawer = new();
    public static readonly List<PowerupScript> list_ThrownAway = new();
    /// <summary>How often RefreshPlacementAll was called.</summary>
    public static int refreshPlacementAllCalls;

    public string identifier;
    public PowerupCategory category;
    public Rarity rarity;

    public bool IsCommon() => rarity == Rarity.Common;
    public bool IsUncommon() => rarity == Rarity.Uncommon;
    public bool IsMildlyRare() => rarity == Rarity.MildlyRare;
    public bool IsRare() => rarity == Rarity.Rare;
    public bool IsVeryRare() => rarity == Rarity.VeryRare;
    public bool IsLegendary() => rarity == Rarity.Legendary;

    /// <summary>Takes the charm out of whichever list holds it; null if none does.</summary>
    private static PowerupScript Take(string identifier, params List<PowerupScript>[] from)
    {
        foreach (List<PowerupScript> list in from)
        {
            PowerupScript charm = list.Find(p => p.identifier == identifier);
            if (charm == null) continue;
            list.Remove(charm);
            return charm;
        }
        return null;
    }

    public static void Equip(string identifier)
    {
        PowerupScript charm = Take(identifier, list_NotBought, list_Drawer, list_ThrownAway);
        if (charm != null) list_EquippedNormal.Add(charm);
    }

    /// <summary>Moves an equipped charm to the drawer; false if it isn't equipped.</summary>
    public static bool PutInDrawer_Quick(string identifier)
    {
        PowerupScript charm = Take(identifier, list_EquippedNormal);
        if (charm == null) return false;
        list_Drawer.Add(charm);
        return true;
    }

    public static void ThrowAway(string identifier, bool option)
    {
        PowerupScript charm = Take(identifier, list_EquippedNormal);
        if (charm != null) list_ThrownAway.Add(charm);
    }

    public static void RefreshPlacementAll() => refreshPlacementAllCalls++;
}

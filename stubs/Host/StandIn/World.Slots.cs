/*
 * Stand-in for a run of the slot-machine game: coins, debt partly deposited, clover tickets,
 * spins, interest, multipliers and odds above the floors the effects refuse at, unbought charms
 * of every rarity (some of the Stat category) and a full row of equipped charms.
 */
namespace StandIn;

public static partial class World
{
    public static void LoadSlots()
    {
        var data = GameplayData.Instance = new GameplayData
        {
            coins = 1500,
            debt = 400,
            depositedCoins = 200,
            cloverTickets = 6,
            spinsLeft = 5,
            interestRate = 5,
            allSymbolsMultiplier = 3,
            allPatternsMultiplier = 3,
            _666Chance = 0.1f,
            maxEquippablePowerups = 4,
        };
        foreach (SymbolScript.Kind kind in Enum.GetValues<SymbolScript.Kind>())
        {
            data.symbolChance[kind] = 2f;
            data.symbolCoinsValueExtra[kind] = 10;
        }
        foreach (PatternScript.Kind kind in Enum.GetValues<PatternScript.Kind>()) data.patternValueExtra[kind] = 1.0;

        PowerupScript.list_NotBought.Clear();
        PowerupScript.list_EquippedNormal.Clear();
        PowerupScript.list_Drawer.Clear();
        PowerupScript.list_ThrownAway.Clear();
        PowerupScript.refreshPlacementAllCalls = 0;
        foreach (PowerupScript.Rarity rarity in Enum.GetValues<PowerupScript.Rarity>())
        {
            PowerupScript.list_NotBought.Add(new PowerupScript { identifier = rarity + "Charm", rarity = rarity });
            PowerupScript.list_NotBought.Add(new PowerupScript { identifier = rarity + "Stat", rarity = rarity, category = PowerupCategory.Stat });
        }
        for (int i = 1; i <= data.maxEquippablePowerups; i++)
            PowerupScript.list_EquippedNormal.Add(new PowerupScript { identifier = "Equipped" + i });
    }
}

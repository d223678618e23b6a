/*
 * Stand-in for the drug statuses of the game under Il2CppScheduleOne: each one, applied to the
 * player or to an NPC, is listed among its statuses until cleared; six of them also set the player's
 * flag of that name (Disorienting sets Disoriented, Paranoia Paranoid) while they last.
 */
namespace Il2CppScheduleOne.Effects;

using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;

public abstract partial class Effect
{
    public string Name => GetType().Name;

    public void ApplyToPlayer(Player player)
    {
        player.Statuses.Add(Name);
        SetFlag(player, true);
    }

    public void ClearFromPlayer(Player player)
    {
        player.Statuses.Remove(Name);
        SetFlag(player, false);
    }

    /// <summary>Sets or clears the player's flag of this status, for the six that have one.</summary>
    private void SetFlag(Player player, bool on)
    {
        switch (Name)
        {
            case "Disorienting": player.Disoriented = on; break;
            case "Paranoia": player.Paranoid = on; break;
            case "Schizophrenic": player.Schizophrenic = on; break;
            case "Seizure": player.Seizure = on; break;
            case "Slippery": player.Slippery = on; break;
            case "Sneaky": player.Sneaky = on; break;
        }
    }

    public void ApplyToNPC(NPC npc) => npc.Statuses.Add(Name);
}

public partial class Spicy : Effect { }
public partial class AntiGravity : Effect { }
public partial class Athletic : Effect { }
public partial class Balding : Effect { }
public partial class BrightEyed : Effect { }
public partial class Calming : Effect { }
public partial class CalorieDense : Effect { }
public partial class Cyclopean : Effect { }
public partial class Disorienting : Effect { }
public partial class Electrifying : Effect { }
public partial class Energizing : Effect { }
public partial class Euphoric : Effect { }
public partial class Explosive : Effect { }
public partial class Focused : Effect { }
public partial class Foggy : Effect { }
public partial class Gingeritis : Effect { }
public partial class Glowie : Effect { }
public partial class Jennerising : Effect { }
public partial class Laxative : Effect { }
public partial class Lethal : Effect { }
public partial class LongFaced : Effect { }
public partial class Munchies : Effect { }
public partial class Paranoia : Effect { }
public partial class Refreshing : Effect { }
public partial class Schizophrenic : Effect { }
public partial class Sedating : Effect { }
public partial class Seizure : Effect { }
public partial class Shrinking : Effect { }
public partial class Slippery : Effect { }
public partial class Smelly : Effect { }
public partial class Sneaky : Effect { }
public partial class ThoughtProvoking : Effect { }
public partial class Toxic : Effect { }
public partial class TropicThunder : Effect { }
public partial class Zombifying : Effect { }

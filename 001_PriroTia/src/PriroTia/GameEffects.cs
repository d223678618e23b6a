/*
 * Turns incoming effect requests into changes to the running game and answers each with an
 * EffectResponse. Each public effect first runs read-only checks on location, player health,
 * followers, structures or equipment, and returns Retry with a viewer-facing reason when it can't
 * land now. Otherwise it passes the change to Apply as a closure, which answers Success, or
 * Failure if the closure throws EffectFailedException. Numeric effects take their amount from the
 * request code after the first underscore. Shared helpers find the player, match follower info to
 * brains, enroll followers with or without the base scene loaded, and read private game fields by
 * reflection.
 */
using BepInEx;
using ConnectorLib.JSON;
using HarmonyLib;
using Lamb.UI;
using MMBiomeGeneration;
using MMTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RoboRyanTron.Unite2017.Audio;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using static StructuresData;

namespace PriroTia;

public static class GameEffects
{
    /// <summary>
    /// Reports whether the player is in a crusade location. It returns true only for the
    /// FollowerLocation values listed below, and false for Base and every other value. Every "must
    /// be on a crusade" check in this class goes through it, so a location missing from this list
    /// makes all of those effects retry there.
    /// </summary>
    public static bool isDungeon()
    {
        switch (PlayerFarming.Location)
        {
            case (FollowerLocation)7:
            case (FollowerLocation)8:
            case (FollowerLocation)9:
            case (FollowerLocation)10:
            case (FollowerLocation)11:
            case (FollowerLocation)12:
            case (FollowerLocation)13:
            case (FollowerLocation)14:
            case (FollowerLocation)15:
            case (FollowerLocation)16:
            case (FollowerLocation)17:
            case (FollowerLocation)18:
            case (FollowerLocation)31:
            case (FollowerLocation)33:
            case (FollowerLocation)34:
            case (FollowerLocation)35:
            case (FollowerLocation)36:
            case (FollowerLocation)37:
            case (FollowerLocation)38:
            case (FollowerLocation)39:
            case (FollowerLocation)40:
            case (FollowerLocation)41:
            case (FollowerLocation)42:
            case (FollowerLocation)43:
            case (FollowerLocation)44:
            case (FollowerLocation)45:
            case (FollowerLocation)46:
            case (FollowerLocation)47:
            case (FollowerLocation)48:
            case (FollowerLocation)49:
            case (FollowerLocation)50:
            case (FollowerLocation)51:
            case (FollowerLocation)53:
            case (FollowerLocation)55:
            case (FollowerLocation)56:
            case (FollowerLocation)57:
            case (FollowerLocation)58:
            case (FollowerLocation)59:
            case (FollowerLocation)60:
            case (FollowerLocation)61:
            case (FollowerLocation)62:
            case (FollowerLocation)67:
            case (FollowerLocation)68:
            case (FollowerLocation)69:
            case (FollowerLocation)70:
            case (FollowerLocation)72:
            case (FollowerLocation)73:
            case (FollowerLocation)74:
            case (FollowerLocation)75:
            case (FollowerLocation)76:
            case (FollowerLocation)77:
            case (FollowerLocation)78:
            case (FollowerLocation)81:
            case (FollowerLocation)84:
            case (FollowerLocation)86:
            case (FollowerLocation)87:
            case (FollowerLocation)93:
            case (FollowerLocation)95:
            case (FollowerLocation)96:
            case (FollowerLocation)97:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the level used for weapon changes and never goes below 1. It tries the player's live
    /// weapon level first, then the level stored for the run, then 1. Example: live level 0 and run
    /// level 5 give 5; both 0 give 1.
    /// </summary>
    private static int GetCurrentWeaponLevel()
    {
        var level = PlayerFarming.Instance.currentWeaponLevel;
        if (level <= 0)
        {
            level = DataManager.Instance.CurrentRunWeaponLevel;
        }
        return level > 0 ? level : 1;
    }

    /// <summary>
    /// Picks the weapon to equip from a family value and a variant offset. It tries baseType +
    /// bonus first, then baseType alone. A value is accepted only if it is a defined EquipmentType
    /// and EquipmentManager has weapon data for it. When neither passes it returns
    /// EquipmentType.None, which callers turn into a Retry. Example: baseType 200 with bonus 3
    /// yields 203 if that value is defined and has data, else 200 if that one does, else None.
    /// </summary>
    private static EquipmentType ResolveWeaponVariant(int baseType, int bonus)
    {
        var candidate = baseType + bonus;
        if (Enum.IsDefined(typeof(EquipmentType), candidate) && EquipmentManager.GetWeaponData((EquipmentType)candidate) != null)
        {
            return (EquipmentType)candidate;
        }
        if (Enum.IsDefined(typeof(EquipmentType), baseType) && EquipmentManager.GetWeaponData((EquipmentType)baseType) != null)
        {
            return (EquipmentType)baseType;
        }
        return EquipmentType.None;
    }

    /// <summary>
    /// Response builders shared by every effect. Each copies the request ID so the reply pairs with
    /// its request. The reason text given to Retry and Fail is what the viewer sees.
    /// </summary>
    private static EffectResponse Success(EffectRequest req) => new(req.ID, EffectStatus.Success);
    private static EffectResponse Retry(EffectRequest req, string reason) => new(req.ID, EffectStatus.Retry, reason);
    private static EffectResponse Fail(EffectRequest req, string reason) => new(req.ID, EffectStatus.Failure, reason);

    /// <summary>
    /// Runs the mutating part of an effect after its checks have passed. Only EffectFailedException
    /// is turned into a Failure carrying its message, and it is logged first. Any other exception
    /// is not caught here. If the action returns normally the answer is Success, even when the
    /// action changed nothing.
    /// </summary>
    private static EffectResponse Apply(EffectRequest req, Action action)
    {
        try
        {
            action();
        }
        catch (EffectFailedException e)
        {
            PriroTiaMod.Instance.Logger.LogInfo($"Effect '{req.code}' failed: {e.Message}");
            return Fail(req, e.Message);
        }
        return Success(req);
    }

    /// <summary>
    /// Parses the integer after the first underscore of the effect code, ignoring anything after a
    /// second underscore. Example: 'wood_-25' gives -25 and 'fervour_50_x' gives 50. A code without
    /// an underscore throws IndexOutOfRangeException, and a non-numeric part throws
    /// FormatException. Callers invoke this before Apply, so neither exception becomes a Failure
    /// response.
    /// </summary>
    private static int CodeValue(EffectRequest req) => int.Parse(req.code.Split('_')[1]);

    /// <summary>
    /// Finds the object tagged Player and its Health component. It returns false when either is
    /// missing; the out values may then be null, and callers answer Retry.
    /// </summary>
    private static bool TryGetPlayerHealth(out GameObject player, out Health health)
    {
        player = GameObject.FindWithTag("Player");
        health = player != null ? player.GetComponent<Health>() : null;
        return player != null && health != null;
    }

    /// <summary>
    /// Location 51 counts as a boss fight outright. Anywhere else, the biome generator's current
    /// room decides. A missing generator or room means no boss fight.
    /// </summary>
    private static bool InBossFight()
    {
        if (PlayerFarming.Location == (FollowerLocation)51)
        {
            return true;
        }
        var gen = BiomeGenerator.Instance;
        return gen != null && gen.CurrentRoom != null && gen.CurrentRoom.IsBoss;
    }

    /// <summary>
    /// True when at least one entry of Health.team2 is alive. KillEnemies and KillBoss use it as
    /// their precondition.
    /// </summary>
    internal static bool HasLivingEnemy()
    {
        // Iterates a copy of the shared team2 list. A null entry, or one with HP at or below zero,
        // does not count as living.
        foreach (Health h in new List<Health>(Health.team2))
        {
            if (h != null && h.HP > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the FollowerBrain whose Info.ID matches the given follower info by scanning
    /// FollowerBrain.AllBrains. It returns null when the follower has no brain, so every caller
    /// null-checks the result or skips that follower.
    /// </summary>
    private static FollowerBrain FindBrain(FollowerInfo info)
    {
        foreach (FollowerBrain brain in FollowerBrain.AllBrains)
        {
            if (brain != null && brain.Info != null && brain.Info.ID == info.ID)
            {
                return brain;
            }
        }
        return null;
    }

    /// <summary>
    /// Deals 1 damage to the player, with the player as the source. Unlike the other health effects
    /// it has no crusade check. Its minimum of 2 counts only HP and spirit hearts; blue and black
    /// hearts are ignored.
    /// </summary>
    public static EffectResponse Money100(EffectRequest req)
    {
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        // Example: HP 1 and spirit hearts 1 pass; HP 1 alone retries.
        if (health.HP + health.SpiritHearts < 2)
        {
            return Retry(req, "The Lamb doesn't have enough health left.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.DealDamage(1, player, player.transform.position);
        });
    }

    /// <summary>
    /// Poisons the player during a crusade. It retries when the player already has an ailment, is
    /// immune to all stasis, is poison immune (including, for the player, immunity reported by
    /// TrinketManager), or cannot be poisoned at the moment. This way a stacked or ignored status
    /// never reports success.
    /// </summary>
    public static EffectResponse Poison(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        // All the refusal conditions are joined with OR, so any single one of them is enough to
        // retry.
        if (health.IsAilemented || health.IsImmuneToAllStasis || health.PoisonImmune
            || (health.isPlayer && TrinketManager.IsPoisonImmune(PlayerFarming.Instance)) || !health.CanBePoisoned)
        {
            return Retry(req, "The Lamb can't be poisoned right now.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.AddPoison(player, 6);
        });
    }

    /// <summary>
    /// Clears poison from the player during a crusade. Whether the player is poisoned is read from
    /// the private poisonCounter field of Health by reflection, and -1 is taken to mean not
    /// poisoned. If that field does not exist, getProperty throws NullReferenceException instead of
    /// retrying.
    /// </summary>
    public static EffectResponse RemPoison(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        // The boxed field value is unboxed as int, so a field of any other type throws
        // InvalidCastException here.
        if ((int)getProperty(health, "poisonCounter") == -1)
        {
            return Retry(req, "The Lamb isn't poisoned.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.ClearPoison();
        });
    }

    /// <summary>
    /// Freezes the player during a crusade, gated like Poison by any existing ailment, stasis
    /// immunity, IceImmune and CanBeIced. AddIce takes no source object.
    /// </summary>
    public static EffectResponse Ice(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.IsAilemented || health.IsImmuneToAllStasis || health.IceImmune || !health.CanBeIced)
        {
            return Retry(req, "The Lamb can't be frozen right now.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.AddIce();
        });
    }

    /// <summary>
    /// Mirrors RemPoison, using the private iceCounter field, where -1 means not frozen.
    /// </summary>
    public static EffectResponse RemIce(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if ((int)getProperty(health, "iceCounter") == -1)
        {
            return Retry(req, "The Lamb isn't frozen.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.ClearIce();
        });
    }

    /// <summary>
    /// Electrifies the player during a crusade with the player as the source. It is gated like
    /// Poison by any existing ailment, stasis immunity, ElectrifiedImmune and CanBeElectrified.
    /// </summary>
    public static EffectResponse Electric(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.IsAilemented || health.IsImmuneToAllStasis || health.ElectrifiedImmune || !health.CanBeElectrified)
        {
            return Retry(req, "The Lamb can't be electrified right now.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.AddElectrified(player);
        });
    }

    /// <summary>
    /// Mirrors RemPoison, using the private electrifiedCounter field, where -1 means not
    /// electrified.
    /// </summary>
    public static EffectResponse RemElectric(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if ((int)getProperty(health, "electrifiedCounter") == -1)
        {
            return Retry(req, "The Lamb isn't electrified.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.ClearElectrified();
        });
    }

    /// <summary>
    /// Charms the player during a crusade, gated by any existing ailment, stasis immunity,
    /// CharmImmune and CanBeCharmed.
    /// </summary>
    public static EffectResponse Charm(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.IsAilemented || health.IsImmuneToAllStasis || health.CharmImmune || !health.CanBeCharmed)
        {
            return Retry(req, "The Lamb can't be charmed right now.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.AddCharm();
        });
    }

    /// <summary>
    /// Mirrors RemPoison, using the private charmCounter field, where -1 means not charmed.
    /// </summary>
    public static EffectResponse RemCharm(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if ((int)getProperty(health, "charmCounter") == -1)
        {
            return Retry(req, "The Lamb isn't charmed.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.ClearCharm();
        });
    }

    /// <summary>
    /// Kills the player during a crusade by dealing 9999 damage from the player itself. There is no
    /// health minimum, so it succeeds whenever the player is found.
    /// </summary>
    public static EffectResponse Kill(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.DealDamage(9999, player, player.transform.position);
        });
    }

    /// <summary>
    /// Deals 1 damage during a crusade. The check adds every heart pool (HP, spirit, blue and
    /// black) and requires at least 2, so a single point of total health is never hit. Example: HP
    /// 1 plus 1 blue heart (total 2) passes; HP 1 alone retries.
    /// </summary>
    public static EffectResponse Damage(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.HP + health.SpiritHearts + health.BlueHearts + health.BlackHearts < 2)
        {
            return Retry(req, "The Lamb doesn't have enough health left.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.DealDamage(1, player, player.transform.position);
        });
    }

    /// <summary>
    /// Same as Damage but with 4 damage. It requires a combined total of at least 5, so by that sum
    /// at least one point remains. Example: total 5 passes and leaves 1; total 4 retries.
    /// </summary>
    public static EffectResponse Damage4(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.HP + health.SpiritHearts + health.BlueHearts + health.BlackHearts < 5)
        {
            return Retry(req, "The Lamb doesn't have enough health left.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.DealDamage(4, player, player.transform.position);
        });
    }

    /// <summary>
    /// Brings the player down to their last point instead of killing them. After the
    /// combined-health check (at least 2), it zeroes the black, blue and spirit heart pools, sets
    /// HP to 2, and then deals 1 damage through DealDamage rather than only writing the field.
    /// </summary>
    public static EffectResponse DamageAll(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.HP + health.SpiritHearts + health.BlueHearts + health.BlackHearts < 2)
        {
            return Retry(req, "The Lamb doesn't have enough health left.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            // The extra pools are cleared before HP is written. With those pools at zero, the 1
            // damage that follows is taken against the HP of 2 set here.
            health.BlackHearts = 0;
            health.BlueHearts = 0;
            health.SpiritHearts = 0;
            health.HP = 2;
            health.DealDamage(1, player, player.transform.position);
        });
    }

    /// <summary>
    /// Adds or removes a percentage of the player's maximum fervour (faithAmmo.Total) during a
    /// crusade, once curses are unlocked. The percentage is the code value and may be negative.
    /// </summary>
    public static EffectResponse Fervour(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!DataManager.Instance.EnabledSpells)
        {
            return Retry(req, "Curses haven't been unlocked yet.");
        }
        int amount = CodeValue(req);
        // Converts the percentage into ammo units, truncating toward zero. Example: Total 12 with
        // code value 25 gives 3; with -50 it gives -6. A value so small that the product truncates
        // to 0 falls through to the empty check.
        amount = (int)(PlayerFarming.Instance.playerSpells.faithAmmo.Total * amount / 100);
        // A positive amount needs room below Total. A zero or negative amount needs some ammo
        // left. An amount of 0 with ammo present passes and changes nothing.
        if (amount > 0)
        {
            if (PlayerFarming.Instance.playerSpells.faithAmmo.Ammo >= PlayerFarming.Instance.playerSpells.faithAmmo.Total)
            {
                return Retry(req, "Fervour is already full.");
            }
        }
        else if (PlayerFarming.Instance.playerSpells.faithAmmo.Ammo == 0)
        {
            return Retry(req, "Fervour is already empty.");
        }
        return Apply(req, () =>
        {
            // Clamps the change so ammo stays within 0..Total. Example: Total 10, Ammo 2, amount
            // -5 becomes -2; Ammo 8, amount +5 becomes +2.
            if (amount + PlayerFarming.Instance.playerSpells.faithAmmo.Ammo < 0)
            {
                amount = (int)-PlayerFarming.Instance.playerSpells.faithAmmo.Ammo;
            }
            if (amount + PlayerFarming.Instance.playerSpells.faithAmmo.Ammo > PlayerFarming.Instance.playerSpells.faithAmmo.Total)
            {
                amount = (int)(PlayerFarming.Instance.playerSpells.faithAmmo.Total - PlayerFarming.Instance.playerSpells.faithAmmo.Ammo);
            }
            // The amount is negated for UseAmmo, so a gain is passed as negative usage and a loss
            // as positive usage.
            PlayerFarming.Instance.playerSpells.faithAmmo.UseAmmo(0 - amount);
        });
    }

    /// <summary>
    /// The six resource effects share GiveOrTakeItem. Only the item type and the word used in the
    /// retry message differ.
    /// </summary>
    public static EffectResponse Coins(EffectRequest req)
    {
        return GiveOrTakeItem(req, InventoryItem.ITEM_TYPE.GOLD_REWARD, "coins");
    }

    public static EffectResponse Wood(EffectRequest req)
    {
        return GiveOrTakeItem(req, InventoryItem.ITEM_TYPE.WOOD, "wood");
    }

    public static EffectResponse Stone(EffectRequest req)
    {
        return GiveOrTakeItem(req, InventoryItem.ITEM_TYPE.STONE, "stone");
    }

    public static EffectResponse Bone(EffectRequest req)
    {
        return GiveOrTakeItem(req, InventoryItem.ITEM_TYPE.BONE, "bones");
    }

    public static EffectResponse Meat(EffectRequest req)
    {
        return GiveOrTakeItem(req, InventoryItem.ITEM_TYPE.MEAT, "meat");
    }

    public static EffectResponse Berries(EffectRequest req)
    {
        return GiveOrTakeItem(req, InventoryItem.ITEM_TYPE.BERRY, "berries");
    }

    /// <summary>
    /// A negative code value removes that many items straight from the inventory. A zero or
    /// positive value drops that many single-item pickups around the player. Taking never removes a
    /// partial amount: holding 3 stone, 'stone_-5' retries. Neither branch checks the location. A
    /// value of 0 spawns nothing and still reports success.
    /// </summary>
    private static EffectResponse GiveOrTakeItem(EffectRequest req, InventoryItem.ITEM_TYPE type, string itemName)
    {
        int amount = CodeValue(req);
        if (amount < 0)
        {
            InventoryItem item = Inventory.GetItemByType(type);
            // A missing inventory entry counts as zero held, so any negative amount retries.
            if (item == null || item.quantity < -amount)
            {
                return Retry(req, $"Not enough {itemName} to take.");
            }
            // ChangeItemQuantity receives the negative amount unchanged, so -5 removes five.
            return Apply(req, () => Inventory.ChangeItemQuantity(type, amount, 0));
        }
        GameObject player = GameObject.FindWithTag("Player");
        if (player == null)
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        return Apply(req, () =>
        {
            // Each unit becomes its own pickup: 'coins_10' spawns ten separate gold pickups that
            // scatter independently.
            for (int i = 0; i < amount; i++)
            {
                // Each pickup starts one unit toward negative z from the player. Its speed is
                // between 2.5 and 4, and its angle is from 180 to 359, because integer
                // Random.Range excludes its upper bound.
                InventoryItem.Spawn(type, 1, player.transform.position + Vector3.back).SetInitialSpeedAndDiraction(3f + UnityEngine.Random.Range(-0.5f, 1f), 270 + UnityEngine.Random.Range(-90, 90));
            }
        });
    }

    /// <summary>
    /// The four directional teleports pass a one-room step to TeleportBy. On the room grid's y
    /// axis, up is -1 and down is +1.
    /// </summary>
    public static EffectResponse TeleLeft(EffectRequest req)
    {
        return TeleportBy(req, -1, 0);
    }

    public static EffectResponse TeleUp(EffectRequest req)
    {
        return TeleportBy(req, 0, -1);
    }

    public static EffectResponse TeleRight(EffectRequest req)
    {
        return TeleportBy(req, 1, 0);
    }

    public static EffectResponse TeleDown(EffectRequest req)
    {
        return TeleportBy(req, 0, 1);
    }

    /// <summary>
    /// Moves the player one room in the given direction during a crusade. It refuses when the
    /// minimap has teleporting disabled, when there is no biome generator or current room, or when
    /// BiomeRoom.GetRoom finds nothing at the neighbouring grid coordinates.
    /// </summary>
    private static EffectResponse TeleportBy(EffectRequest req, int dx, int dy)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (ActivateMiniMap.DisableTeleporting || BiomeGenerator.Instance == null || BiomeGenerator.Instance.CurrentRoom == null)
        {
            return Retry(req, "Teleporting is disabled here.");
        }
        BiomeRoom room = BiomeGenerator.Instance.CurrentRoom;
        // Example: from room (2, 3), TeleUp looks for a room at (2, 2) and retries if there is
        // none.
        if (BiomeRoom.GetRoom(room.x + dx, room.y + dy) == null)
        {
            return Retry(req, "There's no room in that direction.");
        }
        return Apply(req, () =>
        {
            // PlaceAndPositionPlayer runs after the room change, so the player is positioned in
            // the room just entered.
            BiomeGenerator.ChangeRoom(new Vector2Int(dx, dy));
            RoomManager.Instance.PlaceAndPositionPlayer();
        });
    }

    /// <summary>
    /// Sends the player back to the biome's start room during a crusade, under the same teleport
    /// gates as TeleportBy.
    /// </summary>
    public static EffectResponse TeleStart(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (ActivateMiniMap.DisableTeleporting || BiomeGenerator.Instance == null || BiomeGenerator.Instance.CurrentRoom == null)
        {
            return Retry(req, "Teleporting is disabled here.");
        }
        BiomeRoom room = BiomeGenerator.Instance.CurrentRoom;
        // The start coordinates come from the private StartX and StartY fields of BiomeGenerator
        // by reflection. They are read before Apply, so the same values drive both the
        // already-there check and the move.
        int sx = (int)getProperty(BiomeGenerator.Instance, "StartX");
        int sy = (int)getProperty(BiomeGenerator.Instance, "StartY");
        if (room.x == sx && room.y == sy)
        {
            return Retry(req, "The Lamb is already in the starting room.");
        }
        return Apply(req, () =>
        {
            BiomeGenerator.ChangeRoom(sx, sy);
            RoomManager.Instance.PlaceAndPositionPlayer();
        });
    }

    /// <summary>
    /// Leaves the crusade for the scene 'Base Biome 1' through GameManager.ToShip. Apart from being
    /// on a crusade, nothing is checked.
    /// </summary>
    public static EffectResponse TeleBase(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        return Apply(req, () => GameManager.ToShip("Base Biome 1"));
    }

    /// <summary>
    /// Each cast effect hands CastSpell a closure that fires one specific spell from the player's
    /// spell component, with the player object as caster.
    /// </summary>
    public static EffectResponse CastBlast(EffectRequest req)
    {
        return CastSpell(req, (player) => PlayerFarming.Instance.playerSpells.Spell_EnemyBlast(player: player));
    }

    public static EffectResponse CastFireball(EffectRequest req)
    {
        return CastSpell(req, (player) => PlayerFarming.Instance.playerSpells.Spell_Fireball(EquipmentType.Helix_Fireball, player: player));
    }

    public static EffectResponse CastSlash(EffectRequest req)
    {
        return CastSpell(req, (player) => PlayerFarming.Instance.playerSpells.Spell_MegaSlash(player: player));
    }

    public static EffectResponse CastProjectile(EffectRequest req)
    {
        return CastSpell(req, (player) => PlayerFarming.Instance.playerSpells.Spell_ProjectileAOE(player: player));
    }

    /// <summary>
    /// Fires the tentacle ritual without changing the equipped curse for good. It remembers the
    /// current curse, switches the spell to Spell_TentacleRitual at the run's curse level, casts,
    /// and then sets the remembered curse back at that same level.
    /// </summary>
    public static EffectResponse CastTentacle(EffectRequest req)
    {
        return CastSpell(req, (player) =>
        {
            EquipmentType original = PlayerFarming.Instance.currentCurse;
            PlayerFarming.Instance.playerSpells.SetSpell(EquipmentType.Spell_TentacleRitual, DataManager.Instance.CurrentRunCurseLevel);
            PlayerFarming.Instance.playerSpells.Spell_Tentacle(player: player);
            PlayerFarming.Instance.playerSpells.SetSpell(original, DataManager.Instance.CurrentRunCurseLevel);
        });
    }

    /// <summary>
    /// Shared gate and setup for the cast effects. It requires a crusade and unlocked curses.
    /// Inside Apply it finds the player, copies the facing angle into AimAngle, and then invokes
    /// the cast.
    /// </summary>
    private static EffectResponse CastSpell(EffectRequest req, Action<GameObject> cast)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!DataManager.Instance.EnabledSpells)
        {
            return Retry(req, "Curses haven't been unlocked yet.");
        }
        return Apply(req, () =>
        {
            GameObject player = GameObject.FindWithTag("Player");
            // The player's StateMachine sits in a private 'state' field of the spell component and
            // is read by reflection. Its LookAngle becomes the aim, so the spell goes where the
            // player faces.
            StateMachine state = (StateMachine)getProperty(PlayerFarming.Instance.playerSpells, "state");
            PlayerFarming.Instance.playerSpells.AimAngle = state.LookAngle;
            cast(player);
        });
    }

    /// <summary>
    /// Makes every follower poop or vomit while PriroTiaMod.ForceSpecialPoops is set. Unlike
    /// most effects, being away from base or having no followers answers Failure rather than Retry.
    /// </summary>
    public static EffectResponse ForcePoopAndPuke(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Fail(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Fail(req, "The cult has no followers.");
        }
        return Apply(req, () =>
        {
            // The flag is true only for the duration of this call. The finally block clears it
            // even if the call throws, so it cannot stay set for later poop or vomit events.
            PriroTiaMod.ForceSpecialPoops = true;
            try
            {
                FollowerManager.MakeAllFollowersPoopOrVomit();
            }
            finally
            {
                PriroTiaMod.ForceSpecialPoops = false;
            }
        });
    }

    /// <summary>
    /// Draws two random tarot cards for the player into PriroTiaMod.tarotCard and tarotCard2,
    /// then starts the mod's GiveTarot coroutine. Either draw may come back null; the effect
    /// retries only when both do.
    /// </summary>
    public static EffectResponse GiveTarot(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        // Both draws happen during the check, before Apply, so the two fields are filled before
        // the coroutine is started. Apply reports Success as soon as the coroutine has been
        // started.
        PriroTiaMod.tarotCard = TarotCards.DrawRandomCard(PlayerFarming.Instance);
        PriroTiaMod.tarotCard2 = TarotCards.DrawRandomCard(PlayerFarming.Instance);
        if (PriroTiaMod.tarotCard == null && PriroTiaMod.tarotCard2 == null)
        {
            return Retry(req, "No tarot cards are left to draw.");
        }
        return Apply(req, () => PriroTiaMod.Instance.StartCoroutine(PriroTiaMod.Instance.GiveTarot()));
    }

    /// <summary>
    /// Removes one random tarot card from the current run during a crusade. It retries when the
    /// player's RunTrinkets list is empty.
    /// </summary>
    public static EffectResponse RemoveTarot(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (PlayerFarming.Instance.RunTrinkets.Count == 0)
        {
            return Retry(req, "The Lamb has no tarot cards to take.");
        }
        return Apply(req, () => TrinketManager.RemoveRandomTrinket(PlayerFarming.Instance));
    }

    public static EffectResponse SpawnEnemy(EffectRequest req)
    {
        return SpawnEnemies(req, 1);
    }

    public static EffectResponse SpawnEnemiesPack(EffectRequest req)
    {
        return SpawnEnemies(req, 3);
    }

    /// <summary>
    /// Spawns count random enemies during a crusade, provided EnemySpawnHelper reports that the
    /// room allows spawning and has a source to spawn from. SpawnEnemy asks for one and
    /// SpawnEnemiesPack for three. The room checks run once, not once per enemy.
    /// </summary>
    private static EffectResponse SpawnEnemies(EffectRequest req, int count)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!EnemySpawnHelper.CanSpawnInCurrentRoom() || !EnemySpawnHelper.HasSpawnSource())
        {
            return Retry(req, "Enemies can't be spawned in this room.");
        }
        return Apply(req, () =>
        {
            for (int i = 0; i < count; i++)
            {
                EnemySpawnHelper.SpawnRandomEnemy();
            }
        });
    }

    /// <summary>
    /// Spawns a demon tied to a random cult follower during a crusade. The follower is picked at
    /// check time. The first argument to SpawnDemon is a random integer from 0 to 6, because
    /// integer Random.Range excludes its upper bound of 7.
    /// </summary>
    public static EffectResponse SpawnHelper(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        FollowerInfo follower = DataManager.Instance.Followers[UnityEngine.Random.Range(0, DataManager.Instance.Followers.Count)];
        return Apply(req, () => BiomeGenerator.Instance.SpawnDemon(UnityEngine.Random.Range(0, 7), follower.ID));
    }

    /// <summary>
    /// Kills one random living, enabled enemy from Health.team2 during a crusade, but never during
    /// a boss fight. The target is picked during the check, and the closure reuses it.
    /// </summary>
    public static EffectResponse KillEnemy(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (InBossFight())
        {
            return Retry(req, "Not available during a boss fight.");
        }
        List<Health> candidates = new();
        foreach (Health h in new List<Health>(Health.team2))
        {
            if (h != null && h.HP > 0 && h.enabled)
            {
                candidates.Add(h);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "No enemies to kill.");
        }
        Health target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () =>
        {
            // The target's invincible flag is cleared and its component enabled before the
            // positive-infinity hit from the player.
            target.invincible = false;
            target.enabled = true;
            target.DealDamage(float.PositiveInfinity, PlayerFarming.Instance.gameObject, Vector3.zero, false, Health.AttackTypes.Heart, true, Health.AttackFlags.Indestructible);
        });
    }

    /// <summary>
    /// Collapses one random base structure whose type StructureManager treats as collapsible and
    /// which is not already collapsed. It works only while the player is at base.
    /// </summary>
    public static EffectResponse BreakStructure(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        List<StructureBrain> candidates = new();
        foreach (StructureBrain s in StructureManager.StructuresAtLocation(FollowerLocation.Base))
        {
            if (s != null && StructureManager.IsCollapsible(s.Data.Type) && !s.Data.IsCollapsed)
            {
                candidates.Add(s);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "No buildings can be broken.");
        }
        StructureBrain target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () => target.Collapse());
    }

    /// <summary>
    /// Repairs one random collapsed structure at base.
    /// </summary>
    public static EffectResponse RepairStructure(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        List<StructureBrain> candidates = new();
        foreach (StructureBrain s in StructureManager.StructuresAtLocation(FollowerLocation.Base))
        {
            if (s != null && s.Data.IsCollapsed)
            {
                candidates.Add(s);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "No buildings need repairing.");
        }
        StructureBrain target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () =>
        {
            target.Repaired();
            // The bed types BED_2, BED_3 and BED_CULT also have their brain cast to Structures_Bed
            // and rebuilt, after Repaired has run.
            if (target.Data.Type == StructureBrain.TYPES.BED_2 || target.Data.Type == StructureBrain.TYPES.BED_3 || target.Data.Type == StructureBrain.TYPES.BED_CULT)
            {
                ((Structures_Bed)target).Rebuild();
            }
        });
    }

    /// <summary>
    /// Finishes one random unfinished construction at base. Two site kinds are collected, plain
    /// build sites and project sites. A site counts as unfinished while its BuildProgress is below
    /// the duration StructuresData gives for the type being built; finishing it means setting
    /// BuildProgress to that duration.
    /// </summary>
    public static EffectResponse Build(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        List<Structures_BuildSite> existing = new();
        List<Structures_BuildSiteProject> project = new();
        foreach (Structures_BuildSite site in StructureManager.GetAllStructuresOfType<Structures_BuildSite>())
        {
            if (site.BuildProgress < StructuresData.BuildDurationGameMinutes(site.Data.ToBuildType))
            {
                existing.Add(site);
            }
        }
        foreach (Structures_BuildSiteProject site in StructureManager.GetAllStructuresOfType<Structures_BuildSiteProject>())
        {
            if (site.BuildProgress < StructuresData.BuildDurationGameMinutes(site.Data.ToBuildType))
            {
                project.Add(site);
            }
        }
        // The lists are filled during the check and captured by the closure, so the roll below
        // picks from this snapshot.
        if (existing.Count + project.Count == 0)
        {
            return Retry(req, "No buildings are under construction.");
        }
        return Apply(req, () =>
        {
            // One roll covers both lists. Indices below existing.Count pick a plain site, and
            // higher ones are shifted into the project list. Example: with 2 plain and 3 project
            // sites, roll 3 becomes project[1].
            int roll = UnityEngine.Random.Range(0, existing.Count + project.Count);
            if (roll >= existing.Count)
            {
                roll -= existing.Count;
                project[roll].BuildProgress = StructuresData.BuildDurationGameMinutes(project[roll].Data.ToBuildType);
            }
            else
            {
                existing[roll].BuildProgress = StructuresData.BuildDurationGameMinutes(existing[roll].Data.ToBuildType);
            }
        });
    }

    /// <summary>
    /// Resets every sermon and ritual cooldown at base. An entry of -1 in
    /// LastUsedSermonRitualDayIndex is treated as unused. The effect retries when every entry is
    /// already -1; otherwise it writes -1 to all of them.
    /// </summary>
    public static EffectResponse Cooldowns(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        bool counted = false;
        for (int i = 0; i < DataManager.Instance.LastUsedSermonRitualDayIndex.Length; i++)
        {
            if (DataManager.Instance.LastUsedSermonRitualDayIndex[i] != -1)
            {
                counted = true;
            }
        }
        if (!counted)
        {
            return Retry(req, "Rituals and sermons are already off cooldown.");
        }
        return Apply(req, () =>
        {
            for (int i = 0; i < DataManager.Instance.LastUsedSermonRitualDayIndex.Length; i++)
            {
                DataManager.Instance.LastUsedSermonRitualDayIndex[i] = -1;
            }
        });
    }

    /// <summary>
    /// Finishes every construction at base. The check only asks whether any site of either kind is
    /// unfinished. The apply step then sets every site of both kinds to its full build duration,
    /// including sites already at or past it.
    /// </summary>
    public static EffectResponse BuildAll(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        bool any = false;
        foreach (Structures_BuildSite site in StructureManager.GetAllStructuresOfType<Structures_BuildSite>())
        {
            if (site.BuildProgress < StructuresData.BuildDurationGameMinutes(site.Data.ToBuildType))
            {
                any = true;
            }
        }
        foreach (Structures_BuildSiteProject site in StructureManager.GetAllStructuresOfType<Structures_BuildSiteProject>())
        {
            if (site.BuildProgress < StructuresData.BuildDurationGameMinutes(site.Data.ToBuildType))
            {
                any = true;
            }
        }
        if (!any)
        {
            return Retry(req, "No buildings are under construction.");
        }
        return Apply(req, () =>
        {
            foreach (Structures_BuildSite site in StructureManager.GetAllStructuresOfType<Structures_BuildSite>())
            {
                site.BuildProgress = StructuresData.BuildDurationGameMinutes(site.Data.ToBuildType);
            }
            foreach (Structures_BuildSiteProject site in StructureManager.GetAllStructuresOfType<Structures_BuildSiteProject>())
            {
                site.BuildProgress = StructuresData.BuildDurationGameMinutes(site.Data.ToBuildType);
            }
        });
    }

    /// <summary>
    /// Advances weed growth at base by calling StructureManager.UpdateWeeds five times in a row.
    /// Nothing checks whether anything can grow, so it always succeeds at base.
    /// </summary>
    public static EffectResponse GrowPlants(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        return Apply(req, () =>
        {
            for (int i = 0; i < 5; i++)
            {
                StructureManager.UpdateWeeds(FollowerLocation.Base);
            }
        });
    }

    /// <summary>
    /// Removes the player's current relic during a crusade. A null relic and RelicType.None both
    /// count as having no relic.
    /// </summary>
    public static EffectResponse TakeRelic(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (PlayerFarming.Instance.playerRelic.CurrentRelic == null || PlayerFarming.Instance.playerRelic.CurrentRelic.RelicType == RelicType.None)
        {
            return Retry(req, "The Lamb has no relic.");
        }
        return Apply(req, () => PlayerFarming.Instance.playerRelic.RemoveRelic(true));
    }

    /// <summary>
    /// Equips a random relic from EquipmentManager during a crusade and logs its type. It retries
    /// while any UI menu is open. The relic is drawn inside Apply, so a retried request draws
    /// nothing.
    /// </summary>
    public static EffectResponse GiveRelic(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (UIManager.Instance.CurrentMenu != null)
        {
            return Retry(req, "A menu is open.");
        }
        return Apply(req, () =>
        {
            RelicData relic = EquipmentManager.GetRandomRelicData(true, PlayerFarming.Instance, RelicSubType.None);
            PlayerFarming.Instance.playerRelic.EquipRelic(relic);
            PriroTiaMod.Instance.Logger.LogInfo($"gave relic {relic.RelicType}");
        });
    }

    /// <summary>
    /// Fully charges the current relic during a crusade. It retries when there is no relic, when
    /// the relic needs no charge (RequiredChargeAmount zero or less), or when ChargedAmount already
    /// meets the requirement.
    /// </summary>
    public static EffectResponse ChargeRelic(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (PlayerFarming.Instance.playerRelic.CurrentRelic == null || PlayerFarming.Instance.playerRelic.CurrentRelic.RelicType == RelicType.None)
        {
            return Retry(req, "The Lamb has no relic.");
        }
        if (PlayerFarming.Instance.playerRelic.RequiredChargeAmount <= 0)
        {
            return Retry(req, "This relic doesn't charge.");
        }
        if (PlayerFarming.Instance.playerRelic.ChargedAmount >= PlayerFarming.Instance.playerRelic.RequiredChargeAmount)
        {
            return Retry(req, "The relic is already charged.");
        }
        return Apply(req, () => PlayerFarming.Instance.playerRelic.FullyCharge());
    }

    /// <summary>
    /// Empties the current relic's charge by writing 0 to ChargedAmount. It needs a relic that uses
    /// charge and holds more than zero.
    /// </summary>
    public static EffectResponse DrainRelic(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (PlayerFarming.Instance.playerRelic.CurrentRelic == null || PlayerFarming.Instance.playerRelic.CurrentRelic.RelicType == RelicType.None)
        {
            return Retry(req, "The Lamb has no relic.");
        }
        if (PlayerFarming.Instance.playerRelic.RequiredChargeAmount <= 0)
        {
            return Retry(req, "This relic doesn't charge.");
        }
        if (PlayerFarming.Instance.playerRelic.ChargedAmount <= 0)
        {
            return Retry(req, "The relic has no charge to drain.");
        }
        return Apply(req, () => PlayerFarming.Instance.playerRelic.ChargedAmount = 0f);
    }

    /// <summary>
    /// Kills every enemy in Health.team2 during a crusade, outside boss fights, as long as at least
    /// one is alive. Each non-null entry is logged by name and gets the same
    /// vulnerable-then-infinite-damage treatment as KillEnemy, including entries already at zero
    /// HP.
    /// </summary>
    public static EffectResponse KillEnemies(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (InBossFight())
        {
            return Retry(req, "Not available during a boss fight.");
        }
        if (!HasLivingEnemy())
        {
            return Retry(req, "No enemies to kill.");
        }
        return Apply(req, () =>
        {
            // The loop walks a copy of team2, so it does not enumerate the shared list while the
            // kills run.
            foreach (Health h in new List<Health>(Health.team2))
            {
                if (h != null)
                {
                    PriroTiaMod.Instance.Logger.LogInfo("killing - " + h.name);
                    h.invincible = false;
                    h.enabled = true;
                    h.DealDamage(float.PositiveInfinity, PlayerFarming.Instance.gameObject, Vector3.zero, false, Health.AttackTypes.Heart, true, Health.AttackFlags.Indestructible);
                }
            }
        });
    }

    /// <summary>
    /// Lowers faith by 10 for every follower (floor 0) and for the cult-wide StaticFaith (floor 0),
    /// then redraws the faith bar with a negative notification. It retries when there are no
    /// followers or cult faith is already 0 or below. It has no location check.
    /// </summary>
    public static EffectResponse FaithDown(EffectRequest req)
    {
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        if (CultFaithManager.StaticFaith <= 0)
        {
            return Retry(req, "Cult faith is already at zero.");
        }
        return Apply(req, () =>
        {
            foreach (FollowerInfo info in DataManager.Instance.Followers)
            {
                info.Faith -= 10f;
                if (info.Faith < 0f)
                {
                    info.Faith = 0f;
                }
            }
            NotificationBase.Flair flair = NotificationBase.Flair.Negative;
            // The cult value is clamped at 0, and the bar shows faith as a fraction of 85.
            // Example: StaticFaith 34 becomes 24, and the bar is set to 24/85, about 0.28.
            float faith = CultFaithManager.StaticFaith - 10f;
            if (faith < 0f)
            {
                faith = 0f;
            }
            NotificationData notificationData = new("PriroTia Faith Down", 0f, -1, flair);
            CultFaithManager.StaticFaith = faith;
            CultFaithManager.Instance.BarController.SetBarSize(faith / 85f, true, true, notificationData);
        });
    }

    /// <summary>
    /// Raises faith by 10 for every follower (capped at 100) and for the cult value (capped at 85),
    /// with a positive notification on the bar.
    /// </summary>
    public static EffectResponse FaithUp(EffectRequest req)
    {
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        // The cutoff is 80, not the cap, so a request at 78 still goes through and is clamped: 78
        // + 10 = 88 becomes 85, and the bar reads 85/85 = 1.
        if (CultFaithManager.StaticFaith > 80)
        {
            return Retry(req, "Cult faith is already near max.");
        }
        return Apply(req, () =>
        {
            foreach (FollowerInfo info in DataManager.Instance.Followers)
            {
                info.Faith += 10f;
                if (info.Faith > 100f)
                {
                    info.Faith = 100f;
                }
            }
            NotificationBase.Flair flair = NotificationBase.Flair.Positive;
            float faith = CultFaithManager.StaticFaith + 10f;
            if (faith > 85f)
            {
                faith = 85f;
            }
            NotificationData notificationData = new("PriroTia Faith Up", 0f, -1, flair);
            CultFaithManager.StaticFaith = faith;
            CultFaithManager.Instance.BarController.SetBarSize(faith / 85f, true, true, notificationData);
        });
    }

    /// <summary>
    /// Feeds the whole cult. Each follower's Satiation rises by 10, capped at 100; Starvation is
    /// reset to 0; and when the follower has a brain, the Malnourished thought is removed. Example:
    /// Satiation 95 becomes 100.
    /// </summary>
    public static EffectResponse HungerDown(EffectRequest req)
    {
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        return Apply(req, () =>
        {
            foreach (FollowerInfo info in DataManager.Instance.Followers)
            {
                info.Satiation += 10f;
                if (info.Satiation > 100f)
                {
                    info.Satiation = 100f;
                }
                info.Starvation = 0f;
                FindBrain(info)?.RemoveThought(Thought.Malnourished, true);
            }
        });
    }

    /// <summary>
    /// Makes every follower hungrier by lowering Satiation by 10, with a floor of 0. Starvation and
    /// thoughts are left alone. It works anywhere as long as the cult has followers.
    /// </summary>
    public static EffectResponse HungerUp(EffectRequest req)
    {
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        return Apply(req, () =>
        {
            foreach (FollowerInfo info in DataManager.Instance.Followers)
            {
                info.Satiation -= 10f;
                if (info.Satiation < 0f)
                {
                    info.Satiation = 0f;
                }
            }
        });
    }

    /// <summary>
    /// Both loyalty effects need at least one follower and delegate to ChangeLoyalty. Only
    /// LoyaltyUp also grants the altar blessing.
    /// </summary>
    public static EffectResponse LoyaltyDown(EffectRequest req)
    {
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        return Apply(req, () => ChangeLoyalty(-10, false));
    }

    public static EffectResponse LoyaltyUp(EffectRequest req)
    {
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        return Apply(req, () => ChangeLoyalty(10, true));
    }

    /// <summary>
    /// Shifts adoration for every follower that has a brain; followers without one are skipped.
    /// Adoration is floored at 0, but no upper cap is applied here.
    /// </summary>
    private static void ChangeLoyalty(float amount, bool bless)
    {
        foreach (FollowerInfo info in DataManager.Instance.Followers)
        {
            FollowerBrain brain = FindBrain(info);
            if (brain != null)
            {
                Follower follower = FollowerManager.FindFollowerByID(info.ID);
                // The blessing is given only when the follower is present in the scene, and it
                // comes before the flat amount: first BlessedbyAltar, then +10.
                if (bless && follower != null)
                {
                    brain.AddAdoration(FollowerBrain.AdorationActions.BlessedbyAltar, null);
                }
                brain.Stats.Adoration += amount;
                if (brain.Stats.Adoration < 0f)
                {
                    brain.Stats.Adoration = 0f;
                }
                if (follower != null)
                {
                    // The adoration bar is redrawn only for a present follower, as a fraction of
                    // MAX_ADORATION. Example: adoration 30 with a maximum of 100 shows 0.3.
                    follower.AdorationUI.BarController.SetBarSize(brain.Stats.Adoration / brain.Stats.MAX_ADORATION, false, true, null);
                }
            }
        }
    }

    private static bool IsAtCultBase()
    {
        return PlayerFarming.Location == FollowerLocation.Base;
    }

    /// <summary>
    /// Chooses where a new follower appears. At base it is the player's position. Elsewhere it is
    /// the base's recruit spawn point if BiomeBaseManager has one, and otherwise the world origin.
    /// </summary>
    private static Vector3 GetCultFollowerSpawnPosition()
    {
        if (IsAtCultBase())
        {
            return PlayerFarming.Instance.transform.position;
        }
        if (BiomeBaseManager.Instance != null && BiomeBaseManager.Instance.RecruitSpawnLocation != null)
        {
            return BiomeBaseManager.Instance.RecruitSpawnLocation.transform.position;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// True when a LocationManager is registered for Base. This decides whether EnrollCultFollower
    /// can create a follower object or must enroll the follower in data only.
    /// </summary>
    private static bool CanSpawnFollowerAtBase()
    {
        return LocationManager.LocationManagers.TryGetValue(FollowerLocation.Base, out _);
    }

    /// <summary>
    /// Adds a follower to the cult purely in data when no follower object can be created. It
    /// registers the ID as unique and appends the info to DataManager.Followers. It then re-sorts
    /// that list by ascending ID, so IDs 3 and 9 plus a new 5 end up as 3, 5, 9. Next it sets
    /// GetFirstFollower and raises OnFollowerAdded. Finally it fetches the brain, wraps it in a
    /// SimFollower at the info's location, and completes its current task.
    /// </summary>
    private static void EnrollCultFollowerOffline(FollowerInfo info)
    {
        FollowerManager.TryAddUniqueFollower(info.ID);
        DataManager.Instance.Followers.Add(info);
        DataManager.Instance.Followers.Sort((a, b) => a.ID.CompareTo(b.ID));
        DataManager.Instance.GetFirstFollower = true;
        FollowerManager.OnFollowerAdded?.Invoke(info.ID);
        // ApplyNewFollowerRole may already have called GetOrCreateBrain for this info before
        // enrollment.
        FollowerBrain brain = FollowerBrain.GetOrCreateBrain(info);
        FollowerManager.SimFollowersAtLocation(info.Location).Add(new SimFollower(brain));
        brain.CompleteCurrentTask();
    }

    /// <summary>
    /// Returns the spawned Follower when the base location manager exists, or null after a
    /// data-only enrollment. Callers must handle the null, for example by skipping visual setup.
    /// </summary>
    private static Follower EnrollCultFollower(FollowerInfo info, Vector3 position, bool followPlayer = false)
    {
        if (CanSpawnFollowerAtBase())
        {
            return FollowerManager.CreateNewFollower(info, position, followPlayer);
        }
        EnrollCultFollowerOffline(info);
        return null;
    }

    /// <summary>
    /// Gives a new follower a work role on a coin flip. Half the time it becomes a Lumberjack;
    /// otherwise it becomes a Worker with work priority. Both get the Builder outfit. It edits data
    /// only, so it can run before enrollment; the visible outfit is applied separately.
    /// </summary>
    private static void ApplyNewFollowerRole(FollowerInfo info)
    {
        if (UnityEngine.Random.value < 0.5f)
        {
            info.FollowerRole = FollowerRole.Lumberjack;
            info.Outfit = FollowerOutfitType.Builder;
        }
        else
        {
            info.FollowerRole = FollowerRole.Worker;
            info.Outfit = FollowerOutfitType.Builder;
            info.WorkerPriority = WorkerPriority.Work;
            // The worker flag is set through GetOrCreateBrain, so a brain for this info can exist
            // from here on, even before the follower is enrolled.
            FollowerBrain.GetOrCreateBrain(info).Stats.WorkerBeenGivenOrders = true;
        }
    }

    /// <summary>
    /// Puts the Builder outfit on a spawned follower and has its brain re-check its task.
    /// </summary>
    private static void ApplyNewFollowerRoleVisual(Follower follower)
    {
        follower.SetOutfit(FollowerOutfitType.Builder, false, Thought.None);
        follower.Brain.CheckChangeTask();
    }

    /// <summary>
    /// Applies the role and outfit to an already spawned follower, looking its info up by the
    /// brain's ID. A null follower, a null brain or missing info throws InvalidOperationException,
    /// which Apply does not turn into a Failure response.
    /// </summary>
    private static void ConfigureNewFollowerRole(Follower follower)
    {
        if (follower?.Brain == null)
        {
            throw new InvalidOperationException("CreateNewFollower returned null.");
        }
        FollowerInfo info = FollowerManager.FindFollowerInfo(follower.Brain.Info.ID);
        if (info == null)
        {
            throw new InvalidOperationException($"Could not find follower info for id {follower.Brain.Info.ID}.");
        }
        ApplyNewFollowerRole(info);
        ApplyNewFollowerRoleVisual(follower);
    }

    /// <summary>
    /// Adds 5 to cult faith, capped at 85, and stores the result every time. The bar and its "has
    /// joined the cult!" notification appear only when requested and when the faith bar exists.
    /// Example: 83 becomes 85, and the bar is set to 1.
    /// </summary>
    private static void ApplyViewerFaithBonus(string viewerName, bool showNotification)
    {
        float faith = CultFaithManager.StaticFaith + 5f;
        if (faith > 85f)
        {
            faith = 85f;
        }
        CultFaithManager.StaticFaith = faith;
        if (!showNotification || CultFaithManager.Instance?.BarController == null)
        {
            return;
        }
        NotificationBase.Flair flair = NotificationBase.Flair.Positive;
        NotificationData notificationData = new($"{viewerName} has joined the cult!", 0f, -1, flair);
        CultFaithManager.Instance.BarController.SetBarSize(faith / 85f, true, true, notificationData);
    }

    /// <summary>
    /// Turns one JSON parameter into text. Null or JSON null gives null. An object with a non-null
    /// 'value' gives that value as text, so {"value":"x"} gives x. A string gives its contents.
    /// Anything else, including an object without 'value', gives its JSON text.
    /// </summary>
    private static string ExtractParameterString(JToken token)
    {
        if (token == null || token.Type == JTokenType.Null)
        {
            return null;
        }
        if (token.Type == JTokenType.Object)
        {
            JToken inner = token["value"];
            if (inner != null && inner.Type != JTokenType.Null)
            {
                return inner.ToString();
            }
        }
        if (token.Type == JTokenType.String)
        {
            return token.Value<string>();
        }
        return token.ToString();
    }

    /// <summary>
    /// Finds the species requested for AddViewer. A code containing an underscore wins, and
    /// everything after the first underscore is taken, so 'a_b_c' gives 'b_c'. Otherwise the
    /// parameters are searched: first under 'Species', then 'species', then every property of a
    /// parameter object in order. The first non-empty text found is returned; null means no species
    /// was given.
    /// </summary>
    private static string GetViewerSpeciesCode(EffectRequest req)
    {
        if (!string.IsNullOrEmpty(req.code) && req.code.Contains("_"))
        {
            return req.code.Split('_', 2)[1];
        }
        if (req.parameters == null)
        {
            return null;
        }
        string[] names = { "Species", "species" };
        foreach (string name in names)
        {
            string found = ExtractParameterString(req.parameters[name]);
            if (!string.IsNullOrEmpty(found))
            {
                return found;
            }
        }
        if (req.parameters is JObject obj)
        {
            foreach (JProperty prop in obj.Properties())
            {
                string found = ExtractParameterString(prop.Value);
                if (!string.IsNullOrEmpty(found))
                {
                    return found;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Matches a species code against the WorshipperData characters in list order and stops at the
    /// first hit. An entry matches when its Title equals the code ignoring case, when
    /// entry.Contains(code) is true, or when its first skin name equals the code or ends with '/'
    /// plus the code, ignoring case.
    /// </summary>
    private static bool TryResolveViewerSkin(string code, out int skinIndex, out WorshipperData.SkinAndData skin, out string skinName)
    {
        // Defaults are set first, so the out values are defined on every false return: index -1,
        // no entry, and the code itself as the name.
        skinIndex = -1;
        skin = null;
        skinName = code;
        if (WorshipperData.Instance == null)
        {
            return false;
        }
        for (int i = 0; i < WorshipperData.Instance.Characters.Count; i++)
        {
            WorshipperData.SkinAndData entry = WorshipperData.Instance.Characters[i];
            string firstSkin = entry.Skin.Count > 0 ? entry.Skin[0].Skin : null;
            if (string.Equals(entry.Title, code, StringComparison.OrdinalIgnoreCase)
                || entry.Contains(code)
                || (firstSkin != null && (string.Equals(firstSkin, code, StringComparison.OrdinalIgnoreCase)
                    || firstSkin.EndsWith("/" + code, StringComparison.OrdinalIgnoreCase))))
            {
                skinIndex = i;
                skin = entry;
                // On a match, the name is the entry's first skin name, or the code when the entry
                // has no skins.
                skinName = firstSkin ?? code;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unlocks the entry's first skin. It does nothing for an entry without skins, for a skin
    /// already unlocked, or for one DataManager has on its blacklist.
    /// </summary>
    private static void UnlockViewerSkin(WorshipperData.SkinAndData skin)
    {
        if (skin.Skin.Count == 0)
        {
            return;
        }
        string internalName = skin.Skin[0].Skin;
        if (!DataManager.GetFollowerSkinUnlocked(internalName) && !DataManager.OnBlackList(internalName))
        {
            DataManager.SetFollowerSkinUnlocked(internalName);
        }
    }

    /// <summary>
    /// Adds a randomly generated follower to the cult with no preconditions, so it never retries.
    /// The role is set on the info before enrollment. The outfit is applied only when a follower
    /// object was spawned, and the log records which path ran.
    /// </summary>
    public static EffectResponse AddFollower(EffectRequest req)
    {
        return Apply(req, () =>
        {
            FollowerInfo info = FollowerInfo.NewCharacter(FollowerLocation.Base, "");
            ApplyNewFollowerRole(info);
            Follower follower = EnrollCultFollower(info, GetCultFollowerSpawnPosition());
            if (follower != null)
            {
                ApplyNewFollowerRoleVisual(follower);
            }
            PriroTiaMod.Instance.Logger.LogInfo(follower != null
                ? $"AddFollower spawned follower {info.ID} at base"
                : $"AddFollower enrolled follower {info.ID} while away from base");
        });
    }

    /// <summary>
    /// Adds a follower named after the viewer, using the species from GetViewerSpeciesCode. A
    /// missing species retries before anything changes, while an unknown species fails inside
    /// Apply. The follower starts fully fed and is enrolled the same way as in AddFollower. Its
    /// brain stats are reset, it gets the matching Spine skin when spawned, and cult faith rises by
    /// 5.
    /// </summary>
    public static EffectResponse AddViewer(EffectRequest req)
    {
        string code = GetViewerSpeciesCode(req);
        if (string.IsNullOrEmpty(code))
        {
            PriroTiaMod.Instance.Logger.LogInfo($"AddViewer retry: missing species (code={req.code}, parameters={req.parameters})");
            return Retry(req, "No follower species was chosen.");
        }
        // A blank or missing viewer name falls back to 'Viewer', used both as the follower's name
        // and in the join notification.
        string viewerName = string.IsNullOrWhiteSpace(req.viewer) ? "Viewer" : req.viewer;
        return Apply(req, () =>
        {
            if (!TryResolveViewerSkin(code, out int skinIndex, out WorshipperData.SkinAndData skin, out string skinName))
            {
                PriroTiaMod.Instance.Logger.LogError($"AddViewer failed: unknown species '{code}' (code={req.code}, parameters={req.parameters})");
                // Throwing EffectFailedException makes Apply answer Failure with this message, so
                // an unknown species is not answered with Retry.
                throw new EffectFailedException($"Unknown follower species: {code}");
            }
            UnlockViewerSkin(skin);

            // Whether the player is at base is captured before enrolling. It decides whether the
            // faith bar notification is shown.
            bool atBase = IsAtCultBase();

            FollowerInfo info = FollowerInfo.NewCharacter(FollowerLocation.Base, "");
            ApplyNewFollowerRole(info);
            info.Name = viewerName;
            // Skin colour and variation are random indices, one into the resolved entry's colour
            // slots and one into the colour data for its skin set name.
            info.SkinColour = skin.SlotAndColours.RandomIndex();
            info.SkinCharacter = skinIndex;
            // The skin set name is looked up again from the stored index rather than taken from
            // skinName. It is stored as SkinName and is the first name the Spine lookup tries.
            string skinSet = WorshipperData.Instance.GetSkinNameFromIndex(info.SkinCharacter);
            info.SkinVariation = WorshipperData.Instance.GetColourData(skinSet).Skin.RandomIndex();
            info.SkinName = skinSet;
            info.Satiation = 100f;
            info.Starvation = 0f;

            Follower follower = EnrollCultFollower(info, GetCultFollowerSpawnPosition());
            // GetOrCreateBrain makes sure there is a brain to reset on either enrollment path, and
            // ResetStats runs only after enrollment.
            FollowerBrain.GetOrCreateBrain(info).ResetStats();
            if (follower != null)
            {
                ApplyNewFollowerRoleVisual(follower);

                // The Spine skin is looked up by skin set name, then by the resolved skin name,
                // then by the raw code. If none exists, the follower keeps its current skin.
                Skin spineSkin = follower.Spine.Skeleton.Data.FindSkin(skinSet)
                    ?? follower.Spine.Skeleton.Data.FindSkin(skinName)
                    ?? follower.Spine.Skeleton.Data.FindSkin(code);
                if (spineSkin != null)
                {
                    follower.Spine.Skeleton.SetSkin(spineSkin);
                    // SetSlotsToSetupPose resets the slot attachments after SetSkin, so the new
                    // skin's setup attachments are shown.
                    follower.Spine.Skeleton.SetSlotsToSetupPose();
                }
            }

            ApplyViewerFaithBonus(viewerName, atBase);
            PriroTiaMod.Instance.Logger.LogInfo(follower != null
                ? $"AddViewer spawned '{viewerName}' as {code} ({skinSet})"
                : $"AddViewer enrolled '{viewerName}' as {code} ({skinSet}) while away from base");
        });
    }

    /// <summary>
    /// Kills one random living follower at base that has a spawned Follower object, playing the
    /// 'die' and then the 'dead' animation. Followers known only as data are not candidates.
    /// </summary>
    public static EffectResponse KillFollower(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        List<Follower> candidates = new();
        foreach (FollowerInfo info in DataManager.Instance.Followers)
        {
            if (info.HP <= 0)
            {
                continue;
            }
            Follower f = FollowerManager.FindFollowerByID(info.ID);
            if (f != null)
            {
                candidates.Add(f);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "No follower can be killed right now.");
        }
        Follower target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () => target.DieWithAnimation("die", "dead"));
    }

    /// <summary>
    /// Brings one random dead follower back at the player's position at base. It removes the corpse
    /// and takes the info off both dead lists. Then it spawns the follower, extends its life, and
    /// clears hunger damage. Finally it raises cult faith by 10, capped at 85, with a "was
    /// revived!" notification.
    /// </summary>
    public static EffectResponse ReviveFollower(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers_Dead.Count == 0)
        {
            return Retry(req, "No followers to revive.");
        }
        FollowerInfo target = DataManager.Instance.Followers_Dead[UnityEngine.Random.Range(0, DataManager.Instance.Followers_Dead.Count)];
        return Apply(req, () =>
        {
            // Only the first DeadWorshipper whose info has the target ID is taken apart. Its body
            // is hidden and the worshipper removed, its Spine and structure components are
            // disabled, the object is deactivated, and its structure brain is removed from
            // StructureManager. If no body is found, the revive still continues.
            foreach (DeadWorshipper worshipper in DeadWorshipper.DeadWorshippers)
            {
                if (worshipper != null && worshipper.followerInfo != null && worshipper.followerInfo.ID == target.ID)
                {
                    worshipper.HideBody();
                    worshipper.RemoveWorshipper();
                    worshipper.Spine.enabled = false;
                    worshipper.Structure.enabled = false;
                    worshipper.gameObject.SetActive(false);
                    StructureManager.RemoveStructure(worshipper.Structure.Brain);
                    break;
                }
            }
            // The info is taken off Followers_Dead and its ID off Followers_Dead_IDs before
            // CreateNewFollower. The same info object then backs the living follower.
            DataManager.Instance.Followers_Dead.Remove(target);
            DataManager.Instance.Followers_Dead_IDs.Remove(target.ID);
            Follower follower = FollowerManager.CreateNewFollower(target, PlayerFarming.Instance.transform.position);
            // Lifespan grows by 20 to 29 either way, since the integer range excludes 30. Past its
            // expectancy, the count restarts from the current age: Age 50, expectancy 45 and a
            // roll of 25 give 75. Otherwise the roll is added: expectancy 60 and a roll of 20 give
            // 80.
            if (target.Age > target.LifeExpectancy)
            {
                target.LifeExpectancy = target.Age + UnityEngine.Random.Range(20, 30);
            }
            else
            {
                target.LifeExpectancy += UnityEngine.Random.Range(20, 30);
            }
            follower.Brain.ResetStats();
            // After ResetStats, Starvation is cleared on the info found by the brain's ID, and the
            // Malnourished thought is removed.
            FollowerManager.FindFollowerInfo(follower.Brain.Info.ID).Starvation = 0f;
            follower.Brain.RemoveThought(Thought.Malnourished, true);
            NotificationBase.Flair flair = NotificationBase.Flair.Positive;
            float faith;
            faith = CultFaithManager.StaticFaith + 10f;
            if (faith > 85f)
            {
                faith = 85f;
            }
            NotificationData notificationData = new(target.Name + " was revived!", 0f, -1, flair);
            CultFaithManager.StaticFaith = faith;
            CultFaithManager.Instance.BarController.SetBarSize(faith / 85f, true, true, notificationData);
        });
    }

    /// <summary>
    /// Makes one random follower ill at base and plays the sickness notification. A candidate must
    /// be alive, have no cursed state, and have a spawned Follower with a brain. It also must not
    /// be in a task whose BlockThoughts is set.
    /// </summary>
    public static EffectResponse InjureFollower(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        List<Follower> candidates = new();
        foreach (FollowerInfo info in DataManager.Instance.Followers)
        {
            if (info.HP <= 0 || info.CursedState != Thought.None)
            {
                continue;
            }
            Follower f = FollowerManager.FindFollowerByID(info.ID);
            // A brain with no current task counts as free, so idle followers are candidates.
            if (f != null && f.Brain != null && (f.Brain.CurrentTask == null || !f.Brain.CurrentTask.BlockThoughts))
            {
                candidates.Add(f);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "No follower can be made ill right now.");
        }
        Follower target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () =>
        {
            target.Brain.MakeSick(false);
            NotificationCentre.Instance.PlayFollowerNotification(NotificationCentre.NotificationType.GotSick, target.Brain.Info, NotificationFollower.Animation.Ill);
        });
    }

    /// <summary>
    /// Cures one random ill follower at base. It removes the Ill thought and Ill curse state from
    /// that follower, strips both GotTheCure thoughts from every brain, and plays the cure
    /// notification. Only followers whose brain holds the Ill thought are candidates.
    /// </summary>
    public static EffectResponse UnInjureFollower(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        List<FollowerBrain> candidates = new();
        foreach (FollowerInfo info in DataManager.Instance.Followers)
        {
            FollowerBrain brain = FindBrain(info);
            if (brain != null && brain.HasThought(Thought.Ill))
            {
                candidates.Add(brain);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "No followers are ill.");
        }
        FollowerBrain target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () =>
        {
            target.RemoveThought(Thought.Ill, true);
            target.RemoveCurseState(Thought.Ill);
            foreach (FollowerBrain brain in FollowerBrain.AllBrains)
            {
                brain.RemoveThought(Thought.GotTheCure_KnowIll, false);
                brain.RemoveThought(Thought.GotTheCure_Unaware, false);
            }
            NotificationCentre.Instance.PlayFollowerNotification(NotificationCentre.NotificationType.CureIll, target.Info, NotificationFollower.Animation.Positive);
        });
    }

    /// <summary>
    /// Puts every follower to sleep at base. It needs only a non-empty cult.
    /// </summary>
    public static EffectResponse SleepFollowers(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        return Apply(req, () => FollowerManager.MakeAllFollowersFallAsleep());
    }

    /// <summary>
    /// Makes the same call as ForcePoopAndPuke but without setting ForceSpecialPoops. It answers
    /// Retry rather than Failure when its preconditions are not met.
    /// </summary>
    public static EffectResponse MessFollowers(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        return Apply(req, () => FollowerManager.MakeAllFollowersPoopOrVomit());
    }

    /// <summary>
    /// Raises one random follower below XP level 10 by granting its brain the LevelUp adoration
    /// action. Followers at level 10 or higher are never picked.
    /// </summary>
    public static EffectResponse LevelUpFollower(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        List<FollowerBrain> candidates = new();
        foreach (FollowerInfo info in DataManager.Instance.Followers)
        {
            FollowerBrain brain = FindBrain(info);
            if (brain != null && brain.Info.XPLevel < 10)
            {
                candidates.Add(brain);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "All followers are already max level.");
        }
        FollowerBrain target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () => target.AddAdoration(FollowerBrain.AdorationActions.LevelUp));
    }

    /// <summary>
    /// Lowers one random follower above XP level 1 through LevelDown. Level 1 followers are never
    /// picked.
    /// </summary>
    public static EffectResponse LevelDownFollower(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        List<FollowerBrain> candidates = new();
        foreach (FollowerInfo info in DataManager.Instance.Followers)
        {
            FollowerBrain brain = FindBrain(info);
            if (brain != null && brain.Info.XPLevel > 1)
            {
                candidates.Add(brain);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "All followers are already level 1.");
        }
        FollowerBrain target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () => target.LevelDown());
    }

    /// <summary>
    /// Turns one random living, uncursed follower that has a brain into a dissenter at base.
    /// </summary>
    public static EffectResponse MakeDissenter(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        List<FollowerBrain> candidates = new();
        foreach (FollowerInfo info in DataManager.Instance.Followers)
        {
            if (info.HP <= 0 || info.CursedState != Thought.None)
            {
                continue;
            }
            FollowerBrain brain = FindBrain(info);
            if (brain != null)
            {
                candidates.Add(brain);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "No follower can be made a dissenter right now.");
        }
        FollowerBrain target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () => target.MakeDissenter(false));
    }

    /// <summary>
    /// Ends dissent for one random living follower whose brain holds the Dissenter thought. It
    /// removes that thought and curse state, cancels LeavingCult, adds Reeducated, and resets
    /// Reeducation to 0.
    /// </summary>
    public static EffectResponse RemoveDissenter(EffectRequest req)
    {
        if (PlayerFarming.Location != FollowerLocation.Base)
        {
            return Retry(req, "The Lamb must be at the cult base.");
        }
        if (DataManager.Instance.Followers.Count == 0)
        {
            return Retry(req, "The cult has no followers.");
        }
        List<FollowerBrain> candidates = new();
        foreach (FollowerInfo info in DataManager.Instance.Followers)
        {
            if (info.HP <= 0)
            {
                continue;
            }
            FollowerBrain brain = FindBrain(info);
            if (brain != null && brain.HasThought(Thought.Dissenter))
            {
                candidates.Add(brain);
            }
        }
        if (candidates.Count == 0)
        {
            return Retry(req, "No followers are dissenting.");
        }
        FollowerBrain target = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return Apply(req, () =>
        {
            target.RemoveThought(Thought.Dissenter, true);
            target.RemoveCurseState(Thought.Dissenter);
            target.LeavingCult = false;
            target.AddThought(Thought.Reeducated, false, false);
            target.Stats.Reeducation = 0f;
            // BrainwashedOther is cleared from every brain except the one just re-educated.
            foreach (FollowerBrain brain in FollowerBrain.AllBrains)
            {
                if (brain != target)
                {
                    brain.RemoveThought(Thought.BrainwashedOther, false);
                }
            }
        });
    }

    /// <summary>
    /// Kills everything in Health.team2, but only during a boss fight that still has a living
    /// enemy. Both failed checks answer with the same message. The kill loop matches KillEnemies
    /// without the per-entry logging.
    /// </summary>
    public static EffectResponse KillBoss(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!InBossFight())
        {
            return Retry(req, "There's no boss to kill.");
        }
        if (!HasLivingEnemy())
        {
            return Retry(req, "There's no boss to kill.");
        }
        return Apply(req, () =>
        {
            foreach (Health h in new List<Health>(Health.team2))
            {
                if (h != null)
                {
                    h.invincible = false;
                    h.enabled = true;
                    h.DealDamage(float.PositiveInfinity, PlayerFarming.Instance.gameObject, Vector3.zero, false, Health.AttackTypes.Heart, true, Health.AttackFlags.Indestructible);
                }
            }
        });
    }

    /// <summary>
    /// The three heal effects differ only in amount. HealAll passes 1000 so the amount exceeds any
    /// ordinary health deficit.
    /// </summary>
    public static EffectResponse Heal(EffectRequest req)
    {
        return HealBy(req, 1f);
    }

    public static EffectResponse Heal4(EffectRequest req)
    {
        return HealBy(req, 4f);
    }

    public static EffectResponse HealAll(EffectRequest req)
    {
        return HealBy(req, 1000f);
    }

    /// <summary>
    /// Heals the player during a crusade unless current HP plus spirit hearts already reach totalHP
    /// plus TotalSpiritHearts. Blue and black hearts play no part in the full-health test.
    /// </summary>
    private static EffectResponse HealBy(EffectRequest req, float amount)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.HP + health.SpiritHearts >= health.totalHP + health.TotalSpiritHearts)
        {
            return Retry(req, "The Lamb is already at full health.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.Heal(amount);
        });
    }

    /// <summary>
    /// Adds 2 to both the spirit heart capacity and the current spirit hearts, so the new hearts
    /// arrive filled. It then plays the heart pickup effect and sound at the player. No upper limit
    /// is checked.
    /// </summary>
    public static EffectResponse GiveSpirit(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.TotalSpiritHearts += 2f;
            health.SpiritHearts += 2f;
            BiomeConstants.Instance.EmitHeartPickUpVFX(PlayerFarming.Instance.CameraBone.transform.position, 0f, "red", "burst_big", true);
            AudioManager.Instance.PlayOneShot("event:/player/collect_blue_heart", PlayerFarming.Instance.transform.position);
        });
    }

    /// <summary>
    /// Removes 2 from the spirit heart capacity when at least 2 exist, then plays hit feedback.
    /// </summary>
    public static EffectResponse TakeSpirit(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.TotalSpiritHearts < 2f)
        {
            return Retry(req, "The Lamb has no spirit hearts to take.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.TotalSpiritHearts -= 2f;
            // Current spirit hearts are clamped to the new capacity. Example: capacity 4 with 3
            // filled becomes capacity 2 with 2 filled, while capacity 4 with 1 filled keeps 1.
            if (health.SpiritHearts > health.TotalSpiritHearts)
            {
                health.SpiritHearts = health.TotalSpiritHearts;
            }
            PlayHeartLossFeedback(player);
        });
    }

    /// <summary>
    /// Adds 2 blue hearts with pickup visuals and sound. Like GiveSpirit, it needs only the player
    /// during a crusade.
    /// </summary>
    public static EffectResponse GiveBlue(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.BlueHearts += 2f;
            BiomeConstants.Instance.EmitHeartPickUpVFX(PlayerFarming.Instance.CameraBone.transform.position, 0f, "blue", "burst_big", true);
            AudioManager.Instance.PlayOneShot("event:/player/collect_blue_heart", PlayerFarming.Instance.transform.position);
        });
    }

    /// <summary>
    /// Removes 2 blue hearts when at least 2 are held, then plays hit feedback.
    /// </summary>
    public static EffectResponse TakeBlue(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.BlueHearts < 2f)
        {
            return Retry(req, "The Lamb has no blue hearts to take.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.BlueHearts -= 2f;
            PlayHeartLossFeedback(player);
        });
    }

    /// <summary>
    /// Adds 2 black hearts, with the same pickup feedback as GiveBlue.
    /// </summary>
    public static EffectResponse GiveBlack(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out _, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.BlackHearts += 2f;
            BiomeConstants.Instance.EmitHeartPickUpVFX(PlayerFarming.Instance.CameraBone.transform.position, 0f, "blue", "burst_big", true);
            AudioManager.Instance.PlayOneShot("event:/player/collect_blue_heart", PlayerFarming.Instance.transform.position);
        });
    }

    /// <summary>
    /// Removes 2 black hearts when at least 2 are held, then plays hit feedback.
    /// </summary>
    public static EffectResponse TakeBlack(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        if (health.BlackHearts < 2f)
        {
            return Retry(req, "The Lamb has no black hearts to take.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.BlackHearts -= 2f;
            PlayHeartLossFeedback(player);
        });
    }

    /// <summary>
    /// Clears every extra heart pool at once: black, blue, spirit capacity and current spirit
    /// hearts. Red HP is untouched.
    /// </summary>
    public static EffectResponse TakeHearts(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!TryGetPlayerHealth(out GameObject player, out Health health))
        {
            return Retry(req, "The Lamb couldn't be found.");
        }
        // It retries only when black, blue and spirit capacity are all exactly 0; current spirit
        // hearts are not part of this test.
        if (health.BlackHearts == 0f && health.BlueHearts == 0f && health.TotalSpiritHearts == 0f)
        {
            return Retry(req, "The Lamb has no extra hearts to take.");
        }
        return Apply(req, () =>
        {
            HUD_Manager.Instance.Show(0);
            health.BlackHearts = 0f;
            health.BlueHearts = 0f;
            health.TotalSpiritHearts = 0f;
            health.SpiritHearts = 0f;
            PlayHeartLossFeedback(player);
        });
    }

    /// <summary>
    /// Hit sound and weak hit effect shared by every heart-removal effect. The effect appears one
    /// unit toward negative z from the player.
    /// </summary>
    private static void PlayHeartLossFeedback(GameObject player)
    {
        AudioManager.Instance.PlayOneShot("event:/enemy/impact_normal", player.transform.position);
        BiomeConstants.Instance.EmitHitVFX(player.transform.position + Vector3.back, Quaternion.identity.z, "HitFX_Weak");
    }

    /// <summary>
    /// Reads the player's StateMachine from the private 'state' field of playerController by
    /// reflection. Only Idle or Moving count; any other state makes the weapon effects retry.
    /// </summary>
    private static bool IsPlayerIdleOrMoving()
    {
        StateMachine state = (StateMachine)getProperty(PlayerFarming.Instance.playerController, "state");
        return state.CURRENT_STATE == StateMachine.State.Idle || state.CURRENT_STATE == StateMachine.State.Moving;
    }

    /// <summary>
    /// Raises the equipped weapon's level by 1 during a crusade, up to 32, by re-equipping the same
    /// weapon at the new level. The player must be idle or moving and must hold a weapon.
    /// </summary>
    public static EffectResponse WeaponUp(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!IsPlayerIdleOrMoving())
        {
            return Retry(req, "The Lamb is busy right now.");
        }
        if (PlayerFarming.Instance.currentWeapon == EquipmentType.None)
        {
            return Retry(req, "The Lamb has no weapon equipped.");
        }
        int currentLevel = GetCurrentWeaponLevel();
        if (currentLevel >= 32)
        {
            return Retry(req, "The weapon is already at max level.");
        }
        return Apply(req, () => SetWeaponAndLevel(PlayerFarming.Instance.currentWeapon, currentLevel + 1));
    }

    /// <summary>
    /// Lowers the weapon level by 1, with a floor of 1. GetCurrentWeaponLevel never reports below
    /// 1, so a level-1 weapon retries.
    /// </summary>
    public static EffectResponse WeaponDown(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!IsPlayerIdleOrMoving())
        {
            return Retry(req, "The Lamb is busy right now.");
        }
        if (PlayerFarming.Instance.currentWeapon == EquipmentType.None)
        {
            return Retry(req, "The Lamb has no weapon equipped.");
        }
        int currentLevel = GetCurrentWeaponLevel();
        if (currentLevel < 2)
        {
            return Retry(req, "The weapon is already at the lowest level.");
        }
        return Apply(req, () => SetWeaponAndLevel(PlayerFarming.Instance.currentWeapon, currentLevel - 1));
    }

    /// <summary>
    /// Switches to the weapon family given by the code value, keeping the current variant digit and
    /// level. With no weapon equipped, the variant is 0.
    /// </summary>
    public static EffectResponse ChangeWeapon(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        int code = CodeValue(req);
        int currentBonus = 0;
        if (PlayerFarming.Instance.currentWeapon != EquipmentType.None)
        {
            // Example: a current weapon value ending in 3 with code value 300 tries 303, and falls
            // back to 300 if 303 is not a usable weapon.
            currentBonus = (int)PlayerFarming.Instance.currentWeapon % 10;
        }
        EquipmentType targetWeapon = ResolveWeaponVariant(code, currentBonus);
        if (targetWeapon == EquipmentType.None)
        {
            return Retry(req, "That weapon isn't available.");
        }
        int currentLevel = GetCurrentWeaponLevel();
        return Apply(req, () => SetWeaponAndLevel(targetWeapon, currentLevel));
    }

    /// <summary>
    /// Keeps the current weapon family and replaces its last digit with the code value.
    /// </summary>
    public static EffectResponse ChangeBonus(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        int bonus = CodeValue(req);
        if (PlayerFarming.Instance.currentWeapon == EquipmentType.None)
        {
            return Retry(req, "The Lamb has no weapon equipped.");
        }
        int baseType = (int)PlayerFarming.Instance.currentWeapon;
        // Example: a current value of 207 becomes the base 200, and code value 4 then tries 204,
        // else 200.
        baseType -= baseType % 10;
        EquipmentType targetWeapon = ResolveWeaponVariant(baseType, bonus);
        if (targetWeapon == EquipmentType.None)
        {
            return Retry(req, "That weapon isn't available.");
        }
        int currentLevel = GetCurrentWeaponLevel();
        return Apply(req, () => SetWeaponAndLevel(targetWeapon, currentLevel));
    }

    /// <summary>
    /// Stores the level as the run's weapon level, equips the weapon at that level, and plays the
    /// pickup animation once, without looping, on track 0. The animation key is read from
    /// CurrentWeaponInfo after SetWeapon has run.
    /// </summary>
    private static void SetWeaponAndLevel(EquipmentType weapon, int level)
    {
        DataManager.Instance.CurrentRunWeaponLevel = level;
        PlayerFarming.Instance.playerWeapon.SetWeapon(weapon, level);
        PlayerFarming.Instance.Spine.AnimationState.SetAnimation(0, PlayerFarming.Instance.CurrentWeaponInfo.WeaponData.PickupAnimationKey, false);
    }

    /// <summary>
    /// Raises the run's curse level by 1, up to 32, and re-applies the equipped curse. It requires
    /// a crusade, unlocked curses and an equipped curse.
    /// </summary>
    public static EffectResponse CurseUp(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!DataManager.Instance.EnabledSpells)
        {
            return Retry(req, "Curses haven't been unlocked yet.");
        }
        if (PlayerFarming.Instance.currentCurse == EquipmentType.None)
        {
            return Retry(req, "The Lamb has no curse equipped.");
        }
        if (DataManager.Instance.CurrentRunCurseLevel >= 32)
        {
            return Retry(req, "The curse is already at max level.");
        }
        return Apply(req, () => SetCurse(PlayerFarming.Instance.currentCurse, DataManager.Instance.CurrentRunCurseLevel + 1));
    }

    /// <summary>
    /// Lowers the curse level by 1. A level below 2 retries, so the level never drops under 1.
    /// </summary>
    public static EffectResponse CurseDown(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!DataManager.Instance.EnabledSpells)
        {
            return Retry(req, "Curses haven't been unlocked yet.");
        }
        if (PlayerFarming.Instance.currentCurse == EquipmentType.None)
        {
            return Retry(req, "The Lamb has no curse equipped.");
        }
        if (DataManager.Instance.CurrentRunCurseLevel < 2)
        {
            return Retry(req, "The curse is already at the lowest level.");
        }
        return Apply(req, () => SetCurse(PlayerFarming.Instance.currentCurse, DataManager.Instance.CurrentRunCurseLevel - 1));
    }

    /// <summary>
    /// Equips the curse whose EquipmentType value is the code value, cast straight to the enum, at
    /// the current run curse level.
    /// </summary>
    public static EffectResponse ChangeCurse(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (!DataManager.Instance.EnabledSpells)
        {
            return Retry(req, "Curses haven't been unlocked yet.");
        }
        int code = CodeValue(req);
        return Apply(req, () => SetCurse((EquipmentType)code, DataManager.Instance.CurrentRunCurseLevel));
    }

    /// <summary>
    /// Keeps the hundreds part of the equipped curse value and adds the code value.
    /// </summary>
    public static EffectResponse ChangeCBonus(EffectRequest req)
    {
        if (!isDungeon())
        {
            return Retry(req, "The Lamb must be on a crusade.");
        }
        if (PlayerFarming.Instance.currentCurse == EquipmentType.None)
        {
            return Retry(req, "The Lamb has no curse equipped.");
        }
        int code = CodeValue(req);
        return Apply(req, () =>
        {
            EquipmentType current = PlayerFarming.Instance.currentCurse;
            // Example: a current value of 1203 with code value 5 gives 1200 + 5 = 1205.
            SetCurse((EquipmentType)(((int)current - (int)current % 100) + code), DataManager.Instance.CurrentRunCurseLevel);
        });
    }

    /// <summary>
    /// Stores the level as the run's curse level and sets the spell at that level. It then plays
    /// the current weapon's pickup animation once on track 0.
    /// </summary>
    private static void SetCurse(EquipmentType curse, int level)
    {
        DataManager.Instance.CurrentRunCurseLevel = level;
        PlayerFarming.Instance.playerSpells.SetSpell(curse, level);
        PlayerFarming.Instance.Spine.AnimationState.SetAnimation(0, PlayerFarming.Instance.CurrentWeaponInfo.WeaponData.PickupAnimationKey, false);
    }

    /// <summary>
    /// Reflection helpers for private game members. Field lookups search only instance non-public
    /// fields of the object's runtime type, so public fields, static fields and private fields
    /// declared on a base class are not found. A missing member makes GetField return null, and the
    /// next call then throws NullReferenceException.
    /// </summary>
    public static void setProperty(object target, string fieldName, object val)
    {
        target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, val);
    }
    public static object getProperty(object target, string fieldName)
    {
        return target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// Writes a private field of the object held in another private field of the first object.
    /// </summary>
    public static void setSubProperty(object target, string fieldName, string nestedFieldName, object val)
    {
        object b = target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        b.GetType().GetField(nestedFieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(b, val);
    }
    public static void callSubFunc(object target, string fieldName, string methodName, object val)
    {
        callSubFunc(target, fieldName, methodName, new object[] { val });
    }
    /// <summary>
    /// Calls a method on the object held in a private field. Unlike callFunc, this lookup also
    /// accepts public methods and uses FlattenHierarchy. The single-value overloads wrap their
    /// argument in a one-element array.
    /// </summary>
    public static void callSubFunc(object target, string fieldName, string methodName, object[] args)
    {
        object b = target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        b.GetType().GetMethod(methodName, BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, args);
    }
    public static void callFunc(object target, string methodName, object val)
    {
        callFunc(target, methodName, new object[] { val });
    }
    /// <summary>
    /// callFunc and callAndReturnFunc find only non-public instance methods. GetMethod throws
    /// AmbiguousMatchException when several overloads share the name.
    /// </summary>
    public static void callFunc(object target, string methodName, object[] args)
    {
        target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }
    public static object callAndReturnFunc(object target, string methodName, object val)
    {
        return callAndReturnFunc(target, methodName, new object[] { val });
    }
    public static object callAndReturnFunc(object target, string methodName, object[] args)
    {
        return target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    /// <summary>
    /// One System.Random shared by the whole class, created when the class is initialised.
    /// System.Random is not thread-safe, so it must be used from one thread at a time.
    /// </summary>
    public static System.Random rng = new System.Random();
}

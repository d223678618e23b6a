using System.Collections.Generic;
using Last.Battle;
using Last.Data;
using Last.Data.Master;
using Last.Data.User;
using Last.Defaine;
using Last.Management;
using Last.Systems;
using PriroTia;
using PriroTia.Utilities;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Codes are kind_direction_member, with the member numbered 1 to 5. "armor" maps to the Body kind,
/// and no code reaches Shield.
/// </summary>
[Effect("weapon_upgrade_1","weapon_upgrade_2","weapon_upgrade_3","weapon_upgrade_4","weapon_upgrade_5",
    "weapon_downgrade_1","weapon_downgrade_2","weapon_downgrade_3","weapon_downgrade_4","weapon_downgrade_5",
    "helm_upgrade_1","helm_upgrade_2","helm_upgrade_3","helm_upgrade_4","helm_upgrade_5",
    "helm_downgrade_1","helm_downgrade_2","helm_downgrade_3","helm_downgrade_4","helm_downgrade_5",
    "armor_upgrade_1","armor_upgrade_2","armor_upgrade_3","armor_upgrade_4","armor_upgrade_5",
    "armor_downgrade_1","armor_downgrade_2","armor_downgrade_3","armor_downgrade_4","armor_downgrade_5",
    "gauntlets_upgrade_1","gauntlets_upgrade_2","gauntlets_upgrade_3","gauntlets_upgrade_4","gauntlets_upgrade_5",
    "gauntlets_downgrade_1","gauntlets_downgrade_2","gauntlets_downgrade_3","gauntlets_downgrade_4","gauntlets_downgrade_5")]
    
public class EquipmentChange(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public enum EquipmentKind
    {
        Weapon,
        Shield,
        Body,
        Helm,
        Gauntlets
    }
    
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // prevent things being given to the player mid-battle
            var battleManager = BattlePlugManager.instance;
            if (battleManager.IsBattle()) return EffectResponse.Retry(request.ID);
        
            // figure out equipment type
            var equipmentKind = EquipmentKind.Weapon;
            if (request.code.Split('_')[0] == "weapon") equipmentKind = EquipmentKind.Weapon;
            if (request.code.Split('_')[0] == "helm") equipmentKind = EquipmentKind.Helm;
            if (request.code.Split('_')[0] == "armor") equipmentKind = EquipmentKind.Body;
            if (request.code.Split('_')[0] == "gauntlets") equipmentKind = EquipmentKind.Gauntlets;
            
            // figure out direction
            int direction = 1;
            if (request.code.Split('_')[1] == "upgrade")
                direction = 1;
            if (request.code.Split('_')[1] == "downgrade")
                direction = -1;
            
            // figure out member to upgrade
            var memberIndex = int.Parse(request.code.Split('_')[2]) - 1;
            
            // extra safety check that we're not in substate
            if (!PriroTiaMod.BattleSubstateCheck()) return EffectResponse.Retry(request.ID);
            
            // Every refusal is a retry, including already being at either end of the list or
            // having nothing to downgrade.
            if (!TryStepEquipment(memberIndex, direction, equipmentKind, out var originalEquip, out var newEquip))
                return EffectResponse.Retry(request.ID);

            var userDataManager = UserDataManager.Instance();
            var characterName = userDataManager.GetMemberData(memberIndex).Name;

            Il2CppSystem.SingletonMonoBehaviour<AudioManager>.instance.PlaySe(903);
            // Adding "d" to the direction word gives "upgraded" or "downgraded".
            PriroTiaMod._msgs.Enqueue($"{request.viewer} {request.code.Split('_')[1]}d {characterName}'s {originalEquip} to {newEquip}");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
    
    /// <summary>
    /// Weapon only needs weapon data. The armour kinds need armour data plus the matching
    /// EquipNPossible flag on the parts group.
    /// </summary>
    private static bool IsKind(OwnedItemData oi, EquipmentKind kind)
    {
        if (oi == null) return false;
        
        if (kind == EquipmentKind.Weapon)
            return oi.Weapon != null; // weapons are ONLY for the weapon slot
        
        if (oi.Armor == null) return false;
        
        var pg = oi.PartsGroup;
        if (pg == null) return false;
        
        return kind switch
        {
            EquipmentKind.Shield => pg.Equip2Possible == 1, // offhand
            EquipmentKind.Body => pg.Equip3Possible == 1,
            EquipmentKind.Helm => pg.Equip4Possible == 1,
            EquipmentKind.Gauntlets => pg.Equip5Possible == 1,
            _ => false
        };
    }

    /// <summary>
    /// Returns the first equipped item of the kind. For weapons, the dominant-arm slot is checked
    /// first, so that weapon is the one stepped when both hands hold one.
    /// </summary>
    private static bool TryGetEquippedOfKind(OwnedCharacterData ch, EquipmentKind kind, out EquipSlotType slot, out OwnedItemData owned)
    {
        slot = default;
        owned = null;

        var eq = ch?.EquipmentData;
        if (eq == null) return false;

        // Prefer dominant arm for weapons
        if (kind == EquipmentKind.Weapon)
        {
            var dom = ch.GetDominantArm();
            // A dominant arm of 0 skips the preference and falls through to the scan.
            if (dom != 0 && eq.ContainsKey(dom))
            {
                var oi = eq[dom];
                if (IsKind(oi, kind)) { slot = dom; owned = oi; return true; }
            }
        }

        foreach (var kv in eq)
        {
            var oi = kv.Value;
            if (!IsKind(oi, kind)) continue;
            slot = kv.Key;
            owned = oi;
            return true;
        }

        return false;
    }

    private static bool IsSlotEmpty(OwnedCharacterData ch, EquipSlotType slot)
    {
        var eq = ch.EquipmentData;
        if (eq == null) return true;
        if (!eq.ContainsKey(slot)) return true;

        var oi = eq[slot];
        // A slot holding an item with neither weapon nor armour data counts as empty.
        return oi == null || (oi.Weapon == null && oi.Armor == null);
    }

    /// <summary>
    /// Uses the first empty slot among those the game allows for the item. If none is empty, the
    /// first allowed slot is used anyway.
    /// </summary>
    private static bool TryPickSlotFor(OwnedCharacterData ch, OwnedItemData item, out EquipSlotType slot)
    {
        slot = default;

        if (ch == null || item == null || item.PartsGroup == null) return false;

        var dominant = ch.GetDominantArm();
        var can = EquipUtility.GetCanEquipSlots(item.PartsGroup, dominant, false);

        if (can == null || can.Count == 0) return false;

        // choose an empty possible slot if possible
        for (int i = 0; i < can.Count; i++)
        {
            var s = can[i];
            if (!IsSlotEmpty(ch, s)) continue;
            slot = s;
            return true;
        }

        // otherwise replace the first possible
        slot = can[0];
        return true;
    }

    private static int WeaponIdToContentId(int weaponId)
    {
        var c = ContentUtitlity.GetContentOfTypeValue(Last.Defaine.Content.ContentType.Weapon, weaponId);
        // 0 means no content entry exists for this id, and callers treat 0 as not found.
        return c != null ? c.Id : 0;
    }

    private static int ArmorIdToContentId(int armorId)
    {
        var c = ContentUtitlity.GetContentOfTypeValue(Last.Defaine.Content.ContentType.Armor, armorId);
        return c != null ? c.Id : 0;
    }

    /// <summary>
    /// Builds the master list of pieces this member's job can equip, sorts it into a fixed order,
    /// and moves one position along it. Direction must be exactly 1 or -1. On failure,
    /// originalEquip stays "empty" or the current name, and newEquip stays "".
    /// </summary>
    public static bool TryStepEquipment(int memberIndex, int direction, EquipmentKind kind, out string originalEquip,
        out string newEquip)
    {
        originalEquip = "empty";
        newEquip = "";

        if (direction != 1 && direction != -1) return false;
        
        var userDataManager = UserDataManager.Instance();
        var ch = userDataManager.GetMemberData(memberIndex);
        if (ch == null) return false;

        var job = ch.JobId;

        var hasCur = TryGetEquippedOfKind(ch, kind, out var curSlot, out var curOwned);
        if (hasCur) originalEquip = curOwned.NaturalName;
        var curWeaponId = hasCur ? curOwned.Weapon?.Id ?? 0 : 0;
        var curArmorId = hasCur ? curOwned.Armor?.Id ?? 0 : 0;
        var curContentId = hasCur ? curOwned.ContentId : 0;

        // if they don't already have one of this type, only allow upgrade (to equip the first eligible piece)
        if (!hasCur)
        {
            // With nothing of this kind equipped, only an upgrade is allowed, and it equips the
            // first entry of the sorted list.
            if (direction != 1) return false;
        }
        else
        {
            // cannot step off unknown equipped ids
            if (curContentId == 0) return false;
        }

        if (kind == EquipmentKind.Weapon)
        {
            var weapons = MasterManager.Instance.GetList<Weapon>();
            var jobGroups = MasterManager.Instance.GetList<JobGroup>();
            if (weapons == null || jobGroups == null) return false;

            var eligible = new List<Weapon>();

            foreach (var kv in weapons)
            {
                var w = kv.Value;
                if (w == null) continue;

                if (!jobGroups.ContainsKey(w.EquipJobGroupId)) continue;
                if (!EquipUtility.CanEquipped(jobGroups[w.EquipJobGroupId], job)) continue;

                // must exist in content mapping
                if (WeaponIdToContentId(w.Id) == 0) continue;

                eligible.Add(w);
            }

            if (eligible.Count == 0) return false;

            // The order is SortId, then lower Attack first, then Id. For example, with equal
            // SortId, attack 30 sorts before 45, so upgrading from the 30 weapon gives the 45 one.
            eligible.Sort((a, b) =>
            {
                var c = a.SortId.CompareTo(b.SortId);
                if (c != 0) return c;
                c = a.Attack.CompareTo(b.Attack);
                if (c != 0) return c;
                return a.Id.CompareTo(b.Id);
            });

            int targetIndex;
            if (!hasCur)
            {
                targetIndex = 0;
            }
            else
            {
                if (curWeaponId == 0) return false;

                int idx = -1;
                for (int i = 0; i < eligible.Count; i++)
                {
                    if (eligible[i].Id != curWeaponId) continue;
                    idx = i;
                    break;
                }

                // The current weapon must itself be in the eligible list. One the job cannot
                // equip, or one without a content entry, cannot be stepped from.
                if (idx < 0) return false;
                // At the end of the list nothing is changed, so a further upgrade or downgrade is
                // refused.
                if (direction == 1 && idx == eligible.Count - 1) return false;
                if (direction == -1 && idx == 0) return false;

                // For example, index 3 with direction -1 targets index 2.
                targetIndex = idx + direction;
            }

            var targetWeapon = eligible[targetIndex];
            if (targetWeapon == null) return false;

            var weaponId = targetWeapon.Id;
            var itemId = WeaponIdToContentId(weaponId);
            if (itemId == 0) return false;

            var ownedItemClient = new OwnedItemClient();
            var ownedCharacterClient = new OwnedCharacterClient();

            if (hasCur)
            {
                // Detach from character
                ownedCharacterClient.RemoveEquipOfTargetSlot(ch.Id, curSlot);
                // Remove owned item
                ownedItemClient.RemoveOwnedItem(curContentId, 1);
            }

            // Add new owned item
            ownedItemClient.AddOwnedItem(itemId, 1);

            var normals = userDataManager.Last_Management_OwnedItemClient_IOwnedItemClient_GetNormalOwnedItemList();
            OwnedItemData ownedItem = null;

            // Takes the first stack with a positive count that matches the content id, the job,
            // the kind and the master id.
            foreach (var kvp in normals)
            {
                var oi = kvp.Value;
                if (oi == null || oi.Count <= 0) continue;
                if (oi.ContentId != itemId) continue;
                if (!EquipUtility.CanEquipped(oi, job)) continue;
                if (!IsKind(oi, kind)) continue;
                if (kind == EquipmentKind.Weapon)
                {
                    if (oi.Weapon == null || oi.Weapon.Id != weaponId) continue;
                }
                else
                {
                    if (oi.Armor == null || oi.Armor.Id != weaponId) continue;
                }

                ownedItem = oi;
                break;
            }
            
            // A replacement goes back into the slot the old piece occupied. Only a fresh equip
            // picks a slot.
            if (!hasCur)
            {
                if (!TryPickSlotFor(ch, ownedItem, out curSlot)) return false;
            }
            
            ownedCharacterClient.SetEquip(ch.Id, curSlot, ownedItem);
            // Equipment parameters are refreshed, then the overall parameters, so the stats
            // reflect the new piece.
            ch.UpdateEquipParameter();
            ch.UpdateParameter();

            newEquip = ownedItem.NaturalName;
            return true;
        }
        else
        {
            var armors = MasterManager.Instance.GetList<Armor>();
            var jobGroups = MasterManager.Instance.GetList<JobGroup>();
            if (armors == null || jobGroups == null) return false;

            var eligible = new List<Armor>();

            foreach (var kv in armors)
            {
                var a = kv.Value;
                if (a == null) continue;

                if (!jobGroups.ContainsKey(a.EquipJobGroupId)) continue;
                if (!EquipUtility.CanEquipped(jobGroups[a.EquipJobGroupId], job)) continue;

                // must exist in content mapping
                var c = ContentUtitlity.GetContentOfTypeValue(Last.Defaine.Content.ContentType.Armor, a.Id);
                if (c == null) continue;

                // also ensure it maps to the right slot kind
                var tmp = new OwnedItemData(c, a, 1, null);
                if (!IsKind(tmp, kind)) continue;

                eligible.Add(a);
            }

            if (eligible.Count == 0) return false;

            // The order is SortId, then lower Defense first, then lower EvasionRate, then Id, as
            // for weapons. For example, with equal SortId, defense 12 sorts before 20, so
            // upgrading from the 12 piece gives the 20 one.
            eligible.Sort((x, y) =>
            {
                var c = x.SortId.CompareTo(y.SortId);
                if (c != 0) return c;
                c = x.Defense.CompareTo(y.Defense);
                if (c != 0) return c;
                c = x.EvasionRate.CompareTo(y.EvasionRate);
                if (c != 0) return c;
                return x.Id.CompareTo(y.Id);
            });

            int targetIndex;
            if (!hasCur)
            {
                targetIndex = 0;
            }
            else
            {
                if (curArmorId == 0) return false;

                int idx = -1;
                for (int i = 0; i < eligible.Count; i++)
                {
                    if (eligible[i].Id != curArmorId) continue;
                    idx = i;
                    break;
                }

                if (idx < 0) return false;
                if (direction == 1 && idx == eligible.Count - 1) return false;
                if (direction == -1 && idx == 0) return false;

                targetIndex = idx + direction;
            }

            var targetArmor = eligible[targetIndex];
            if (targetArmor == null) return false;

            var armorId = targetArmor.Id;
            var itemId = ArmorIdToContentId(armorId);
            if (itemId == 0) return false;

            var ownedItemClient = new OwnedItemClient();
            var ownedCharacterClient = new OwnedCharacterClient();

            if (hasCur)
            {
                // Detach from character
                ownedCharacterClient.RemoveEquipOfTargetSlot(ch.Id, curSlot);
                // Remove owned item
                ownedItemClient.RemoveOwnedItem(curContentId, 1);
            }

            // Add new owned item
            ownedItemClient.AddOwnedItem(itemId, 1);

            var normals = userDataManager.Last_Management_OwnedItemClient_IOwnedItemClient_GetNormalOwnedItemList();
            OwnedItemData ownedItem = null;

            foreach (var kvp in normals)
            {
                var oi = kvp.Value;
                if (oi == null || oi.Count <= 0) continue;
                if (oi.ContentId != itemId) continue;
                if (!EquipUtility.CanEquipped(oi, job)) continue;
                if (!IsKind(oi, kind)) continue;

                if (kind == EquipmentKind.Weapon)
                {
                    if (oi.Weapon == null || oi.Weapon.Id != armorId) continue;
                }
                else
                {
                    if (oi.Armor == null || oi.Armor.Id != armorId) continue;
                }

                ownedItem = oi;
                break;
            }
            
            if (!hasCur)
            {
                if (!TryPickSlotFor(ch, ownedItem, out curSlot)) return false;
            }
            
            ownedCharacterClient.SetEquip(ch.Id, curSlot, ownedItem);
            ch.UpdateEquipParameter();
            ch.UpdateParameter();

            newEquip = ownedItem.NaturalName;
            return true;
        }
    }
}

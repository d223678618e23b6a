using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using PriroTia.Common;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Last.Battle;
using Last.Data.User;
using Last.Defaine;
using Last.Management;

namespace PriroTia.Delegates.Effects.Implementations;
 
/// <summary>
/// Strips attack-up and defence-up conditions from the whole party or from one random standing
/// member.
/// </summary>
[Effect("buffremove_all", "buffremove_random")]
public class BuffRemove : Effect
{
    public BuffRemove(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    /// <summary>
    /// Returns Retry outside battle, when the substate check fails, when no listed buff was present
    /// to remove, or on any exception.
    /// </summary>
    public override EffectResponse Start(EffectRequest request)
    {
        BattlePlugManager bpm;
        bool success;
        ConditionType[] BuffConditions;

        try
        {
            bpm = Last.Battle.BattlePlugManager.instance;
            if (!bpm.IsBattle())
            {
                return EffectResponse.Retry(request.ID);
            }
            if (!PriroTiaMod.BattleSubstateCheck())
            {
                return EffectResponse.Retry(request.ID);
            }

            success = false;

            // The same ten conditions the mega buff adds, removed in this order when present.
            BuffConditions = new[]
            {
                ConditionType.DEF_UP_SMALL,
                ConditionType.DEF_UP_MEDIUM,
                ConditionType.DEF_UP_STRONG,
                ConditionType.DEF_UP_VERY_STRONG,
                ConditionType.DEF_UP_EXTRA_STRONG,
                ConditionType.DEF_UP2,
                ConditionType.ATK_UP_SMALL,
                ConditionType.ATK_UP_MEDIUM,
                ConditionType.ATK_UP_STRONG,
                ConditionType.ATK_UP_VERY_STRONG
            };

            // "buffremove_random" splits to "random". A code with no underscore throws, and the
            // catch turns that into Retry.
            if (request.code.Split('_')[1] == "all")
            {
                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                         Instance().GetMemberData(i);

                    // Empty slots and knocked-out members are skipped in the all branch.
                    if (target == null)
                        continue;

                    bool isKO = PriroTiaMod.KOcheck(i);
                    if (isKO)
                        continue;
                    else
                    {
                        Il2CppReferenceArray<BattlePlayerData> units = Last.Battle.BattlePlugManager.instance.GetPlayerUnits();
                        foreach (BattlePlayerData bpd in units)
                        {
                            OwnedCharacterData memberData = bpd.GetOwnedCharacterData();

                            // The matching battle unit is the one whose corpsIndex equals slot i.
                            if (bpd.corpsIndex == i)
                            {
                                foreach (ConditionType condition in BuffConditions)
                                {

                                    // This check is the reverse of the add effects: only
                                    // conditions the unit currently has are removed, and each
                                    // removal sets success.
                                    if (bpd.BattleUnitDataInfo.GetConditionType().Contains(condition))
                                    {
                                        bpm.BattleConditionController.InterruptRemoveCondition(
                                            bpd, condition);                                     
                                        success = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (success)
                    PriroTiaMod._msgs.Enqueue($"{request.viewer} removed your team's buffs");
            }
            else if (request.code.Split('_')[1] == "random")
            {
                int[] slots = { 0, 1, 2, 3 };
                // Random sort keys shuffle the slots, for example into 2, 3, 1, 0.
                List<int> randomTeam = Enumerable.ToList(slots.OrderBy(x => PriroTiaMod.rnd
                    .Next()));

                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                    Instance().GetMemberData(randomTeam[i]);

                    // One empty slot makes the whole request retry unless buffs were already removed.
                    if (target == null)
                    {
                        if (success)
                            break;
                        return EffectResponse.Retry(request.ID);
                    }


                    bool isKO = PriroTiaMod.KOcheck(randomTeam[i]);
                    if (isKO)
                        continue;
                    else
                    {
                        // The first shuffled standing member who had any listed buff loses all of
                        // them. Members with none pass the turn to the next one.
                        if (!success)
                        {
                            Il2CppReferenceArray<BattlePlayerData> units = Last.Battle.BattlePlugManager.instance.GetPlayerUnits();
                            foreach (BattlePlayerData bpd in units)
                            {
                                OwnedCharacterData memberData = bpd.GetOwnedCharacterData();

                                if (bpd.corpsIndex == randomTeam[i])
                                {
                                    foreach (ConditionType condition in BuffConditions)
                                    {
                                        if (bpd.BattleUnitDataInfo.GetConditionType().Contains(condition))
                                        {
                                            bpm.BattleConditionController.InterruptRemoveCondition(
                                                bpd, condition);                                            
                                            success = true;
                                        }
                                    }

                                    // Queued once, for the member who lost any buffs.
                                    if (success)
                                        PriroTiaMod._msgs.Enqueue($"{request.viewer} removed " +
                                            $"{memberData.Name}'s buffs");
                                }
                            }
                        }
                    }
                }
            }

            // If no standing member had any of these buffs, the request is retried.
            if (!success)
            {
                return EffectResponse.Retry(request.ID);
            }

            AudioManager.instance.PlaySe(217);
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}

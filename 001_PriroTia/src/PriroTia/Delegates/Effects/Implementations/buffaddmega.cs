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
/// Mega buff: defence-up and attack-up levels together, for the whole party or one random standing
/// member.
/// </summary>
[Effect("buffaddmega_all", "buffaddmega_random")]
public class BuffAddMega : Effect
{
    public BuffAddMega(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    /// <summary>
    /// Returns Retry outside battle, when the substate check fails, when no condition was added, or
    /// when anything throws.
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

            // Ten conditions: six defence levels followed by four attack levels, each added only
            // if missing.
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
                ConditionType.ATK_UP_VERY_STRONG,
            };

            // The suffix after the first underscore picks the branch. A code without an underscore
            // throws, and the catch turns that into Retry.
            if (request.code.Split('_')[1] == "all")
            {
                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                         Instance().GetMemberData(i);

                    // Empty slots and knocked-out members are skipped without stopping the loop.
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

                            // corpsIndex ties the battle unit to party slot i.
                            if (bpd.corpsIndex == i)
                            {
                                foreach (ConditionType condition in BuffConditions)
                                {

                                    // Only missing conditions are added. success records that at
                                    // least one of the ten was new.
                                    if (!bpd.BattleUnitDataInfo.GetConditionType().Contains(condition))
                                    {
                                        bpm.BattleConditionController.InterruptAddCondition(
                                            bpd, condition);
                                        success = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (success)
                    PriroTiaMod._msgs.Enqueue(
                        $"{request.viewer} gave your team a mega buff");
            }
            else if (request.code.Split('_')[1] == "random")
            {
                int[] slots = { 0, 1, 2, 3 };
                // Sorting on random keys shuffles the four slots, for example into 1, 3, 0, 2.
                List<int> randomTeam = Enumerable.ToList(slots.OrderBy(x => PriroTiaMod.rnd
                    .Next()));

                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                    Instance().GetMemberData(randomTeam[i]);

                    // Empty slots are skipped without stopping the loop.
                    if (target == null)
                        continue;


                    bool isKO = PriroTiaMod.KOcheck(randomTeam[i]);
                    if (isKO)
                        continue;
                    else
                    {
                        // At most one member is buffed. A member who already had all ten leaves
                        // success false, so the next shuffled member is tried.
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
                                        if (!bpd.BattleUnitDataInfo.GetConditionType().Contains(condition))
                                        {
                                            bpm.BattleConditionController.InterruptAddCondition(
                                                bpd, condition);                                                                                                                                  
                                            success = true;
                                        }
                                    }

                                    // Queued for the matched unit, after its conditions have been
                                    // processed, only when at least one was added.
                                    if (success)
                                        PriroTiaMod._msgs.Enqueue(
                                                $"{request.viewer} gave {memberData.Name} a mega buff");
                                }
                            }
                        }
                    }
                }
            }

            // When nothing was added anywhere, the request is retried instead of succeeding.
            if (!success)
            {
                return EffectResponse.Retry(request.ID);
            }

            AudioManager.instance.PlaySe(364);
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}

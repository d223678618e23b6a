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
/// Grants HP_AUTO_RECOVERY to the whole party or to one random standing member.
/// </summary>
[Effect("buffregen_all", "buffregen_random")]
public class BuffRegen : Effect
{
    public BuffRegen(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    /// <summary>
    /// Returns Retry outside battle, when the substate check fails, when no unit newly received
    /// regen, or on any exception.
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

            BuffConditions = new[]
            {
                ConditionType.HP_AUTO_RECOVERY
            };

            // "buffregen_all" splits to "all". A code without an underscore throws and is caught
            // as Retry.
            if (request.code.Split('_')[1] == "all")
            {
                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                         Instance().GetMemberData(i);

                    // The all branch skips empty slots and knocked-out members.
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

                            // The unit for slot i is found by its corpsIndex.
                            if (bpd.corpsIndex == i)
                            {
                                foreach (ConditionType condition in BuffConditions)
                                {
                                    // A unit that already regenerates is left as is. If every
                                    // standing member already has it, success stays false.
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
                    PriroTiaMod._msgs.Enqueue($"{request.viewer} gave your team regen");
            }
            else if (request.code.Split('_')[1] == "random")
            {
                int[] slots = { 0, 1, 2, 3 };
                // Random sort keys give a shuffled slot order such as 0, 2, 3, 1.
                List<int> randomTeam = Enumerable.ToList(slots.OrderBy(x => PriroTiaMod.rnd
                    .Next()));

                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                    Instance().GetMemberData(randomTeam[i]);

                    // An empty slot reached before regen was granted retries the whole request.
                    if (target == null)
                    {
                        if (success)
                            continue;
                        return EffectResponse.Retry(request.ID);
                    }


                    bool isKO = PriroTiaMod.KOcheck(randomTeam[i]);
                    if (isKO)
                        continue;
                    else
                    {
                        // After one member gains regen, later slots are ignored. Members who
                        // already had it are passed over.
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

                                            // In random mode the message is queued only when regen
                                            // was actually added.
                                            PriroTiaMod._msgs.Enqueue($"{request.viewer} " +
                                                $"gave {memberData.Name} regen");

                                        }                                      
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // No new regen anywhere means Retry rather than Success.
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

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
/// Serves both codes. The suffix after the first underscore chooses the whole party or one random
/// standing member.
/// </summary>
[Effect("buffadddef_all", "buffadddef_random")]
public class BuffAddDef : Effect
{
    public BuffAddDef(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    /// <summary>
    /// Adds each missing defence-up level. It retries outside battle, when the substate check
    /// fails, when no unit gained anything, or on any exception.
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

            // The six defence levels, DEF_UP2 included, are all applied at once.
            BuffConditions = new[]
            {
                ConditionType.DEF_UP_SMALL,
                ConditionType.DEF_UP_MEDIUM,
                ConditionType.DEF_UP_STRONG,
                ConditionType.DEF_UP_VERY_STRONG,
                ConditionType.DEF_UP_EXTRA_STRONG,
                ConditionType.DEF_UP2
            };

            // "buffadddef_random" splits to "random". A code with no underscore throws and ends in
            // Retry through the catch.
            if (request.code.Split('_')[1] == "all")
            {
                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                         Instance().GetMemberData(i);

                    // In the all branch, empty slots and knocked-out members are simply skipped.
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

                            // Matches the battle unit to the party slot by corpsIndex.
                            if (bpd.corpsIndex == i)
                            {
                                foreach (ConditionType condition in BuffConditions)
                                {

                                    // A level the unit already has is left alone. If every
                                    // standing member already has all six, success stays false.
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
                    PriroTiaMod._msgs.Enqueue($"{request.viewer} buffed your team's defense");
            }
            else if (request.code.Split('_')[1] == "random")
            {
                int[] slots = { 0, 1, 2, 3 };
                // Random sort keys shuffle the slots. Example: 3, 1, 0, 2 tries slot 3 first.
                List<int> randomTeam = Enumerable.ToList(slots.OrderBy(x => PriroTiaMod.rnd
                    .Next()));

                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                    Instance().GetMemberData(randomTeam[i]);

                    // Empty slots in the shuffled order are skipped.
                    if (target == null)
                        continue;


                    bool isKO = PriroTiaMod.KOcheck(randomTeam[i]);
                    if (isKO)
                        continue;
                    else
                    {
                        // Once a member has gained a level, the rest are skipped. A member who
                        // already had every level passes the turn to the next one.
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
                                    if (success)
                                        PriroTiaMod._msgs.Enqueue($"{request.viewer} buffed " +
                                            $"{memberData.Name}'s defense");
                                }
                            }
                        }
                    }
                }
            }

            // Nothing added on any member means Retry, not Success.
            if (!success)
            {
                return EffectResponse.Retry(request.ID);
            }

            AudioManager.instance.PlaySe(209);
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}

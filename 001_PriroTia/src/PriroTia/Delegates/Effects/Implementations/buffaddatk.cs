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
/// Serves both codes. The part after the first underscore picks the whole party or one random
/// standing member.
/// </summary>
[Effect("buffaddatk_all", "buffaddatk_random")]
public class BuffAddAtk : Effect
{
    public BuffAddAtk(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    /// <summary>
    /// Adds every attack-up level the unit does not already have. Returns Retry outside battle,
    /// when the substate check fails, when nothing new was added, or on any exception, so the
    /// request can be tried again later.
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

            // All four levels are applied together, not just one of them.
            BuffConditions = new[]
            {
                ConditionType.ATK_UP_SMALL,
                ConditionType.ATK_UP_MEDIUM,
                ConditionType.ATK_UP_STRONG,
                ConditionType.ATK_UP_VERY_STRONG,
            };

            // "buffaddatk_all" splits to "all". A code with no underscore throws, and the catch
            // turns that into Retry.
            if (request.code.Split('_')[1] == "all")
            {
                // Party slots run from 0 to 3. An empty slot or a knocked-out member is skipped.
                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                         Instance().GetMemberData(i);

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

                            // Only the battle unit whose corpsIndex equals the party slot is
                            // changed.
                            if (bpd.corpsIndex == i)
                            {
                                foreach (ConditionType condition in BuffConditions)
                                {
                                    // Skipping conditions already present means success is set
                                    // only when at least one new level is added.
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
                    PriroTiaMod._msgs.Enqueue($"{request.viewer} buffed your team's attack");
            }
            else if (request.code.Split('_')[1] == "random")
            {

                int[] slots = { 0, 1, 2, 3 };
                // Each slot gets a random sort key, which gives a shuffled order such as 2, 0, 3,
                // 1.
                List<int> randomTeam = Enumerable.ToList(slots.OrderBy(x => PriroTiaMod.rnd
                    .Next()));

                for (int i = 0; i < 4; i++)
                {
                    OwnedCharacterData target = Last.Management.UserDataManager.
                    Instance().GetMemberData(randomTeam[i]);

                    // As in the all branch, empty slots are skipped.
                    if (target == null)
                        continue;


                    bool isKO = PriroTiaMod.KOcheck(randomTeam[i]);
                    if (isKO)
                        continue;
                    else
                    {
                        // After one member gains a condition, later slots are passed over, so at
                        // most one member is buffed.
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
                                        PriroTiaMod.mls.LogInfo(condition);
                                        if (!bpd.BattleUnitDataInfo.GetConditionType().Contains(condition))
                                        {
                                            bpm.BattleConditionController.InterruptAddCondition(
                                                bpd, condition);
                                            success = true;
                                        }
                                    }
                                    if (success)
                                        PriroTiaMod._msgs.Enqueue($"{request.viewer} buffed " +
                                            $"{memberData.Name}'s attack");
                                }
                            }
                        }
                    }
                }
            }

            // A request that changed nothing reports Retry rather than Success.
            if (!success)
            {
                return EffectResponse.Retry(request.ID);
            }

            AudioManager.instance.PlaySe(367);
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
}

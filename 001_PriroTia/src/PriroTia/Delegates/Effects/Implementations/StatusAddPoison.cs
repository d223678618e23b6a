using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Last.Battle;
using ConnectorLib.JSON;
using Last.Data;
using Last.Data.User;
using Last.Management;
using Last.Defaine;
using Last.UI.KeyInput;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Inflicts Poison in battle, either on every living member or on one random living member.
    /// </summary>
    [Effect("statusaddpoison_all", "statusaddpoison_random")]
    public class StatusAddPoison : Effect
    {
        public StatusAddPoison(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // The effect acts on battle units, so outside battle it retries before any member
                // or unit is touched.
                BattlePlugManager battle_instance = BattlePlugManager.instance;
                if (!battle_instance.IsBattle())
                {
                    return EffectResponse.Retry(request.ID);
                }

                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                bool gave_status = false;
                ConditionType type = ConditionType.Poison;

                if (request.code.Split('_')[1] == "all")
                {
                    for (int id = 0; id < 4; id++)
                    {
                        Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(id);
                        if (data == null)
                        {
                            continue;
                        }
                        bool KOd = PriroTiaMod.KOcheck(id);
                        bool StatusOnCD = PriroTiaMod.Statuscheck(id, 10);
                        if (!KOd)
                        {
                            // Battle units are matched to the party slot by corpsIndex, because
                            // the units array is not indexed by slot.
                            Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> player_units = BattlePlugManager.instance.GetPlayerUnits();
                            foreach (BattlePlayerData unit in player_units)
                            {
                                OwnedCharacterData unit_data = unit.GetOwnedCharacterData();
                                
                                if (unit.corpsIndex == id)
                                {
                                    // A unit that already has Poison is skipped. Success therefore
                                    // means at least one new condition was added.
                                    if (!unit.BattleUnitDataInfo.GetConditionType().Contains(type))
                                    {
                                        battle_instance.BattleConditionController.InterruptAddCondition(unit, type);
                                        gave_status = true;
                                    }
                                }
                            }
                        }
                    }
                    // The message is queued only if something changed. The no-change case falls
                    // through to the shared Retry below.
                    if (gave_status)
                        PriroTiaMod._msgs.Enqueue(request.viewer + " poisoned your team");
                }
                else if (request.code.Split('_')[1] == "random")
                {
                    int[] numbers = { 0, 1, 2, 3 };
                    List<int> rand_num = numbers.OrderBy(x => PriroTiaMod.rnd.Next()).ToList();
                    for (int i = 0; i < 4; i++)
                    {
                        Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(rand_num[i]);
                        if (data == null)
                        {
                            continue;
                        }
                        bool KOd = PriroTiaMod.KOcheck(rand_num[i]);
                        if (!KOd)
                        {
                            // Once one member has been poisoned, later members are skipped. An
                            // already-poisoned member does not count, so the next shuffled living
                            // member is tried.
                            if (!gave_status)
                            {
                                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> player_units = BattlePlugManager.instance.GetPlayerUnits();
                                foreach (BattlePlayerData unit in player_units)
                                {
                                    OwnedCharacterData unit_data = unit.GetOwnedCharacterData();

                                    if (unit.corpsIndex == rand_num[i])
                                    {
                                        if (!unit.BattleUnitDataInfo.GetConditionType().Contains(type))
                                        {
                                            battle_instance.BattleConditionController.InterruptAddCondition(unit, type);
                                            gave_status = true;
                                            PriroTiaMod._msgs.Enqueue(request.viewer + " poisoned " + unit_data.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Shared by both modes: nothing was added, so the request is retried.
                if (!gave_status)
                {
                    return EffectResponse.Retry(request.ID);
                }

                AudioManager.instance.PlaySe(912);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug($"effect error: {e}");
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}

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
    /// Inflicts a randomly drawn condition in battle, either on every living member or on one
    /// random living member.
    /// </summary>
    [Effect("statusaddrandom_all", "statusaddrandom_random")]
    public class StatusAddRandom : Effect
    {
        public StatusAddRandom(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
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
                // This starting value is always replaced by a random draw before it is used.
                ConditionType type = ConditionType.Poison;
                // Each draw picks uniformly from these eight conditions. Poison and Poison2 are
                // both entries, so some poison type comes up two times in eight.
                ConditionType[] condition_types = { ConditionType.Poison, ConditionType.Dark, ConditionType.Fright, ConditionType.Pain, ConditionType.Chaos, ConditionType.Poison2, ConditionType.Charm, ConditionType.Agility };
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
                        if (!KOd)
                        {
                            Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> player_units = BattlePlugManager.instance.GetPlayerUnits();
                            foreach (BattlePlayerData unit in player_units)
                            {
                                OwnedCharacterData unit_data = unit.GetOwnedCharacterData();

                                if (unit.corpsIndex == id)
                                {
                                    // A new condition is drawn for each unit, so members in "all"
                                    // mode can receive different conditions.
                                    type = condition_types[PriroTiaMod.rnd.Next(condition_types.Length)];

                                    // If the drawn condition is already on the unit, that unit
                                    // gets nothing this time. There is no redraw.
                                    if (!unit.BattleUnitDataInfo.GetConditionType().Contains(type))
                                    {
                                        battle_instance.BattleConditionController.InterruptAddCondition(unit, type);
                                        gave_status = true;
                                    }
                                }
                            }
                        }
                    }
                    // The message is queued only if at least one unit gained a condition.
                    // Otherwise the shared Retry below applies.
                    if (gave_status)
                        PriroTiaMod._msgs.Enqueue(request.viewer + " gave your team status effects");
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
                            if (!gave_status)
                            {
                                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> player_units = BattlePlugManager.instance.GetPlayerUnits();
                                foreach (BattlePlayerData unit in player_units)
                                {
                                    OwnedCharacterData unit_data = unit.GetOwnedCharacterData();

                                    if (unit.corpsIndex == rand_num[i])
                                    {
                                        // In random mode, a member whose draw is already present
                                        // is passed over. The next shuffled living member gets its
                                        // own fresh draw.
                                        type = condition_types[PriroTiaMod.rnd.Next(condition_types.Length)];

                                        if (!unit.BattleUnitDataInfo.GetConditionType().Contains(type))
                                        {
                                            battle_instance.BattleConditionController.InterruptAddCondition(unit, type);
                                            gave_status = true;
                                            if (type.ToString() == "Bersak")
                                            {
                                                PriroTiaMod._msgs.Enqueue(request.viewer + " gave " + unit_data.Name + " Berserk");
                                            }
                                            // The viewer message shows the condition's enum name
                                            // as it is.
                                            PriroTiaMod._msgs.Enqueue(request.viewer + " gave " + unit_data.Name + " " + type.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Shared by both modes: no condition was added, so the request is retried.
                if (!gave_status)
                {
                    return EffectResponse.Retry(request.ID);
                }

                AudioManager.instance.PlaySe(371);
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

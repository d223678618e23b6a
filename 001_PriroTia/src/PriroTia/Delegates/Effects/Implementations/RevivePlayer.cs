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
    /// Revives at most one knocked-out member, picked at random from party slots 0 to 4, and fills
    /// that member's HP to max.
    /// </summary>
    [Effect("reviveplayer")]
    public class RevivePlayer : Effect
    {
        public RevivePlayer(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                bool revived = false;
                // Shuffling the slot indices means the first KO'd member found is random.
                // Otherwise the lowest KO'd slot would always be the one revived.
                int[] numbers = { 0, 1, 2, 3, 4 };
                List<int> rand_num = numbers.OrderBy(x => PriroTiaMod.rnd.Next()).ToList();

                // Outside the accepted battle substate the request is returned as Retry, so it can
                // be attempted again later instead of failing.
                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                for (int i = 0; i < 5; i++)
                {
                    OwnedCharacterData data = UserDataManager.Instance().GetMemberData(rand_num[i]);
                    if (data == null)
                    {
                        continue;
                    }
                    
                    bool KOd = PriroTiaMod.KOcheck(rand_num[i]);
                    if (KOd)
                    {
                        // After one revive, any other KO'd members are skipped, though the loop
                        // still visits every slot.
                        if (!revived)
                        {
                            // Down and Dying are cleared on the member data in every case. In
                            // battle, the matching battle unit is reset as well below.
                            Last.Interpreter.Instructions.External.Character.RemoveCondition(data.Id, (int)ConditionType.Down, null);
                            Last.Interpreter.Instructions.External.Character.RemoveCondition(data.Id, (int)ConditionType.Dying, null);

                            BattlePlugManager battle_instance = BattlePlugManager.instance;
                            if (battle_instance.IsBattle())
                            {
                                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> player_units = BattlePlugManager.instance.GetPlayerUnits();
                                foreach (BattlePlayerData unit in player_units)
                                {
                                    OwnedCharacterData unit_data = unit.GetOwnedCharacterData();
                                    // Units are matched by corpsIndex against the party slot, so
                                    // their order in the array does not matter.
                                    if (unit.corpsIndex == rand_num[i])
                                    {
                                        battle_instance.BattleConditionController.InterruptRemoveCondition(unit, ConditionType.Dying);
                                        battle_instance.BattleConditionController.InterruptRemoveCondition(unit, ConditionType.Down);
                                        // Besides removing the conditions, the unit's removal
                                        // flag, action lock and standing state are reset. Its HP
                                        // is then set from the battle parameter's max.
                                        unit.IsRemove = false;
                                        unit.SetActNotPossible(false);
                                        unit.SetStandingState(AnimStateController.StandingState.Normal);
                                        PriroTiaMod.setHP(rand_num[i], unit.BattleUnitDataInfo.Parameter.ConfirmedMaxHp());
                                    }
                                }
                            }
                            else
                            {
                                PriroTiaMod.setHP(rand_num[i], data.parameter.ConfirmedMaxHp());
                            }
                            PriroTiaMod._msgs.Enqueue(request.viewer + " revived " + data.Name);
                            revived = true;
                        }
                    }
                }
                // When nobody was KO'd, nothing changed, so the request is retried rather than
                // reported as done.
                if (!revived)
                {
                    return EffectResponse.Retry(request.ID);
                }
                AudioManager.instance.PlaySe(279);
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

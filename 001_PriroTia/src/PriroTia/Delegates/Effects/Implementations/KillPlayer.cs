using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using System.Collections.Concurrent;
using UnityEngine;
using Last.Management;
using Last.Battle;
using Last.Data;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Last.Data.User;
using Last.Entity.Field;
using Last.Map;
using static Last.Management.OwnedCharacterClient;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// A numbered code targets party slot n-1, "all" downs every living member in battle, and
    /// "random" downs one living member either in battle or on the field.
    /// </summary>
    [Effect(new string[] { "killplayer_1", "killplayer_2", "killplayer_3", "killplayer_4", "killplayer_5", "killplayer_all", "killplayer_random" })]
    public class KillPlayer : Effect
    {
        public KillPlayer(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                // "all" needs an active battle and retries otherwise. The random and numbered
                // paths also handle the field.
                if (request.code.Split('_')[1] == "all")
                {
                    BattlePlugManager plugManager = BattlePlugManager.instance;
                    if (!plugManager.IsBattle())
                    {
                        return EffectResponse.Retry(request.ID);
                    }

                    // Slots 0 to 3 are checked, and empty slots or members who are already KO'd
                    // are skipped.
                    for (int index = 0; index < 4; index++)
                    {
                        OwnedCharacterData playerUnit = UserDataManager.Instance().GetMemberData(index);
                        if (playerUnit == null)
                        {
                            continue;
                        }
                        bool isKo = PriroTiaMod.KOcheck(index);

                        if (!isKo)
                        {
                            // Battle units are matched to party slots through corpsIndex.
                            Il2CppReferenceArray<BattlePlayerData> playerUnits = BattlePlugManager.instance.GetPlayerUnits();
                            foreach (BattlePlayerData battleUnit in playerUnits)
                            {
                                OwnedCharacterData ownedCharacter = battleUnit.GetOwnedCharacterData();
                                if (battleUnit.corpsIndex == index)
                                {
                                    // HP is set to 0 and the HP0 condition is added. The 9999 only
                                    // sets the number shown.
                                    battleUnit.BattleUnitDataInfo.Parameter.currentHP = 0;
                                    plugManager.BattleConditionController.InterruptAddCondition(battleUnit, Last.Defaine.ConditionType.HP0);
                                    BattleUtility.CreateDamageView(battleUnit, 9999, isHPRecovery: false);
                                }
                            }
                        }
                    }
                    PriroTiaMod._msgs.Enqueue(request.viewer + " killed your team");
                }

                else if (request.code.Split('_')[1] == "random")
                {
                    bool isKilled = false;

                    // Shuffling the slot order lets any living member be the one picked.
                    List<int> characterOrder = new int[] { 0, 1, 2, 3 }.OrderBy(x => PriroTiaMod.rnd.Next()).ToList();

                    for (int index = 0; index < 4; index++)
                    {
                        OwnedCharacterData playerUnit = UserDataManager.Instance().GetMemberData(characterOrder[index]);
                        if (playerUnit == null)
                        {
                            continue;
                        }

                        bool isKo = PriroTiaMod.KOcheck(characterOrder[index]);

                        if (!isKo)
                        {
                            // isKilled ends the search after the first living member is downed.
                            if (!isKilled)
                            {
                                BattlePlugManager plugManager = BattlePlugManager.instance;
                                if (plugManager.IsBattle())
                                {
                                    Il2CppReferenceArray<BattlePlayerData> playerUnits = BattlePlugManager.instance.GetPlayerUnits();
                                    foreach (BattlePlayerData battleUnit in playerUnits)
                                    {
                                        OwnedCharacterData ownedCharacter = battleUnit.GetOwnedCharacterData();
                                        if (battleUnit.corpsIndex == characterOrder[index])
                                        {
                                            battleUnit.BattleUnitDataInfo.Parameter.currentHP = 0;
                                            plugManager.BattleConditionController.InterruptAddCondition(battleUnit, Last.Defaine.ConditionType.HP0);
                                            BattleUtility.CreateDamageView(battleUnit, 9999, isHPRecovery: false);
                                            PriroTiaMod._msgs.Enqueue(request.viewer + " killed " + ownedCharacter.Name);
                                        }
                                    }
                                }

                                else
                                {
                                    // On the field, the kill is retried unless at least two
                                    // members are alive, so this path does not down the last
                                    // member standing.
                                    int aliveChars = 0;
                                    for (int i = 0; i < 4; i++)
                                    {
                                        if (!PriroTiaMod.KOcheck(i))
                                        {
                                            aliveChars += 1;
                                        }
                                    }
                                    if (aliveChars < 2)
                                    {
                                        return EffectResponse.Retry(request.ID);
                                    }

                                    // On the field, HP is lowered through changeHP by -99999, and
                                    // a condition is then added to the character by Id.
                                    PriroTiaMod.changeHP(characterOrder[index], -99999, true);
                                    FieldMap field = UnityEngine.Object.FindObjectOfType<FieldMap>();
                                    FieldController fieldController = field?.fieldController;
                                    if (fieldController == null) return EffectResponse.Retry(request.ID);
                                    fieldController.Last_Map_IEntityAccessor_AddConditionToPartyCharacter(playerUnit.Id, 5);
                                    PriroTiaMod._msgs.Enqueue(request.viewer + " killed " + playerUnit.Name);
                                }
                                isKilled = true;
                            }
                        }
                    }

                    // If every slot is empty or already KO'd, isKilled stays false and the request
                    // is retried.
                    if (!isKilled)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                }
                else
                {
                    // "killplayer_3" gives slot index 2.
                    int charIndex = Int32.Parse(request.code.Split('_')[1]) - 1;

                    OwnedCharacterData playerUnit = UserDataManager.Instance().GetMemberData(charIndex);
                    // An empty slot or a member who is already KO'd is retried rather than failed.
                    if (playerUnit == null)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    bool isKo = PriroTiaMod.KOcheck(charIndex);

                    if (isKo)
                    {
                        return EffectResponse.Retry(request.ID);
                    }

                    BattlePlugManager plugManager = BattlePlugManager.instance;

                    if(plugManager.IsBattle())
                    {
                        Il2CppReferenceArray<BattlePlayerData> playerUnits = BattlePlugManager.instance.GetPlayerUnits();
                        foreach (BattlePlayerData battleUnit in playerUnits)
                        {
                            OwnedCharacterData ownedCharacter = battleUnit.GetOwnedCharacterData();
                            if (battleUnit.corpsIndex == charIndex)
                            {
                                battleUnit.BattleUnitDataInfo.Parameter.currentHP = 0;
                                plugManager.BattleConditionController.InterruptAddCondition(battleUnit, Last.Defaine.ConditionType.HP0);
                                BattleUtility.CreateDamageView(battleUnit, 9999, isHPRecovery: false);
                                PriroTiaMod._msgs.Enqueue(request.viewer + " killed " + playerUnit.Name);
                            }
                        }
                    }
                    else
                    {
                        // The same rule of at least two living members applies before downing
                        // someone on the field.
                        int aliveChars = 0;
                        for (int i = 0; i < 5; i++)
                        {
                            if (!PriroTiaMod.KOcheck(i))
                            {
                                aliveChars += 1;
                            }
                        }
                        if (aliveChars < 2)
                        {
                            return EffectResponse.Retry(request.ID);
                        }

                        PriroTiaMod.changeHP(charIndex, -99999, true);
                        FieldMap field = UnityEngine.Object.FindObjectOfType<FieldMap>();
                        FieldController fieldController = field?.fieldController;
                        if (fieldController == null) return EffectResponse.Retry(request.ID);
                        fieldController.Last_Map_IEntityAccessor_AddConditionToPartyCharacter(playerUnit.Id, 4);
                        PriroTiaMod._msgs.Enqueue(request.viewer + " killed " + playerUnit.Name);
                    }
                }

                AudioManager.instance.PlaySe(37, 0f, 0f, 0f);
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

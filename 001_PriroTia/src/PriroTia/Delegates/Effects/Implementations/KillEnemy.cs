using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using System.Collections.Concurrent;
using UnityEngine;
using Last.Management;
using Last.Battle;
using Last.Data;
using Last.Data.Master;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// "all" hits every living enemy; "random" hits one living enemy chosen at random.
    /// </summary>
    [Effect(new string[] { "killenemy_all", "killenemy_random" })]
    public class KillEnemy : Effect
    {
        public KillEnemy(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                BattlePlugManager plugManager = BattlePlugManager.instance;
                // Enemy units only exist in battle, so outside it the request waits.
                if (!plugManager.isBattle)
                {
                    return EffectResponse.Retry(request.ID);
                }

                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                bool anyAffected = false;

                if (request.code.Split('_')[1] == "all")
                {
                    Il2CppReferenceArray<BattleEnemyData> enemyUnits = plugManager.GetEnemyUnits();
                    if (enemyUnits.Length > 0)
                    {
                        foreach (BattleEnemyData enemy in enemyUnits)
                        {
                            // 99999 is subtracted from currentHP and shown as the damage number,
                            // instead of HP being set to zero.
                            int overkillDamage = 99999;
                            Il2CppSystem.Collections.Generic.List<Condition> enemyConditions = enemy.BattleUnitDataInfo.Parameter.ConfirmedConditionList();
                            bool dead = false;
                            if (enemyConditions.Count > 0)
                            {
                                foreach (Condition cond in enemyConditions)
                                {
                                    // Units with condition type 5 count as dead and are skipped,
                                    // so the hit only lands on a living enemy.
                                    if (cond.ConditionType == 5)
                                    {
                                        dead = true;
                                    }
                                }
                            }
                            if (!dead)
                            {
                                enemy.BattleUnitDataInfo.Parameter.currentHP -= overkillDamage;
                                anyAffected = true;
                                BattleUtility.CreateDamageView(enemy, overkillDamage, isHPRecovery: false);
                            }

                        }
                    }
                }

                else if (request.code.Split('_')[1] == "random")
                {
                    Il2CppReferenceArray<BattleEnemyData> enemyUnits = plugManager.GetEnemyUnits();
                    if (enemyUnits.Length > 0)
                    {
                        // Ordering the indices randomly gives each enemy an equal chance of being
                        // hit first.
                        List<int> enemyOrders = Enumerable.Range(0, enemyUnits.Length).OrderBy(_ => PriroTiaMod.rnd.Next()).ToList();
                        for (int i = 0; i < enemyOrders.Count; i++)
                        {
                            BattleEnemyData enemy = enemyUnits[enemyOrders[i]];
                            // After the first living enemy is hit, the rest of the loop does
                            // nothing.
                            if (!anyAffected)
                            {
                                int overkillDamage = 99999;
                                Il2CppSystem.Collections.Generic.List<Condition> enemyConditions = enemy.BattleUnitDataInfo.Parameter.ConfirmedConditionList();
                                bool dead = false;
                                if (enemyConditions.Count > 0)
                                {
                                    foreach (Condition cond in enemyConditions)
                                    {
                                        if (cond.ConditionType == 5)
                                        {
                                            dead = true;
                                        }
                                    }
                                }
                                if (!dead)
                                {
                                    enemy.BattleUnitDataInfo.Parameter.currentHP -= overkillDamage;
                                    anyAffected = true;
                                    BattleUtility.CreateDamageView(enemy, overkillDamage, isHPRecovery: false);
                                }
                            }
                        }
                    }
                }

                // If no enemy is alive or the suffix is not recognised, the result is a retry
                // rather than a success.
                if (!anyAffected)
                {
                    return EffectResponse.Retry(request.ID);
                }
                PriroTiaMod._msgs.Enqueue(request.viewer + " killed the enemy");
                AudioManager.instance.PlaySe(15, 0f, 0f, 0f);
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

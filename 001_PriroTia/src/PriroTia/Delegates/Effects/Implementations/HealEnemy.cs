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
    /// "all" heals every living enemy; "random" heals one living enemy picked at random.
    /// </summary>
    [Effect(new string[] { "healenemy_all", "healenemy_random" })]
    public class HealEnemy : Effect
    {
        public HealEnemy(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                BattlePlugManager plugManager = BattlePlugManager.instance;
                // Enemy units only exist in battle, so outside it the request waits for a retry.
                if (!plugManager.isBattle)
                {
                    return EffectResponse.Retry(request.ID);
                }

                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                // This stays false if no enemy was healed, and the request is then retried instead
                // of reported as a success.
                bool anyAffected = false;

                if (request.code.Split('_')[1] == "all")
                {
                    Il2CppReferenceArray<BattleEnemyData> enemyUnits = plugManager.GetEnemyUnits();
                    if (enemyUnits.Length > 0)
                    {
                        foreach (BattleEnemyData enemy in enemyUnits)
                        {
                            // Enemies heal their full max HP up to 800 and half of it above that.
                            // Max HP 600 heals 600, 800 heals 800, and 2000 heals 1000.
                            int healAmount = enemy.BattleUnitDataInfo.Parameter.ConfirmedMaxHp();
                            if(enemy.BattleUnitDataInfo.Parameter.ConfirmedMaxHp() > 800)
                            {
                                healAmount = enemy.BattleUnitDataInfo.Parameter.ConfirmedMaxHp() / 2;
                            }
                            
                            Il2CppSystem.Collections.Generic.List<Condition> enemyConditions = enemy.BattleUnitDataInfo.Parameter.ConfirmedConditionList();
                            bool dead = false;
                            if (enemyConditions.Count > 0)
                            {
                                foreach (Condition cond in enemyConditions)
                                {
                                    // A unit carrying condition type 5 is treated as dead and is
                                    // not healed.
                                    if (cond.ConditionType == 5)
                                    {
                                        dead = true;
                                    }
                                }
                            }
                            if (!dead)
                            {
                                enemy.BattleUnitDataInfo.Parameter.currentHP += healAmount;
                                anyAffected = true;
                                BattleUtility.CreateDamageView(enemy, healAmount, isHPRecovery: true);
                            }

                        }
                    }
                }

                else if (request.code.Split('_')[1] == "random")
                {
                    Il2CppReferenceArray<BattleEnemyData> enemyUnits = plugManager.GetEnemyUnits();
                    if (enemyUnits.Length > 0)
                    {
                        // Shuffling the indices gives every enemy the same chance of being tried
                        // first.
                        List<int> enemyOrders = Enumerable.Range(0, enemyUnits.Length).OrderBy(_ => PriroTiaMod.rnd.Next()).ToList();
                        for (int i = 0; i < enemyOrders.Count; i++)
                        {
                            BattleEnemyData enemy = enemyUnits[enemyOrders[i]];
                            // Dead enemies are passed over until one living enemy is healed. After
                            // that, the remaining shuffled entries do nothing.
                            if (!anyAffected)
                            {
                                int healAmount = enemy.BattleUnitDataInfo.Parameter.ConfirmedMaxHp();
                                if (enemy.BattleUnitDataInfo.Parameter.ConfirmedMaxHp() > 800)
                                {
                                    healAmount = enemy.BattleUnitDataInfo.Parameter.ConfirmedMaxHp() / 2;
                                }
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
                                    enemy.BattleUnitDataInfo.Parameter.currentHP += healAmount;
                                    anyAffected = true;
                                    BattleUtility.CreateDamageView(enemy, healAmount, isHPRecovery: true);
                                }
                            }
                        }
                    }
                }

                // If every enemy is dead or the suffix is not recognised, anyAffected stays false and
                // the result is a retry.
                if (!anyAffected)
                {
                    return EffectResponse.Retry(request.ID);
                }
                PriroTiaMod._msgs.Enqueue(request.viewer + " healed the enemy");
                AudioManager.instance.PlaySe(203, 0f, 0f, 0f);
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

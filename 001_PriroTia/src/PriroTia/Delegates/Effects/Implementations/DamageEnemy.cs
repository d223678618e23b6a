using System.Linq;
using Last.Battle;
using Last.Data;
using Last.Data.Master;
using Last.Management;
using PriroTia;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("damageenemy_all", "damageenemy_random")]
public class DamageEnemy(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // only usable during a battle
            var battleManager = BattlePlugManager.instance;
            if (!battleManager.isBattle) return EffectResponse.Retry(request.ID);

            if (!PriroTiaMod.BattleSubstateCheck()) return EffectResponse.Retry(request.ID);

            var damaged = false;
            // The part after the underscore picks the mode. Any code other than all or random
            // damages nothing, so the request is retried.
            var target = request.code.Split('_')[1];
            if (target == "all")
            {
                var enemies = battleManager.GetEnemyUnits();
                foreach (var enemy in enemies)
                {
                    if (TryDamage(enemy)) damaged = true;
                }
            }
            else if (target == "random")
            {
                var enemies = battleManager.GetEnemyUnits();
                // Indices are shuffled so each enemy is tried at most once. The loop stops after
                // the first enemy that takes damage, so random hits only one.
                var order = Enumerable.Range(0, enemies.Length).OrderBy(_ => PriroTiaMod.rnd.Next()).ToList();
                foreach (var index in order)
                {
                    if (damaged) break;
                    damaged = TryDamage(enemies[index]);
                }
            }

            // Also reached with no enemies, or when every enemy carries condition type 5.
            if (!damaged) return EffectResponse.Retry(request.ID);

            PriroTiaMod._msgs.Enqueue($"{request.viewer} hit the enemy");
            Il2CppSystem.SingletonMonoBehaviour<AudioManager>.instance.PlaySe(37);
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.LogDebug($"effect error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }

    private static bool TryDamage(BattleEnemyData enemy)
    {
        var parameter = enemy.BattleUnitDataInfo.Parameter;
        // A quarter of max HP, never less than 20. For example, 400 max HP gives 100, and 60 max
        // HP gives 15, which is raised to 20.
        var damage = Math.Max(parameter.ConfirmedMaxHp() / 4, 20);

        foreach (var condition in parameter.ConfirmedConditionList())
        {
            // An enemy with condition type 5 is left untouched and counts as not damaged.
            if (condition.ConditionType == 5) return false;
        }

        parameter.currentHP -= damage;
        BattleUtility.CreateDamageView(enemy, damage, false, false);
        return true;
    }
}

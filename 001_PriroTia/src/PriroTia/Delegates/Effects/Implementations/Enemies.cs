/*
 * Implements effects aimed at enemies and hostile projectiles; each one looks up its targets when
 * it runs, using Object.FindObjectsOfType or GameHelper queries. Instant effects return a retry
 * response when no target qualifies. The timed bless and speed effects change enemies on every
 * tick, but each enemy's blessed or speedBuff flag makes them skip enemies already changed. That
 * way enemies found later are picked up without the effect stacking. Stop reverts every living
 * enemy that still carries the flag.
 */
using System.Linq;
using ConnectorLib.JSON;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("explodeproj")]
public class ExplodeProjectilesEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var incoming = Object.FindObjectsOfType<Projectile>().ToList();
        // Only hostile projectiles that have not been parried are exploded.
        incoming.RemoveAll(p => p == null || p.friendly || p.parried);
        // With no such projectile present, the request is retried instead of succeeding with
        // nothing done.
        if (incoming.Count < 1)
            return EffectResponse.Retry(request.ID, "No projectiles");
        foreach (var projectile in incoming)
            projectile.Explode();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("explodeenemy")]
public class ExplodeEnemyEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var living = GameHelper.GetLivingEnemies(true);
        // No living enemy from the helper means a retry response, so the request can wait for a
        // target.
        if (living.Count < 1)
            return EffectResponse.Retry(request.ID, "No available target");


        // Integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1; with
        // 3 enemies it picks 0, 1 or 2.
        living[Random.Range(0, living.Count)].Explode();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("buffenemy")]
public class BuffEnemyEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var buffable = GameHelper.GetBuffableEnemies();
        if (buffable.Count < 1)
            return EffectResponse.Retry(request.ID, "No available target");

        // Exactly one randomly chosen enemy from the buffable list gets BuffAll.
        buffable[Random.Range(0, buffable.Count)].BuffAll();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("buffenemies")]
public class BuffEnemiesEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var buffable = GameHelper.GetBuffableEnemies();
        if (buffable.Count < 1)
            return EffectResponse.Retry(request.ID, "No available target");

        // Unlike buffenemy, every enemy in the buffable list is buffed.
        foreach (var enemy in buffable)
            enemy.BuffAll();

        return EffectResponse.Success(request.ID);
    }
}

[Effect("blessenemies", 30f, true)]
public class BlessEnemiesEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request)) return EffectResponse.Retry(request.ID);
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        var enemies = Object.FindObjectsOfType<EnemyIdentifier>().ToList();
        // Dead and already blessed enemies are filtered out, so each tick blesses only enemies not
        // yet blessed, including ones that appear while the effect runs.
        enemies.RemoveAll(e => e == null || e.dead || e.blessed);
        foreach (var enemy in enemies) enemy.Bless();
        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        var enemies = Object.FindObjectsOfType<EnemyIdentifier>().ToList();
        // Only living enemies still marked blessed are unblessed when the effect ends.
        enemies.RemoveAll(e => e.dead || !e.blessed);
        foreach (var enemy in enemies) enemy.Unbless();
        return EffectResponse.Finished(request.ID);
    }
}

/// <summary>
/// One class serves both codes; request.code decides in Tick whether enemies are sped up or slowed
/// down.
/// </summary>
[Effect(["enemiesfast", "enemiesslow"], 30f, new[] { "enemiesfast", "enemiesslow" })]
public class EnemySpeedEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request)) return EffectResponse.Retry(request.ID);
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        var enemies = Object.FindObjectsOfType<EnemyIdentifier>().ToList();
        // The speedBuff flag keeps an enemy from being multiplied again on later ticks.
        enemies.RemoveAll(e => e == null || e.dead || e.speedBuff);
        // Any code other than enemiesfast gets the slow factor, which covers enemiesslow.
        var amount = request.code == "enemiesfast" ? 2.0f : 0.35f;
        // Marks the enemy and scales its modifier once: a modifier of 1 becomes 2.0 for
        // enemiesfast or 0.35 for enemiesslow.
        foreach (var enemy in enemies) (enemy.speedBuff, enemy.totalSpeedModifier) = (true, enemy.totalSpeedModifier * amount);
        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        var enemies = Object.FindObjectsOfType<EnemyIdentifier>().ToList();
        enemies.RemoveAll(e => e.dead || !e.speedBuff);
        // Clears the flag and sets the modifier straight to 1 for every living enemy that still
        // has the flag.
        foreach (var enemy in enemies) (enemy.speedBuff, enemy.totalSpeedModifier) = (false, 1f);
        return EffectResponse.Finished(request.ID);
    }
}

[Effect("unblessenemies")]
public class UnblessEnemiesEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var enemies = Object.FindObjectsOfType<EnemyIdentifier>().ToList();
        enemies.RemoveAll(e => e == null || e.dead || !e.blessed);
        // When no living enemy is blessed, the request is retried rather than reported as done.
        if (enemies.Count < 1)
            return EffectResponse.Retry(request.ID, "No blessed enemies");
        foreach (var enemy in enemies) enemy.Unbless();
        return EffectResponse.Success(request.ID);
    }
}

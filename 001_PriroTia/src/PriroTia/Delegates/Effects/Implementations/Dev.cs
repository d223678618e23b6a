/*
 * Bundles fist and movement effects that all act on the current player. The timed effect checks
 * each tick for hostile projectiles near the player and parries them with the current punch. The
 * instant effects start a punch, slide or dash. Each instant effect returns a retry response when
 * its player or punch is missing.
 */
using ConnectorLib.JSON;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("autoparry", 30f, true)]
public class AutoParryEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        if (HasConflict(request)) return EffectResponse.Retry(request.ID);
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        var player = GameHelper.Player;
        var fist = MonoSingleton<FistControl>.Instance;
        // With no player or no current punch there is nothing to parry with, so this tick does
        // nothing.
        if (player == null || fist?.currentPunch == null) return null;

        var incoming = Object.FindObjectsOfType<Projectile>().ToList();
        // Drops friendly and already parried projectiles, so only hostile, unparried ones are
        // parried.
        incoming.RemoveAll(p => p == null || p.friendly || p.parried);
        foreach (var projectile in incoming)
            if ((projectile.transform.position - player.transform.position).magnitude < 2f)
                fist.currentPunch.CallMethod("ParryProjectile", projectile);
        return null;
    }
}

[Effect("punch")]
public class PunchEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var punch = MonoSingleton<FistControl>.Instance?.currentPunch;
        // A missing fist or punch gives a retry response rather than a success.
        if (punch == null) return EffectResponse.Retry(request.ID);
        punch.PunchStart();
        return EffectResponse.Success(request.ID);
    }
}

[Effect("slide")]
public class SlideEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);
        // The game methods StartSlide and TryDash are called by name through CallMethod, so a
        // mismatched name shows up only at run time.
        player.CallMethod("StartSlide");
        return EffectResponse.Success(request.ID);
    }
}

[Effect("dash")]
public class DashEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        var player = GameHelper.Player;
        if (player == null) return EffectResponse.Retry(request.ID);
        player.CallMethod("TryDash");
        return EffectResponse.Success(request.ID);
    }
}

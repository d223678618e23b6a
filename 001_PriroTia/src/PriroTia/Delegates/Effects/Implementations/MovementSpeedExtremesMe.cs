/*
 * Three timed effects set the local player's movement speed to a fixed multiple: 1.5 for fast,
 * 0.55 for slow and 0.22 for very slow. None of the classes keeps state of its own;
 * GwyfLocalMovementSpeed holds the applied multiplier. Pause and Resume only tell that helper to
 * hold or reapply the multiplier before deferring to the base class, and Stop tells it to put the
 * baseline back. Each attribute lists the other two speed codes beside its own. Stop passes no
 * multiplier, so it does not divide out only its own factor but restores the baseline outright.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute(new[] { "player_movement_fast" }, 15f,
    new[] { "player_movement_slow", "player_movement_very_slow" })]
public class MovementSpeedFastMe : Effect
{
    // Passed to the helper as a factor. The log formats it with "0.##", so 1.5 prints as "1.5×".
    private const float SpeedMultiplier = 1.5f;

    public MovementSpeedFastMe(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // A failed apply fails the request, so the effect never starts; the helper's warning is
        // logged only when it supplied text, and nothing goes to the PriroTia log.
        if (!GwyfLocalMovementSpeed.TryApplySpeedMultiplier(SpeedMultiplier, out var err))
        {
            if (!string.IsNullOrEmpty(err))
                PriroTiaMod.Instance!.Logger!.LogWarning(err);
            return EffectResponse.Failure(request.ID, StandardErrors.Failed);
        }

        GameStateManager.LogPriroTia($"Movement: fast ({SpeedMultiplier:0.##}×) for local player.");
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Pause(EffectRequest request)
    {
        // The helper is told first, then the base class builds the pause response.
        GwyfLocalMovementSpeed.PauseHeldMultiplier();
        return base.Pause(request);
    }

    public override EffectResponse Resume(EffectRequest request)
    {
        GwyfLocalMovementSpeed.ResumeHeldMultiplier();
        return base.Resume(request);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // Stop always logs and reports Finished, even if nothing was applied, because
        // RestoreBaseline returns no result to check.
        GwyfLocalMovementSpeed.RestoreBaseline();
        GameStateManager.LogPriroTia("Movement: restored default speeds (fast ended).");
        return EffectResponse.Finished(request.ID);
    }
}

[EffectAttribute(new[] { "player_movement_slow" }, 15f,
    new[] { "player_movement_fast", "player_movement_very_slow" })]
public class MovementSpeedSlowMe : Effect
{
    // 0.55 logs as "0.55×". With "0.##", a factor with more decimals would be rounded only in the
    // log, never in the value the helper receives.
    private const float SpeedMultiplier = 0.55f;

    public MovementSpeedSlowMe(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // Same failure handling as the fast effect: any helper text goes to the warning log and
        // the response is always Failed.
        if (!GwyfLocalMovementSpeed.TryApplySpeedMultiplier(SpeedMultiplier, out var err))
        {
            if (!string.IsNullOrEmpty(err))
                PriroTiaMod.Instance!.Logger!.LogWarning(err);
            return EffectResponse.Failure(request.ID, StandardErrors.Failed);
        }

        GameStateManager.LogPriroTia($"Movement: slow ({SpeedMultiplier:0.##}×) for local player.");
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Pause(EffectRequest request)
    {
        GwyfLocalMovementSpeed.PauseHeldMultiplier();
        return base.Pause(request);
    }

    public override EffectResponse Resume(EffectRequest request)
    {
        GwyfLocalMovementSpeed.ResumeHeldMultiplier();
        return base.Resume(request);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        GwyfLocalMovementSpeed.RestoreBaseline();
        GameStateManager.LogPriroTia("Movement: restored default speeds (slow ended).");
        return EffectResponse.Finished(request.ID);
    }
}

[EffectAttribute(new[] { "player_movement_very_slow" }, 15f,
    new[] { "player_movement_fast", "player_movement_slow" })]
public class MovementSpeedVerySlowMe : Effect
{
    // The smallest of the three factors; the format prints it as "0.22×".
    private const float SpeedMultiplier = 0.22f;

    public MovementSpeedVerySlowMe(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfLocalMovementSpeed.TryApplySpeedMultiplier(SpeedMultiplier, out var err))
        {
            if (!string.IsNullOrEmpty(err))
                PriroTiaMod.Instance!.Logger!.LogWarning(err);
            return EffectResponse.Failure(request.ID, StandardErrors.Failed);
        }

        GameStateManager.LogPriroTia($"Movement: very slow ({SpeedMultiplier:0.##}×) for local player.");
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Pause(EffectRequest request)
    {
        GwyfLocalMovementSpeed.PauseHeldMultiplier();
        return base.Pause(request);
    }

    public override EffectResponse Resume(EffectRequest request)
    {
        GwyfLocalMovementSpeed.ResumeHeldMultiplier();
        return base.Resume(request);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // Identical to the other Stop methods, so whichever speed effect ends last leaves the
        // baseline in place.
        GwyfLocalMovementSpeed.RestoreBaseline();
        GameStateManager.LogPriroTia("Movement: restored default speeds (very slow ended).");
        return EffectResponse.Finished(request.ID);
    }
}

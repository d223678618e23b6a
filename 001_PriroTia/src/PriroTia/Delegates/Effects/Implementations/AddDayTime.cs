/*
 * Host-only effect that extends the current day. After checking server state, the game manager and
 * the GameSettings asset, it asks GwyfDayTimerRules whether 30 more seconds are allowed. If they
 * are, it moves the timer with ServerAdjustTimer.
 */
using Mirror;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("add_day_time")]
public class AddDayTime(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    /// <summary>
    /// The delta passed to ServerAdjustTimer is negative, while the rules check uses the positive
    /// remaining amount. The log reports the pair as about 30 seconds more.
    /// </summary>
    private const float DeltaSeconds = -30f;
    private const float AddRemainingSeconds = 30f;

    public override EffectResponse Start(EffectRequest request)
    {
        if (!NetworkServer.active)
        {
            // A temporary failure, because a non-server instance cannot change the timer.
            return EffectResponse.Failure(request.ID, StandardErrors.FailTemporarily);
        }

        var gm = GameManager.Instance;
        if (gm == null)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.TypeUnavailable);
        }

        var settings = Resources.Load<GameSettings>("GameSettings");
        if (settings == null)
        {
            return EffectResponse.Failure(request.ID, StandardErrors.TypeUnavailable);
        }

        if (!GwyfDayTimerRules.CanAddRemainingSeconds(settings, gm, AddRemainingSeconds))
        {
            var reason = GwyfDayTimerRules.DescribeCannotAddTime(settings, gm, AddRemainingSeconds);
            GameStateManager.LogPriroTia($"Add day time blocked: {reason} (host).");
            // The rules' own description becomes the failure reason sent back with the response.
            return EffectResponse.Failure(request.ID, reason);
        }

        gm.ServerAdjustTimer(DeltaSeconds);
        GameStateManager.LogPriroTia(
            $"ServerAdjustTimer({DeltaSeconds}) — ~{AddRemainingSeconds}s more day time (host only)");
        return EffectResponse.Success(request.ID);
    }
}

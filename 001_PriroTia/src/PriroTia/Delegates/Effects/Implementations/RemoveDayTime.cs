/*
 * Shortens the current day, and only when this instance is running the server. It needs the game
 * manager and the GameSettings asset loaded from Resources, then asks GwyfDayTimerRules whether 30
 * seconds may be taken. If not, the reason text is both logged and sent back as the failure
 * message; otherwise +30 is passed to ServerAdjustTimer.
 */
using ConnectorLib.JSON;
using Mirror;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("remove_day_time")]
public class RemoveDayTime : Effect
{
    /// <summary>
    /// DeltaSeconds goes to the timer and RemoveRemainingSeconds to the rule check. Both are 30
    /// here; changing one alone would let the check approve a different amount than the one
    /// applied.
    /// </summary>
    private const float DeltaSeconds = 30f;
    private const float RemoveRemainingSeconds = 30f;

    public RemoveDayTime(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // A client that is not running the server fails as Failed rather than Unavailable.
        if (!NetworkServer.active)
            return EffectResponse.Failure(request.ID, StandardErrors.Failed);

        var instance = GameManager.Instance;
        if (instance == null)
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);

        var settings = UnityEngine.Resources.Load<GameSettings>("GameSettings");
        if (settings == null)
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);

        if (!GwyfDayTimerRules.CanRemoveRemainingSeconds(settings, instance, RemoveRemainingSeconds))
        {
            var why = GwyfDayTimerRules.DescribeCannotRemoveTime(settings, instance, RemoveRemainingSeconds);
            GameStateManager.LogPriroTia($"Remove day time blocked: {why} (host).");
            // The rule's own text, not a standard error, goes back as the failure message.
            return EffectResponse.Failure(request.ID, why);
        }

        instance.ServerAdjustTimer(DeltaSeconds);
        GameStateManager.LogPriroTia($"ServerAdjustTimer(+{DeltaSeconds}) — day ends sooner (host only)");

        return EffectResponse.Success(request.ID);
    }
}

using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;

namespace PriroTia;

/// <summary>One running timed effect: its request, handler and the milliseconds it has left.</summary>
public class TimedEffectState
{
    public enum EffectState { Running, Paused, Ended, Aborted }

    public TimedEffectState(EffectRequest request, Effect effect, long durationMs)
    {
        Request = request;
        Effect = effect;
        TimeRemaining = durationMs;
    }

    public EffectRequest Request { get; }

    public Effect Effect { get; }

    public EffectState State { get; set; } = EffectState.Running;

    public long TimeRemaining { get; set; }
}

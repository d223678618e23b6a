using System.Linq;
using PriroTia.UI;

namespace PriroTia;

/// <summary>The running timed effects, as the phone app lists them.</summary>
public partial class Scheduler
{
    /// <summary>Each running timed effect's display name, whether it is paused and its seconds left.</summary>
    public static Overlay.ActiveEffect[] ActiveTimedEffects() =>
        PriroTiaMod.Instance?.Scheduler?.m_timed.Select(s => new Overlay.ActiveEffect
        {
            Label = EffectNames.Pretty(s.Request.code),
            Paused = s.State == TimedEffectState.EffectState.Paused,
            Remaining = s.TimeRemaining / 1000f
        }).ToArray() ?? [];
}

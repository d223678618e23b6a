/*
 * Picks how long a timed voice filter lasts.
 */
using ConnectorLib.JSON;
using PriroTia.Common;

namespace PriroTia.Delegates.Effects.Implementations;

internal static class VoiceFxDurationHelper
{
    internal static float ResolveSeconds(EffectRequest request, SITimeSpan defaultDuration)
    {
        // duration is in milliseconds. Null, zero or a negative value falls back to the default,
        // so 12000 gives 12 seconds while 0 gives defaultDuration.
        var envelope = request.duration ?? 0L;
        if (envelope > 0) return envelope / 1000f;
        return (float)defaultDuration.TotalSeconds;
    }
}

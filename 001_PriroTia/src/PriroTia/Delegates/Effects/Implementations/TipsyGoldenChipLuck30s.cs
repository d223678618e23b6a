/*
 * Defines two thirty-second luck effects for the streamer, a hangover and a surge. Each runs a
 * single operation through PriroTiaStreamerEffectNetwork and reports Failed, with any warning
 * text logged, when that call fails. Neither class overrides Stop, so no ending or reversal is
 * handled here; that is left to the operation or the base Effect. Each attribute lists both luck
 * codes.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("luck_tipsy_hangover", 30, "luck_tipsy_hangover", "luck_tipsy_surge")]
public class LuckTipsyHangover30s : Effect
{
    public LuckTipsyHangover30s(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // The error text is optional; an empty one still fails the request, just without a
        // warning.
        if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(
                PriroTiaStreamerEffectOp.LuckTipsyHangover30s,
                out var err))
        {
            if (!string.IsNullOrEmpty(err))
                PriroTiaMod.Instance!.Logger!.LogWarning(err);
            return EffectResponse.Failure(request.ID, StandardErrors.Failed);
        }

        // The -0.45 and 30s in this message are fixed text; changing the operation's values does
        // not update them.
        GameStateManager.LogPriroTia("Luck: TipsyFortune hangover -0.45 (30s) for streamer.");
        return EffectResponse.Success(request.ID);
    }
}

[EffectAttribute("luck_tipsy_surge", 30, "luck_tipsy_surge", "luck_tipsy_hangover")]
public class LuckTipsySurge30s : Effect
{
    public LuckTipsySurge30s(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // Only the operation passed differs from the hangover effect; the failure handling is the
        // same.
        if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(
                PriroTiaStreamerEffectOp.LuckTipsySurge30s,
                out var err))
        {
            if (!string.IsNullOrEmpty(err))
                PriroTiaMod.Instance!.Logger!.LogWarning(err);
            return EffectResponse.Failure(request.ID, StandardErrors.Failed);
        }

        // As with the hangover, +0.65 and 30s are literal log text and must be kept in step with
        // the operation by hand.
        GameStateManager.LogPriroTia("Luck: TipsyFortune +0.65 (30s) for streamer.");
        return EffectResponse.Success(request.ID);
    }
}

/*
 * Asks the shared streamer-effect channel to run the Gamblers Confidence nerf operation for the
 * local streamer, and reports success only if that call succeeds. Any error text it returns is
 * logged as a warning, and every failure maps to the same Failed code.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("upgrade_gamblers_confidence_nerf")]
public class UpgradeGamblersConfidenceNerf : Effect
{
    public UpgradeGamblersConfidenceNerf(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!PriroTiaStreamerEffectNetwork.TryRunForLocalStreamer(
                PriroTiaStreamerEffectOp.UpgradeNerfGamblersConfidence,
                out var err))
        {
            if (!string.IsNullOrEmpty(err))
                PriroTiaMod.Instance!.Logger!.LogWarning(err);
            return EffectResponse.Failure(request.ID, StandardErrors.Failed);
        }

        GameStateManager.LogPriroTia("Upgrades: Gamblers Confidence nerf for streamer.");
        return EffectResponse.Success(request.ID);
    }
}

using ConnectorLib.JSON;
using PriroTia.Network;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Applies natural pollution recovery
/// </summary>
[Effect("pollutionNaturalRecovery", "recoverPollution")]
public class PollutionNaturalRecovery : Effect
{
    public PollutionNaturalRecovery(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // A null code falls back to "pollutionNaturalRecovery"; the "recoverPollution" alias is
        // passed on unchanged.
        return ClientHostCommunication.HandleClientHostRequest(
            request,
            request.code ?? "pollutionNaturalRecovery",
            (req) => EffectExecutor.ExecutePollutionNaturalRecovery(req, Mod.Logger)
        );
    }
}

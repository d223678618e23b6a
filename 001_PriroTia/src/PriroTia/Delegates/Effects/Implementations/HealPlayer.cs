using ConnectorLib.JSON;
using PriroTia.Network;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Heals the player
/// </summary>
[Effect("healPlayer", "healPlayer_.*", "heal")]
public class HealPlayer : Effect
{
    public HealPlayer(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        Mod.Logger?.Msg($"[HealPlayer] Start called with Code='{request.code}', ID={request.id}");
        // The requested code is passed through unchanged, so ids matching "healPlayer_.*" or
        // "heal" keep their own code; a null code falls back to "healPlayer".
        return ClientHostCommunication.HandleClientHostRequest(
            request,
            request.code ?? "healPlayer",
            (req) => EffectExecutor.ExecuteHealPlayer(req, Mod.Logger)
        );
    }
}

using ConnectorLib.JSON;
using PriroTia.Network;
using Newtonsoft.Json.Linq;
using Mimic.Actors;

namespace PriroTia.Delegates.Effects.Implementations
{
    // Effect: damagePlayer / damagePlayer_$
    [EffectAttribute(new string[] { "damagePlayer", "damagePlayer_.*", "damage", "hurtPlayer_.*" })]
    public class DamagePlayer : Effect
    {
        public DamagePlayer(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // This logs every start for tracing before routing.
            Mod.Logger?.Msg($"[DamagePlayer] Start called with Code='{request.code}', ID={request.id}");

            // Zentrale Host/Client-Entscheidung über HandleClientHostRequest
            return PriroTia.Network.ClientHostCommunication.HandleClientHostRequest(
                request,
                request.code ?? "damagePlayer",
                (req) => EffectExecutor.ExecuteDamagePlayer(req, Mod.Logger));
        }
    }
}

using ConnectorLib.JSON;
using PriroTia.Network;
using Newtonsoft.Json.Linq;
using Mimic.Actors;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute(new string[] { "drainStamina", "drainStamina_.*" })]
    public class DrainStamina : Effect
    {
        public DrainStamina(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        // Codes like "drainStamina_x" match the attribute pattern and reach routing unchanged. A
        // null code becomes "drainStamina".
        public override EffectResponse Start(EffectRequest request)
        {
            // Zentrale Host/Client-Entscheidung über HandleClientHostRequest
            return PriroTia.Network.ClientHostCommunication.HandleClientHostRequest(
                request,
                request.code ?? "drainStamina",
                (req) => EffectExecutor.ExecuteDrainStamina(req, Mod.Logger));
        }
    }
}

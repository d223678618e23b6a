using ConnectorLib.JSON;
using PriroTia.Harmony;
using PriroTia.Network;
using Mimic;
using Mimic.Actors;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute("removeCurrency")]
    public class RemoveCurrency : Effect
    {
        public RemoveCurrency(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // A null code falls back to the registered name so the host still gets a code.
            string effectCode = request.code ?? "removeCurrency";
            // Every request uses this fixed amount. Nothing in the request changes it.
            int currencyAmount = -50;
            return ClientHostCommunication.HandleClientHostRequest(request, effectCode, 
                (req) => EffectExecutor.ExecuteRemoveCurrency(req, Mod.Logger, currencyAmount));
        }
    }
}

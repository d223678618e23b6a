using ConnectorLib.JSON;
using PriroTia.Network;
using Newtonsoft.Json.Linq;
using Mimic.Actors;

namespace PriroTia.Delegates.Effects.Implementations
{
    // Effect: addCurrency
    // Gibt dem lokalen Spieler zusätzliches Geld.
    [EffectAttribute("addCurrency")]
    public class AddCurrency : Effect
    {
        public AddCurrency(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // A null code falls back to the effect name, so the routing always gets a handler key.
            string handlerCode = request.code ?? "addCurrency";
            // No request argument overrides this amount.
            int currencyAmount = 100; // Fester Betrag: 100 Geld

            return PriroTia.Network.ClientHostCommunication.HandleClientHostRequest(
                request,
                handlerCode,
                (req) => EffectExecutor.ExecuteAddCurrency(req, Mod.Logger, currencyAmount));
        }
    }
}

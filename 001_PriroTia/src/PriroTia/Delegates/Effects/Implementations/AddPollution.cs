using ConnectorLib.JSON;
using PriroTia.Network;
using Newtonsoft.Json.Linq;
using Mimic.Actors;

namespace PriroTia.Delegates.Effects.Implementations
{
    // Effect: addPollution
    // Fügt Pollution zum lokalen Spieler hinzu (erhöht Pollution-Wert)
    [EffectAttribute("addPollution")]
    public class AddPollution : Effect
    {
        public AddPollution(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // Default: 500 Pollution hinzufügen
            int pollutionAmount = 500;
            
            // Versuche Pollution aus Arguments zu lesen
            try
            {
                // Any exception while reading the arguments is swallowed, so a malformed request
                // still runs with the default amount.
                var args = GameHelpers.GetArgumentsFromRequest(request);
                if (args is JObject obj)
                {
                    var amountVal = obj["amount"];
                    // Only a positive integer in "amount" replaces the default. Zero, negative,
                    // non-numeric or missing values keep 500. For example, "250" gives 250 and
                    // "-5" gives 500.
                    if (amountVal != null && int.TryParse(amountVal.ToString(), out var amt) && amt > 0)
                    {
                        pollutionAmount = amt;
                    }
                }
            }
            catch { }
            
            string handlerCode = request.code ?? "addPollution";

            return PriroTia.Network.ClientHostCommunication.HandleClientHostRequest(
                request,
                handlerCode,
                (req) => EffectExecutor.ExecuteAddPollution(req, pollutionAmount, Mod.Logger));
        }
    }
}

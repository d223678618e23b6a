using ConnectorLib.JSON;
using PriroTia.Network;
using Newtonsoft.Json.Linq;
using Mimic.Actors;

namespace PriroTia.Delegates.Effects.Implementations
{
    // Effect: adjustDungeonDuration
    // Reduziert die Dungeon-Zeit um X Sekunden.
    [EffectAttribute("adjustDungeonDuration")]
    public class AdjustDungeonDuration : Effect
    {
        public AdjustDungeonDuration(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // Default: 60 Sekunden (1 Minute) reduzieren
            long durationSeconds = 60L;
            
            // Versuche Dauer aus Arguments zu lesen
            try
            {
                // Exceptions during argument parsing are swallowed, so the reduction falls back to
                // 60 seconds.
                var args = GameHelpers.GetArgumentsFromRequest(request);
                if (args is JObject obj)
                {
                    var secondsVal = obj["seconds"];
                    // Only a positive whole number of seconds replaces the default. "0", "-30" and
                    // "1.5" all keep 60, because long.TryParse rejects decimals.
                    if (secondsVal != null && long.TryParse(secondsVal.ToString(), out var sec) && sec > 0)
                    {
                        durationSeconds = sec;
                    }
                }
            }
            catch { }
            
            string handlerCode = request.code ?? "adjustDungeonDuration";

            // Nothing here caps the value, so any positive long reaches the executor.
            return PriroTia.Network.ClientHostCommunication.HandleClientHostRequest(
                request,
                handlerCode,
                (req) => EffectExecutor.ExecuteAdjustDungeonDuration(req, durationSeconds, Mod.Logger));
        }
    }
}

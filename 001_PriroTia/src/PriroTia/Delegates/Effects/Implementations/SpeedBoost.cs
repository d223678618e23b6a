using ConnectorLib.JSON;
using PriroTia.Network;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new[] { "speedBoostPlayer", "speedBoostPlayer_.*", "speedBoost" }, 30f, false)]
    public class SpeedBoost(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
    {
        public override EffectResponse Start(EffectRequest request)
        {
            // A null code falls back to the base name so routing always gets a key.
            string effectCode = request.code ?? "speedBoostPlayer";
            
            // Speed multiplier applied by the boost
            float speedMultiplier = 1.5f;
            
            // Use client/host communication to apply the speed boost with custom multiplier
            return ClientHostCommunication.HandleClientHostRequest(request, effectCode, (req) => 
                EffectExecutor.ExecuteSpeedBoost(req, null, null, out float? _, out float? _, Mod.Logger, speedMultiplier));
        }
        
        // The boost is undone through a separate "speedBoostRemove" request. The host runs it
        // directly, and a client routes it to the host.
        public override EffectResponse Stop(EffectRequest request)
        {
            // Any failure is only logged, and Stop still reports Finished, even if the boost was
            // not removed.
            try
            {
                // Remove the speed boost through its own remove code
                string removeCode = "speedBoostRemove";
                var removeReq = Giant.CloneRequestWithCode(request, removeCode);

                if (GameHelpers.IsHost())
                {
                    // Apply locally on host
                    EffectExecutor.ExecuteSpeedBoostRemove(removeReq, Mod.Logger);
                }
                else
                {
                    // Route through client-host communication to the host
                    ClientHostCommunication.HandleClientHostRequest(removeReq, removeCode, (req) => 
                        EffectExecutor.ExecuteSpeedBoostRemove(req, Mod.Logger));
                }
            }
            catch (System.Exception ex)
            {
                Mod.Logger.Error($"SpeedBoost Stop error: {ex}");
            }
            return EffectResponse.Finished(request.ID);
        }
    }
}

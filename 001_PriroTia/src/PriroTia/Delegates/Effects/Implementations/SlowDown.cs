using System;
using ConnectorLib.JSON;
using PriroTia.Harmony;
using PriroTia.Network;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute(new string[] { "slowDownPlayer", "slowDownPlayer_.*", "slowDown" }, 30f, false)]
    public class SlowDown : Effect
    {
        public SlowDown(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            string effectCode = request.code ?? "slowDownPlayer";
            // Passed as the speedMultiplier argument. Both out values from ExecuteSlowDown are
            // discarded.
            float speedMultiplier = 0.5f;
            return ClientHostCommunication.HandleClientHostRequest(request, effectCode, 
                (req) => EffectExecutor.ExecuteSlowDown(req, null, null, out float? _, out float? _, Mod.Logger, speedMultiplier));
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Make a copy of request with slowDownRemove code for cleanup
                string removeCode = "slowDownRemove";
                // Removal is sent under its own code, "slowDownRemove", so the host runs
                // ExecuteSlowDownRemove instead of applying the slowdown again.
                EffectRequest modifiedRequest = Giant.CloneRequestWithCode(request, removeCode);

                // If we're the host, remove directly; otherwise send request
                if (GameHelpers.IsHost())
                {
                    EffectExecutor.ExecuteSlowDownRemove(modifiedRequest, Mod.Logger);
                }
                else
                {
                    // The response from this request is ignored. Stop always reports Finished.
                    ClientHostCommunication.HandleClientHostRequest(modifiedRequest, removeCode, 
                        (req) => EffectExecutor.ExecuteSlowDownRemove(req, Mod.Logger));
                }
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"SlowDown Stop error: {ex}");
            }
            return EffectResponse.Finished(request.ID);
        }
    }
}

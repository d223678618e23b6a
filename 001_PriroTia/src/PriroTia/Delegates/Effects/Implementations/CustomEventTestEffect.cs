using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using UnityEngine;
using Photon.Pun;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Both codes run the same logic.
    /// </summary>
    [Effect(new[] { "test_custom_event", "test_host_effect" }, 0f, false)]
    public class CustomEventTestEffect : Effect
    {
        public CustomEventTestEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            var player = Character.localCharacter;
            if (player == null || player.data.dead || player.data.fullyPassedOut)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.Busy);
            }

            // Check if we're the host
            if (PhotonNetwork.IsMasterClient)
            {
                // Host can execute the effect directly
                return ExecuteHostEffect(request);
            }
            else
            {
                // Client needs to request host to execute
                return RequestHostEffect(request);
            }
        }

        private EffectResponse ExecuteHostEffect(EffectRequest request)
        {
            try
            {
                PriroTiaMod.Instance.Logger.LogInfo("[CustomEventTestEffect] Host executing custom effect");
                
                // Success here means only that the log line was written.
                return EffectResponse.Success(request.ID);
            }
            catch (System.Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"[CustomEventTestEffect] Host effect failed: {ex.Message}");
                return EffectResponse.Failure(request.ID, StandardErrors.DebugOnly);
            }
        }

        private EffectResponse RequestHostEffect(EffectRequest request)
        {
            // Create event data to send to host
            var eventData = new Dictionary<string, object>
            {
                ["effectType"] = "test_effect",
                ["playerName"] = Photon.Pun.PhotonNetwork.LocalPlayer.NickName,
                ["timestamp"] = DateTime.Now.ToString()
            };

            // Trigger custom event to host
            bool sent = CustomEventSystem.Instance.TriggerEvent("custom_effect", eventData, 
                (response) => 
                {
                    if (response.Success)
                    {
                        PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventTestEffect] Host executed effect successfully: {response.Message}");
                    }
                    else
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[CustomEventTestEffect] Host failed to execute effect: {response.Message}");
                    }
                });

            // The result reflects whether the event was sent, not what the host did.
            if (sent)
            {
                PriroTiaMod.Instance.Logger.LogInfo("[CustomEventTestEffect] Requested host to execute custom effect");
                return EffectResponse.Success(request.ID);
            }
            else
            {
                PriroTiaMod.Instance.Logger.LogError("[CustomEventTestEffect] Failed to send request to host");
                return EffectResponse.Failure(request.ID, StandardErrors.DebugOnly);
            }
        }
    }
}

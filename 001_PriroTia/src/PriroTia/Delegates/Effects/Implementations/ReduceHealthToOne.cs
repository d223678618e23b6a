/*
 * Sets the hero's health to 1 as a single instant action, then raises the HealthUpdate event.
 * Health at or below 1 is left unchanged and the viewer is told. Both branches return Success, so
 * the request counts as applied either way.
 */
using System;
using ConnectorLib.JSON;
using UnityEngine;
using PriroTia;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("reduce_health_to_one")]
    public class ReduceHealthToOne : Effect
    {
        public ReduceHealthToOne(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var heroController = HeroController.instance;
                if (heroController == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                var playerData = heroController.playerData;
                if (playerData == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // Example: health 5 becomes 1, while health 1 or 0 is never raised.
                if (playerData.health > 1)
                {
                    playerData.health = 1;
                    
                    // The write above only changes data; the event tells HealthUpdate listeners
                    // about the new value.
                    EventRegister.SendEvent(EventRegisterEvents.HealthUpdate);
                    
                    PriroTiaMod.ShowMsg(request.viewer,
                        "<color=#FF6B6B>{viewer}</color> <color=#FF4500>reduced</color> <color=#FFFFFF>your health to</color> <color=#FFD93D>1</color>!",
                        "");

                    PriroTiaMod.LogDebug("Health reduced to 1!");
                }
                else
                {
                    PriroTiaMod.ShowMsg(request.viewer,
                        "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>tried to reduce your health, but you're already at</color> <color=#FFD93D>1</color>!",
                        "");
                        
                    PriroTiaMod.LogDebug("Health is already at 1!");
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"ReduceHealthToOne Error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }

    }
}

using ConnectorLib.JSON;
using PriroTia.Network;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute(new string[] { "blinkEffect" })]
    public class BlinkEffect : Effect
    {
        // This is an instant effect that briefly closes the player's eyes through the game's blink
        // animation. It has no Stop.
        public BlinkEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        // Unlike the other effects, this is not routed between host and clients; it only affects
        // the local screen.
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Get Hub
                Hub hub = GameHelpers.GetHub();
                if (hub == null)
                {
                    Mod.Logger.Error("BlinkEffect: Hub is null");
                    return EffectResponse.Failure(request.ID, null);
                }

                // Access uiman (Private on Hub)
                PropertyInfo uimanProperty = typeof(Hub).GetProperty("uiman", BindingFlags.NonPublic | BindingFlags.Instance);
                // This lookup returns null if "uiman" is renamed or is no longer a non-public
                // instance property. The effect then fails instead of throwing.
                if (uimanProperty == null)
                {
                    Mod.Logger.Error("BlinkEffect: uiman property not found");
                    return EffectResponse.Failure(request.ID, null);
                }

                object uimanObj = uimanProperty.GetValue(hub);
                UIManager uiman = uimanObj as UIManager;
                if (uiman == null)
                {
                    Mod.Logger.Error("BlinkEffect: uiman is null");
                    return EffectResponse.Failure(request.ID, null);
                }

                // Get BlinkAnimation (Public method)
                BlinkAnimation blinkAnimation = uiman.GetBlinkAnimation();
                if (blinkAnimation == null)
                {
                    Mod.Logger.Error("BlinkEffect: BlinkAnimation is null");
                    return EffectResponse.Failure(request.ID, null);
                }

                // Trigger blink animation
                blinkAnimation.CloseEye();

                // Access StartCoroutine via Hub (MonoBehaviour)
                MonoBehaviour hubMono = hub as MonoBehaviour;
                // The cast is only needed to run the reopen coroutine. Without it, the eye reopens
                // at once and there is no closed period.
                if (hubMono != null)
                {
                    // Wait 0.15s before opening eye
                    hubMono.StartCoroutine(OpenEyeAfterDelay(blinkAnimation));
                }
                else
                {
                    Mod.Logger.Warning("BlinkEffect: Hub is not MonoBehaviour, calling OpenEye immediately");
                    blinkAnimation.OpenEye();
                }

                Mod.Logger.Msg("BlinkEffect: Triggered blink animation");

                // UI notification
                EffectUIManager.ShowInstantNotification("Blink Effect", Mod.Logger);

                // Success is returned as soon as the eye closes; the reopen happens later on the
                // coroutine.
                return EffectResponse.Success(request.ID, null);
            }
            catch (Exception ex)
            {
                // Any failure, including reflection errors, is logged and reported as Failure.
                Mod.Logger.Error($"BlinkEffect error: {ex}");
                Mod.Logger.Error($"BlinkEffect stack trace: {ex.StackTrace}");
                return EffectResponse.Failure(request.ID, null);
            }
        }

        /// <summary>
        /// Coroutine to open the eye after a delay
        /// </summary>
        private static System.Collections.IEnumerator OpenEyeAfterDelay(BlinkAnimation blinkAnimation)
        {
            // WaitForSeconds uses scaled time, so while the game is paused (timeScale 0) the eye
            // stays closed.
            yield return new WaitForSeconds(0.15f);
            blinkAnimation.OpenEye();
        }
    }
}

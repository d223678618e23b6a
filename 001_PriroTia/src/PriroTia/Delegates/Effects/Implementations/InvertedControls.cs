/*
 * Inverts the hero's controls for a timed effect by flipping two static switches on the Harmony
 * input patches, and keeps them in step with the game state. Start looks up the hero and switches
 * both patches on. Tick switches both off while GameStateChecker asks effects to pause, and back
 * on once it stops asking. Stop switches them off and tells viewers normal controls are back. The
 * fields wasApplied and wasPaused carry state between these calls, so Tick and Stop act only after
 * a successful Start, and each pause or resume happens once rather than on every tick.
 */
using System;
using ConnectorLib.JSON;
using UnityEngine;
using PriroTia;
using PriroTia.Utilities;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("inverted_controls", 20, true)]
    public class InvertedControls : Effect
    {
        /// <summary>
        /// Cached at Start so Tick can end the effect when no hero was found. A destroyed hero also
        /// compares equal to null under Unity's overloaded ==, so Tick finishes the effect then
        /// too.
        /// </summary>
        private HeroController heroController;
        /// <summary>
        /// Set only after both patches were switched on. It guards Tick and Stop so they never
        /// touch the switches when Start returned Retry.
        /// </summary>
        private bool wasApplied = false;
        /// <summary>
        /// Remembers whether Tick already switched inversion off for a pause, so the off/on calls
        /// and log lines run only on the transition.
        /// </summary>
        private bool wasPaused = false;

        public InvertedControls(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>The scheduler ticks no paused effect: the pause branch of Tick runs here.</summary>
        public override EffectResponse Pause(EffectRequest request)
        {
            Tick(request);
            return base.Pause(request);
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                heroController = HeroController.instance;
                if (heroController == null)
                {
                    // No hero yet, for example while a scene loads. Retry asks for the request to
                    // be tried again instead of failing it.
                    return EffectResponse.Retry(request.ID);
                }

                // Both patches are switched together. Turning on only one would invert one
                // movement axis but not the other.
                Harmony.MoveInputInversionPatch.SetInversionActive(true);
                Harmony.VerticalInputInversionPatch.SetInversionActive(true);
                
                wasApplied = true;
                
                PriroTiaMod.ShowMsg(request.viewer, 
                    "<color=#FF6B6B>{viewer}</color> <color=#FF4500>inverted</color> <color=#FFFFFF>your</color> <color=#FFD93D>controls</color>!", 
                    "");
                    
                PriroTiaMod.LogDebug("Inverted Controls effect started!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Inverted Controls Error: {ex}");
                // Any exception in Start is reported as Retry rather than Failure, so the request
                // can still be tried again.
                return EffectResponse.Retry(request.ID);
            }
        }
        
        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                if (!wasApplied || heroController == null)
                {
                    // Finished ends the timed effect early when Start never applied it or the hero
                    // is gone.
                    return EffectResponse.Finished(request.ID);
                }
                
                // Example: the first tick where ShouldPauseEffects is true sets wasPaused and
                // switches inversion off. Later paused ticks do nothing, and the first unpaused
                // tick switches it back on.
                if (GameStateChecker.ShouldPauseEffects())
                {
                    if (!wasPaused)
                    {
                        wasPaused = true;
                        PriroTiaMod.LogDebug($"InvertedControls PAUSED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");
                        Harmony.MoveInputInversionPatch.SetInversionActive(false);
                        Harmony.VerticalInputInversionPatch.SetInversionActive(false);
                    }
                }
                else
                {
                    if (wasPaused)
                    {
                        wasPaused = false;
                        PriroTiaMod.LogDebug($"InvertedControls RESUMED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");
                        Harmony.MoveInputInversionPatch.SetInversionActive(true);
                        Harmony.VerticalInputInversionPatch.SetInversionActive(true);
                    }
                }

                
                // Success on every tick, paused or not, keeps the timed effect running.
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"InvertedControls Tick Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Only undoes inversion that this instance applied; the message below is shown
                // either way.
                if (wasApplied)
                {
                    Harmony.MoveInputInversionPatch.SetInversionActive(false);
                    Harmony.VerticalInputInversionPatch.SetInversionActive(false);
                    wasApplied = false;
                }

                PriroTiaMod.ShowMsg(request.viewer, 
                    "<color=#FFD93D>Normal controls</color> <color=#FFFFFF>were</color> <color=#32CD32>restored</color>!", 
                    "");
                
                PriroTiaMod.LogDebug("Inverted Controls effect ended");
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Inverted Controls Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }
    }
}

/*
 * Keeps the hero invincible for a timed effect by setting playerData.isInvincible and setting it
 * again on every tick. Start fails outright rather than retrying when the hero or its player data
 * is missing, then sets the flag and credits the viewer. While GameStateChecker says effects
 * should be disabled, Tick skips the write. Otherwise it writes the flag each tick, so a hero that
 * was replaced, for example after a scene change, gets it again. Stop clears the flag if player
 * data is still reachable and always reports Finished.
 */
using System;
using ConnectorLib.JSON;
using UnityEngine;
using PriroTia;
using PriroTia.Utilities;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("invincibility", 30, true)]
    public class Invincibility : Effect
    {
        /// <summary>
        /// Tracks the disabled state only so the pause and resume transitions are logged once.
        /// Apart from skipping the write, it does not change what Tick does.
        /// </summary>
        private bool wasPaused = false;

        public Invincibility(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var heroController = HeroController.instance;
                if (heroController == null)
                {
                    // Unlike the other effects here, a missing hero yields Failure, not Retry.
                    return EffectResponse.Failure(request.ID, "HeroController not found.");
                }

                var playerData = heroController.playerData;
                if (playerData == null)
                {
                    return EffectResponse.Failure(request.ID, "PlayerData not found.");
                }

                playerData.isInvincible = true;

                PriroTiaMod.ShowMsg(request.viewer,
                    "<color=#90EE90>{viewer}</color> <color=#FFFFFF>made you</color> <color=#FFD700>invincible</color>!",
                    "");

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Invincibility Error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                // This uses ShouldDisableEffects, not ShouldPauseEffects as the inverted controls
                // effect does. While it is true, the flag is left as it is rather than cleared.
                if (GameStateChecker.ShouldDisableEffects())
                {
                    if (!wasPaused)
                    {
                        wasPaused = true;
                        PriroTiaMod.LogDebug($"Invincibility PAUSED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");
                    }

                    PriroTiaMod.LogDebug($"Invincibility PAUSED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");

                    return null;
                }
                
                if (wasPaused)
                {
                    wasPaused = false;
                    PriroTiaMod.LogDebug($"Invincibility RESUMED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");
                }

                // Looked up on each tick instead of cached, so a hero that was recreated still
                // receives the flag.
                var heroController = HeroController.instance;
                if (heroController?.playerData != null)
                {
                    heroController.playerData.isInvincible = true;
                    
                    // Logs at most once per 60 frames, which at 60 frames per second is about once
                    // a second.
                    if (Time.frameCount % 60 == 0)
                    {
                        PriroTiaMod.LogDebug($"Invincibility: Applied - isInvincible = {heroController.playerData.isInvincible}");
                    }
                }
                else
                {
                    // A missing hero or missing data is not treated as an error here. The effect
                    // keeps running, and the flag is set again once both exist.
                    if (heroController != null)
                    {
                        PriroTiaMod.LogDebug("Invincibility: HeroController found but playerData is null, waiting...");
                    }
                    else
                    {
                        PriroTiaMod.LogDebug("Invincibility: HeroController is null, waiting for scene change to complete...");
                    }
                }
                
                return null;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Invincibility Tick Error: {ex}");
                return null;
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                var heroController = HeroController.instance;
                // If the hero is gone at Stop, the flag cannot be cleared here and only the log
                // records it.
                if (heroController?.playerData != null)
                {
                    heroController.playerData.isInvincible = false;
                    PriroTiaMod.LogDebug("Invincibility disabled");
                }
                else
                {
                    PriroTiaMod.LogDebug("Invincibility stop: HeroController or playerData not found, but effect is ending");
                }

                PriroTiaMod.ShowMsg(request.viewer,
                    "<color=#FFD700>Invincibility</color> <color=#FFFFFF>was</color> <color=#FF4500>removed</color>!",
                    "");
                
                // Stop reports Finished on both paths, including after an exception, so the effect
                // always ends.
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Invincibility Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }

    }
}

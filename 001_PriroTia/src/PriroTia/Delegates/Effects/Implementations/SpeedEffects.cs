/*
 * Temporarily scales the hero's walk, run and dash speeds by 0.5 or 2 for the duration set in the
 * attribute. Start records the hero's current speed fields and passes each one with the multiplier
 * to its speed patch. Tick only tracks GameStateChecker's pause result and logs changes. Stop
 * clears the three overrides and writes the recorded values back to the hero. The wasApplied flag
 * links the calls, so Tick finishes at once and Stop skips restoring when Start never reached the
 * overrides.
 */
using ConnectorLib.JSON;
using PriroTia.Harmony;
using PriroTia.Utilities;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("walkspeed_0.5", "walkspeed_2.0", Duration = 30.0f, Unstacked = true)]
public class SpeedEffects(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    private HeroController heroController;
    /// <summary>
    /// Captured in Start so that Stop can write the same values back after the overrides are
    /// cleared.
    /// </summary>
    private float originalWalkSpeed;
    private float originalRunSpeed;
    private float originalDashSpeed;
    private bool wasApplied = false;
    private float speedMultiplier;
    /// <summary>
    /// Holds the previous tick's pause result, so that only changes between ticks are logged.
    /// </summary>
    private bool wasPaused = false;

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            heroController = HeroController.instance;
            if (heroController == null)
            {
                // Retry rather than Failure, so the request is tried again once
                // HeroController.instance exists.
                return EffectResponse.Retry(request.ID);
            }

            // Store original speeds - since modifying speed values doesn't work anymore,
            // we need to dynamically intercept speed values during movement
            originalWalkSpeed = heroController.WALK_SPEED;
            originalRunSpeed = heroController.RUN_SPEED;
            originalDashSpeed = heroController.DASH_SPEED;
            
            // Calculate speed multiplier based on effect type
            speedMultiplier = GetSpeedMultiplier(request.code);
            
            // Apply speed overrides through Harmony patches using the original (unmodified) speed
            WalkSpeedPatch.SetSpeedOverride(true, speedMultiplier, originalWalkSpeed);
            // Each patch gets the recorded base value together with the multiplier. A walk speed
            // of 6 with walkspeed_0.5 is passed as 6 and 0.5, not as a precomputed 3.
            RunSpeedPatch.SetSpeedOverride(true, speedMultiplier, originalRunSpeed);
            DashSpeedPatch.SetSpeedOverride(true, speedMultiplier, originalDashSpeed);
            
            // Speed values are set via Harmony patches only
            
            wasApplied = true;
            
            // Any multiplier of 1 or more reads as "faster", including the 1.0 returned for an
            // unknown code.
            string speedDescription = speedMultiplier < 1.0f ? "slower" : "faster";
            PriroTiaMod.ShowMsg(request.viewer,
                                $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>made you move</color> <color=#FFD93D>{speedDescription}</color>!");
            PriroTiaMod.LogDebug($"Speed effect applied: {request.code} (multiplier: {speedMultiplier})");
            
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.Instance.Logger.LogError($"Speed Effect Error: {e}");
            return EffectResponse.Retry(request.ID);
        }
    }
    
    /// <summary>
    /// Maps the two codes named in the attribute to their factors. Any other string yields 1.0,
    /// which leaves speed unchanged.
    /// </summary>
    private float GetSpeedMultiplier(string effectId)
    {
        switch (effectId)
        {
            case "walkspeed_0.5":
                return 0.5f; // Half speed
            case "walkspeed_2.0":
                return 2.0f; // Double speed
            default:
                return 1.0f; // Normal speed
        }
    }

    /// <summary>
    /// Returns Finished as soon as Start has not applied the overrides or the hero reference is
    /// gone, so a half-started effect ends on its first tick.
    /// </summary>
    public override EffectResponse Tick(EffectRequest request)
    {
        try
        {
            if (!wasApplied || heroController == null)
            {
                return EffectResponse.Finished(request.ID);
            }
            
            // Check pause reasons
            bool shouldPause = GameStateChecker.ShouldPauseEffects();
            
            // Pause only affects logging here. The overrides set in Start stay in place whether or
            // not shouldPause is true.
            if (shouldPause != wasPaused)
            {
                if (shouldPause)
                {
                    PriroTiaMod.LogDebug("Speed PAUSED - Game state: " + GameStateChecker.GetGameStateDebugInfo());
                }
                else
                {
                    PriroTiaMod.LogDebug("Speed RESUMED - Game state: " + GameStateChecker.GetGameStateDebugInfo());
                }
            }
            
            // Debug info every 60 frames
            if (UnityEngine.Time.frameCount % 60 == 0)
            {
                // Logs once every 60 rendered frames, for example on frames 60, 120 and 180,
                // independent of how often Tick is called.
                PriroTiaMod.LogDebug($"Speed debug - shouldPause: {shouldPause}, wasPaused: {wasPaused}, gameState: {GameStateChecker.GetGameStateDebugInfo()}");
            }
            
            // Updated after the comparison above, so the next tick compares against this tick's
            // result.
            wasPaused = shouldPause;
            
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.Instance.Logger.LogError($"SpeedEffects Tick Error: {e}");
            return EffectResponse.Finished(request.ID);
        }
    }

    /// <summary>
    /// The overrides are cleared before the originals are written back, so the restored values are
    /// written once the patches no longer hold the effect's multiplier.
    /// </summary>
    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            if (wasApplied)
            {
                // Clear Harmony patch overrides first
                WalkSpeedPatch.ClearSpeedOverride();
                RunSpeedPatch.ClearSpeedOverride();
                DashSpeedPatch.ClearSpeedOverride();
                
                // Restore normal speeds
                if (heroController != null)
                {
                    // These are the values read in Start. Any change made to these fields by other
                    // code during the effect is overwritten here.
                    heroController.WALK_SPEED = originalWalkSpeed;
                    heroController.RUN_SPEED = originalRunSpeed;
                    heroController.DASH_SPEED = originalDashSpeed;
                }
                
                wasApplied = false;
            }
            
            // The restore message is shown even when wasApplied was false and nothing was changed.
            PriroTiaMod.ShowMsg(request.viewer,
                                "<color=#FFD93D>Normal speed</color> <color=#FFFFFF>was</color> <color=#32CD32>restored</color>!");
            PriroTiaMod.LogDebug($"Speed effect ended");
            return EffectResponse.Finished(request.ID);
        }
        catch (Exception e)
        {
            PriroTiaMod.Instance.Logger.LogError($"Speed Effect Stop Error: {e}");
            // Returns Finished even on error, so the effect still ends, although the overrides or
            // original speeds may not have been restored.
            return EffectResponse.Finished(request.ID);
        }
    }
}

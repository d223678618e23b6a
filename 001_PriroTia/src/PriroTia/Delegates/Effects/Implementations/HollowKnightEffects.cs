/*
 * Implements viewer-triggered effects as Effect subclasses, each picked by the code strings in its
 * Effect attribute. GiveAbilities and GravityEffects are timed: Start applies the change and
 * records what to restore, Tick runs repeatedly while the effect lasts, and Stop restores the
 * saved state. HealthEffects and InfiniteAirJump act in Start. Every effect reads the live player
 * through HeroController.instance and its playerData. Each effect shows a colour-tagged message
 * through PriroTiaMod.ShowMsg, passing a template that holds a {viewer} placeholder together
 * with request.viewer. Gravity changes go through a shared override in Harmony.GravityPatch, so
 * only one gravity effect can hold it at a time.
 */
using ConnectorLib.JSON;
using PriroTia.Common;
using PriroTia.Utilities;
using Newtonsoft.Json;
using HutongGames.PlayMaker;
using UnityEngine;
using System;
using System.Reflection;
using System.Collections;

namespace PriroTia.Delegates.Effects.Implementations
{
    // === ABILITY GIVING EFFECT ===
    [Effect(new[] { "give_dash", "give_brolly", "give_walljump", "give_doublejump", "give_superjump", "give_harpoondash", "give_chargeslash", "give_silkspecial", "give_needlethrow", "give_threadsphere", "give_parry", "give_silkcharge", "give_silkbomb", "give_silkbossneedle", "give_needolin" }, 30f, true)]
    public class GiveAbilities : Effect
    {
        // The mod reference whose GameStateManager is told when this effect starts (in Start) and
        // stops (in Stop), keyed by the request code.
        private PriroTiaMod priroTiaMod;
        
        // Core state
        private HeroController heroController;
        // Set only after Start has written true into the ability field. Tick and Stop check it, so
        // a Start that failed early never has its field forced on each tick or restored on Stop.
        private bool wasApplied;
        
        // Track which ability was given
        private string abilityName;
        // Name of the PlayerData field, such as "hasDash", that Start, Tick and Stop each look up
        // again by reflection rather than caching a FieldInfo.
        private string abilityField;
        // The value that Stop writes back. Start only reaches the store when the field held false,
        // so this is always false once the ability has been applied.
        private bool originalValue;
        // The pause state seen on the previous Tick, kept so the pause and resume messages are
        // logged only when the state changes, not on every tick.
        private bool wasPaused;

        public GiveAbilities(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
            priroTiaMod = mod;
        }

        /// <summary>The scheduler ticks no paused effect: the pause branch of Tick runs here.</summary>
        public override EffectResponse Pause(EffectRequest request)
        {
            Tick(request);
            return base.Pause(request);
        }

        // Resolves the request code to a display name and a PlayerData bool field, refuses if the
        // player already has the ability, then sets the field to true. Each refusal returns
        // Failure, and so does any exception.
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                heroController = HeroController.instance;
                if (heroController?.playerData == null)
                {
                    return EffectResponse.Failure(request.ID, "HeroController or PlayerData not found.");
                }
                
                // Get ability info from effect ID
                var abilityInfo = GetAbilityInfo(request.code);
                // A code the switch in GetAbilityInfo does not handle yields null and fails here,
                // so a code added to the attribute must also be added to that switch.
                if (abilityInfo == null)
                {
                    return EffectResponse.Failure(request.ID, "Unknown ability: " + request.code);
                }
                
                // Item1 is the display name used in messages and logs, and Item2 is the field
                // name. For example, give_dash gives ("Dash", "hasDash"). The shared instance's
                // fields take them only past the refusals, so a refusal leaves a running one's.
                var (name, fieldName) = abilityInfo.Value;
                
                // Use reflection to set the ability
                var playerDataType = heroController.playerData.GetType();
                // GetField with only a name finds public fields only, so a non-public field comes
                // back null and takes the failure path below.
                var field = playerDataType.GetField(fieldName);
                if (field == null)
                {
                    return EffectResponse.Failure(request.ID, "Ability field '" + fieldName + "' not found!");
                }
                
                // Get current value
                object value = field.GetValue(heroController.playerData);
                bool currentValue = false;
                // currentValue stays false unless the field really holds a bool, and that drives
                // the ownership check just below.
                if (value is bool)
                {
                    currentValue = (bool)value;
                }
                
                // Check if player already has this ability
                if (!(value is bool) || currentValue)
                {
                    // Fails both when the ability is already true and when the field is not a bool
                    // at all. Only a bool field that currently holds false gets past this point.
                    return EffectResponse.Failure(request.ID, "Player already has " + name + " ability!");
                }
                
                // Store original value and give ability
                (abilityName, abilityField) = (name, fieldName);
                originalValue = currentValue;
                // The boxed true is written straight into the live playerData object. Tick keeps
                // it in place, and Stop later overwrites it with originalValue.
                field.SetValue(heroController.playerData, true);
                // Set after the write succeeds, so an exception thrown before this point leaves
                // the effect unapplied for Tick and Stop.
                wasApplied = true;
                
                // Register with GameStateManager
                priroTiaMod.GameStateManager.OnEffectStarted(request.code);
                
                // Show message
                PriroTiaMod.ShowMsg(request.viewer, "<color=#90EE90>{viewer}</color> <color=#32CD32>gave</color> <color=#FFFFFF>you the</color> <color=#FFD93D>" + abilityName + "</color> <color=#FFFFFF>ability</color>!");
                PriroTiaMod.LogDebug(abilityName + " given!");
                
                // Success here starts the timed effect, and from then on Tick is what keeps the
                // field in the state it should have.
                return EffectResponse.Success(request.ID);
            }
            catch (System.Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError("GiveAbilities Error: " + e);
                // Any exception during setup, including one from reflection, is logged in full but
                // reported to the caller as a Failure with only the message text.
                return EffectResponse.Failure(request.ID, "Error giving ability: " + e.Message);
            }
        }

        // Map effect IDs to ability names and fields
        private (string, string)? GetAbilityInfo(string effectId)
        {
            // A fixed map from request code to (display name, PlayerData field name). Any code not
            // listed returns null, and Start treats that as unknown.
            switch (effectId)
            {
                case "give_dash":
                    return ("Dash", "hasDash");
                case "give_brolly":
                    return ("Brolly", "hasBrolly");
                case "give_walljump":
                    return ("Wall Jump", "hasWalljump");
                case "give_doublejump":
                    return ("Double Jump", "hasDoubleJump");
                case "give_superjump":
                    return ("Super Jump", "hasSuperJump");
                case "give_harpoondash":
                    return ("Harpoon Dash", "hasHarpoonDash");
                case "give_chargeslash":
                    return ("Charge Slash", "hasChargeSlash");
                case "give_silkspecial":
                    return ("Silk Special", "hasSilkSpecial");
                case "give_needlethrow":
                    return ("Needle Throw", "hasNeedleThrow");
                case "give_threadsphere":
                    return ("Thread Sphere", "hasThreadSphere");
                case "give_parry":
                    return ("Parry", "hasParry");
                case "give_silkcharge":
                    return ("Silk Charge", "hasSilkCharge");
                case "give_silkbomb":
                    return ("Silk Bomb", "hasSilkBomb");
                case "give_silkbossneedle":
                    return ("Silk Boss Needle", "hasSilkBossNeedle");
                case "give_needolin":
                    return ("Needolin", "hasNeedolin");
                default:
                    return null;
            }
        }

        // Runs while the ability effect is active. Each call decides whether effects should pause,
        // reacquires the hero after a scene change if needed, then forces the ability field to
        // false (paused) or true (running).
        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                // Validate state
                if (!wasApplied)
                {
                    // Ends the effect at once if Start never applied it.
                    return EffectResponse.Finished(request.ID);
                }

                // Check game state and adjust effect value accordingly
                bool shouldPause = PriroTia.Utilities.GameStateChecker.ShouldPauseEffects();
                // Compares against the previous tick so the log gets a single entry on each pause
                // or resume transition.
                if (shouldPause != wasPaused)
                {
                    if (shouldPause)
                    {
                        PriroTiaMod.LogDebug(abilityName + " Give PAUSED - Game state: " + PriroTia.Utilities.GameStateChecker.GetGameStateDebugInfo());
                    }
                    else
                    {
                        PriroTiaMod.LogDebug(abilityName + " Give RESUMED - Game state: " + PriroTia.Utilities.GameStateChecker.GetGameStateDebugInfo());
                    }
                }
                // Updated after the comparison, so the next tick compares against this tick's
                // state.
                wasPaused = shouldPause;

                // Re-find HeroController if it was destroyed (e.g., scene change)
                if (heroController == null)
                {
                    // A null heroController means the cached hero object went away. The current
                    // instance is fetched again, and a null result skips only this tick.
                    heroController = HeroController.instance;
                    if (heroController == null)
                    {
                        // HeroController might be temporarily destroyed during scene changes
                        // Don't finish the effect, just skip this tick and try again later
                        return EffectResponse.Success(request.ID);
                    }
                    else
                    {
                        PriroTiaMod.LogDebug("GiveAbilities: Re-found HeroController after scene change");
                    }
                }

                // The field is looked up again here because heroController may be a newly found
                // instance whose playerData is a different object.
                if (heroController?.playerData != null)
                {
                    var playerDataType = heroController.playerData.GetType();
                    var field = playerDataType.GetField(abilityField);
                    if (field != null)
                    {
                        // Written on every tick, not only on transitions. If anything else clears
                        // the flag while the effect is running, the next unpaused tick sets it
                        // back to true.
                        if (shouldPause)
                        {
                            // Temporarily remove ability when paused
                            field.SetValue(heroController.playerData, false);
                        }
                        else
                        {
                            // Keep ability active
                            field.SetValue(heroController.playerData, true);
                        }
                    }
                }
                
                // Success keeps the timed effect alive. Only the not-applied case and exceptions
                // end it from Tick.
                return EffectResponse.Success(request.ID);
            }
            catch (System.Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError("GiveAbilities Tick Error: " + e);
                // An exception in Tick ends the effect with Finished, and Stop is left to do the
                // restore.
                return EffectResponse.Finished(request.ID);
            }
        }

        // Restores the ability field to originalValue if Start applied it, clears wasApplied,
        // notifies GameStateManager and shows the removal message. Any exception still ends the
        // effect with Finished.
        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Restore original state only if we were actually applied
                if (wasApplied)
                {
                    if (heroController == null)
                    {
                        // The hero may have been replaced since the last tick, so the current
                        // instance is used for the restore.
                        heroController = HeroController.instance;
                    }
                    
                    var playerDataType = heroController?.playerData?.GetType();
                    if (playerDataType != null)
                    {
                        var field = playerDataType.GetField(abilityField);
                        if (field != null)
                        {
                            // Writes originalValue, which is false, so the player loses the
                            // ability even if Tick had been holding it on.
                            field.SetValue(heroController.playerData, originalValue);
                            PriroTiaMod.LogDebug(string.Format("{0} restored to {1}", abilityName, originalValue));
                        }
                    }
                    else
                    {
                        // The effect still ends when the hero is missing. The field is not
                        // restored in this case.
                        PriroTiaMod.LogDebug("GiveAbilities stop: HeroController or playerData not found, but effect is ending");
                    }
                    
                    // Cleared so that a repeated Stop, or a later Tick on this instance, does not
                    // touch the field again.
                    wasApplied = false;
                }

                // Register with GameStateManager
                priroTiaMod.GameStateManager.OnEffectStopped(request.code);

                // Shown even when wasApplied was false. If Start failed before abilityName was
                // set, C# concatenation treats the null name as an empty string.
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FFD93D>" + abilityName + "</color> <color=#FFFFFF>ability was</color> <color=#FF4500>removed</color>!");
                return EffectResponse.Finished(request.ID);
            }
            catch (System.Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError("GiveAbilities Stop Error: " + e);
                return EffectResponse.Finished(request.ID);
            }
        }
    }

    // === GRAVITY EFFECTS (ZERO/LOW/HIGH) ===
    [Effect(new[] { "zero_gravity", "low_gravity", "high_gravity" }, 20f, true)]
    public class GravityEffects : Effect
    {
        // Passes the mod and network client through to the Effect base class.
        public GravityEffects(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        private HeroController heroController;
        // The hero body's gravityScale captured in Start, used both to derive the target and to
        // write back in Stop.
        private float originalGravityScale;
        // Set only once the global override is in place. Tick uses it to decide whether to keep
        // running, and Stop uses it to decide whether to clear the override.
        private bool wasApplied;
        private bool wasPaused;
        // The gravity scale handed to GravityPatch, kept so the start log can report it.
        private float targetGravity;

        // Retries while the hero is missing or another gravity override is active. Otherwise it
        // saves the current gravityScale, derives the target from the request code and installs it
        // as the global override.
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                heroController = HeroController.instance;
                if (heroController == null)
                {
                    // Retry rather than Failure, because a missing hero is usually a passing state
                    // such as a scene load.
                    return EffectResponse.Retry(request.ID);
                }

                // Check if another gravity effect is already active
                if (Harmony.GravityPatch.IsGravityOverrideActive())
                {
                    // Only one gravity effect may hold the shared override. A second request, for
                    // example low_gravity while zero_gravity runs, retries instead of stacking on
                    // top of it.
                    return EffectResponse.Retry(request.ID);
                }

                // Store original gravity safely
                originalGravityScale = heroController.Body.gravityScale;
                
                // Set target gravity based on effect type
                targetGravity = GetTargetGravity(request.code, originalGravityScale);
                
                // Set global gravity override
                Harmony.GravityPatch.SetGravityOverride(true, targetGravity);
                // Set after SetGravityOverride, so Stop clears the override only when this
                // instance installed it.
                wasApplied = true;
                
                // Create user-friendly gravity message with different colors
                string gravityMessage = "<color=#FF6B6B>{viewer}</color> <color=#FFFFFF>changed your</color> <color=#87CEEB>gravity</color> <color=#FFFFFF>to</color> <color=#FFD93D>" + GetEffectName(request.code).ToLower() + "</color>!";
                
                PriroTiaMod.ShowMsg(request.viewer, gravityMessage);
                // Logs the effect name with the old and new scale. For low_gravity on a base scale
                // of 2.0 this reads "Original: 2, New: 1".
                PriroTiaMod.LogDebug(string.Format("{0} enabled! Original: {1}, New: {2}", GetEffectName(request.code), originalGravityScale, targetGravity));

                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError(string.Format("Gravity Effect Error: {0}", e));
                return EffectResponse.Retry(request.ID);
            }
        }

        // Zero gravity uses a fixed scale, while low and high scale the captured original. For
        // example, an original of 2.0 gives 1.0 for low and 2.6 for high, and any other code keeps
        // 2.0.
        private float GetTargetGravity(string effectId, float originalGravity)
        {
            switch (effectId)
            {
                case "zero_gravity":
                    // A small positive constant rather than 0, and it does not depend on the
                    // original scale.
                    return 0.1f;
                case "low_gravity":
                    return originalGravity * 0.5f;
                case "high_gravity":
                    return originalGravity * 1.3f;
                default:
                    return originalGravity;
            }
        }

        private string GetEffectName(string effectId)
        {
            switch (effectId)
            {
                case "zero_gravity":
                    return "Zero gravity";
                case "low_gravity":
                    return "Low gravity";
                case "high_gravity":
                    return "High gravity";
                default:
                    return "Gravity";
            }
        }

        // Does not touch gravity itself, since the value lives in GravityPatch's override. Each
        // call only checks the pause state, logs transitions plus a periodic snapshot, and keeps
        // the effect alive.
        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                // Validate state
                if (!wasApplied || heroController == null)
                {
                    // Ends the effect if Start never installed the override or never found the
                    // hero.
                    return EffectResponse.Finished(request.ID);
                }

                // Check game state and adjust effect value accordingly
                bool shouldPause = PriroTia.Utilities.GameStateChecker.ShouldPauseEffects();
                if (shouldPause != wasPaused)
                {
                    if (shouldPause)
                    {
                        PriroTiaMod.LogDebug("Gravity PAUSED - Game state: " + PriroTia.Utilities.GameStateChecker.GetGameStateDebugInfo());
                    }
                    else
                    {
                        PriroTiaMod.LogDebug("Gravity RESUMED - Game state: " + PriroTia.Utilities.GameStateChecker.GetGameStateDebugInfo());
                    }
                }
                
                // Debug: Log current game state every 60 frames (about once per second)
                if (Time.frameCount % 60 == 0)
                {
                    PriroTiaMod.LogDebug(string.Format("Gravity debug - shouldPause: {0}, wasPaused: {1}, gameState: {2}", 
                        shouldPause, wasPaused, PriroTia.Utilities.GameStateChecker.GetGameStateDebugInfo()));
                }
                
                // Stored after the periodic log line, so that line shows both the new and the
                // previous pause state.
                wasPaused = shouldPause;

                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError(string.Format("GravityEffects Tick Error: {0}", e));
                return EffectResponse.Finished(request.ID);
            }
        }

        // Clears the global override first and then writes the saved scale back to the body.
        // Without clearing the override, the restored value could be replaced again by the patch.
        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Restore normal gravity and disable global override only if we were actually applied
                if (wasApplied)
                {
                    // Clear the global gravity override
                    Harmony.GravityPatch.ClearGravityOverride();
                    
                    // Restore original gravity
                    if (heroController != null)
                    {
                        // Skipped if the cached hero is gone. In that case only the override is
                        // cleared.
                        heroController.Body.gravityScale = originalGravityScale;
                    }
                }

                // Create user-friendly message with different colors
                string normalGravityMessage = "<color=#87CEEB>Normal gravity</color> <color=#FFFFFF>was</color> <color=#32CD32>restored</color>!";
                
                // Shown even if this instance never applied gravity, for example after a Start
                // that retried.
                PriroTiaMod.ShowMsg(request.viewer, normalGravityMessage);
                PriroTiaMod.LogDebug(string.Format("{0} disabled", GetEffectName(request.code)));

                return EffectResponse.Finished(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError(string.Format("Gravity Effect Stop Error: {0}", e));
                return EffectResponse.Finished(request.ID);
            }
        }
    }

    // === HEALTH EFFECTS ===
    [Effect(new[] { "heal_player", "damage_player", "increase_max_health", "decrease_max_health", "full_heal_player", "ohko", "kill_player" }, true)]
    public class HealthEffects : Effect
    {
        // Passes the mod and network client through to the Effect base class.
        public HealthEffects(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        
        // The request being handled by Start, passed to each helper so they can build their
        // response and message.
        private EffectRequest currentRequest;

        // Handles all of the instant health codes. It retries until the hero and playerData exist,
        // then sends the request to one helper by code, and each helper returns its own Success or
        // Failure.
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                currentRequest = request;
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

                switch (request.code)
                {
                    case "heal_player":
                        return HealPlayer(playerData, heroController, currentRequest);
                    
                    case "damage_player":
                        return DamagePlayer(playerData, heroController, currentRequest);
                    
                    case "increase_max_health":
                        return IncreaseMaxHealth(playerData, heroController, currentRequest);
                    
                    case "decrease_max_health":
                        return DecreaseMaxHealth(playerData, heroController, currentRequest);
                    
                    case "full_heal_player":
                        return FullHealPlayer(playerData, heroController, currentRequest);
                    
                    case "ohko":
                        return OHKOPlayer(playerData, heroController, currentRequest);
                    
                    case "kill_player":
                        return KillPlayer(playerData, heroController, currentRequest);
                    
                    default:
                        // An unrecognised code returns Retry rather than Failure.
                        return EffectResponse.Retry(request.ID);
                }
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError(string.Format("Health Effect Error: {0}", e));
                // Exceptions thrown before or inside a helper are logged and turned into Retry.
                return EffectResponse.Retry(request.ID);
            }
        }

        // Adds one health through playerData.AddHealth, then raises the HealthUpdate and
        // HeroHealed events. It refuses when health is already at or above maxHealth.
        private EffectResponse HealPlayer(PlayerData playerData, HeroController heroController, EffectRequest currentRequest)
        {
            // Don't heal if already at max health
            if (playerData.health >= playerData.maxHealth)
            {
                PriroTiaMod.LogDebug("Player is already at max health, skipping heal");
                return EffectResponse.Failure(currentRequest.ID, "Player is at max health.");
            }

            // For example, health 3 of max 5 becomes 4. The check above means this never runs at
            // full health.
            playerData.AddHealth(1);
            
            // Force update PlayMaker FSM variables to ensure UI updates
            EventRegister.SendEvent(EventRegisterEvents.HealthUpdate);
            
            // Send hero healed event for sound effects
            EventRegister.SendEvent(EventRegisterEvents.HeroHealed);
            
            // Create user-friendly healing message with different colors
            string healMessage = "<color=#90EE90>{viewer}</color> <color=#32CD32>healed</color> <color=#FFFFFF>you!</color>";
            
            // The extra "heal_effect" argument is passed to ShowMsg alongside the template.
            PriroTiaMod.ShowMsg(currentRequest.viewer, healMessage, "heal_effect");
            PriroTiaMod.LogDebug(string.Format("Healed player! Health is now {0}/{1}", playerData.health, playerData.maxHealth));
            
            return EffectResponse.Success(currentRequest.ID);
        }

        // Lowers health by one but never to zero, so this effect cannot kill. For example, health
        // 3 becomes 2, and health 1 is refused.
        private EffectResponse DamagePlayer(PlayerData playerData, HeroController heroController, EffectRequest currentRequest)
        {
            // Don't damage if already at minimum health (1)
            if (playerData.health <= 1)
            {
                PriroTiaMod.LogDebug("Player is already at minimum health, skipping damage");
                return EffectResponse.Failure(currentRequest.ID, "Player is at minimum health.");
            }

            // Reduce health by 1, never below 1
            int newHealth = Mathf.Max(1, playerData.health - 1);
            // The floor of 1 in the line above cannot take effect here, because the guard has
            // already ensured health is at least 2.
            playerData.health = newHealth;
            
            // Force update PlayMaker FSM variables to ensure UI updates
            EventRegister.SendEvent(EventRegisterEvents.HealthUpdate);
            
            // Create user-friendly damage message with different colors
            string damageMessage = "<color=#FF6B6B>{viewer}</color> <color=#FF4500>damaged</color> <color=#FFFFFF>you!</color>";
            
            PriroTiaMod.ShowMsg(currentRequest.viewer, damageMessage, "damage_effect");
            PriroTiaMod.LogDebug(string.Format("Damaged player! Health is now {0}/{1}", playerData.health, playerData.maxHealth));
            
            return EffectResponse.Success(currentRequest.ID);
        }

        // Raises maximum health by one through AddToMaxHealth, capped at 10. For example, max 9
        // becomes 10, and a max of 10 or more is refused.
        private EffectResponse IncreaseMaxHealth(PlayerData playerData, HeroController heroController, EffectRequest currentRequest)
        {
            // Don't increase if already at reasonable maximum
            if (playerData.maxHealth >= 10)
            {
                PriroTiaMod.LogDebug("Player is already at maximum possible health, skipping increase");
                return EffectResponse.Failure(currentRequest.ID, "Player is at maximum health.");
            }

            // Increase max health by 1
            playerData.AddToMaxHealth(1);
            
            // Clamp max health to 10
            if (playerData.maxHealth > 10)
            {
                // Caps both maxHealth and maxHealthBase at 10, in case AddToMaxHealth raised them
                // past the cap.
                playerData.maxHealth = 10;
                playerData.maxHealthBase = 10;
            }
            
            // Force update PlayMaker FSM variables to ensure UI updates
            EventRegister.SendEvent(EventRegisterEvents.HealthUpdate);
            
            // Create user-friendly max health increase message with different colors
            string increaseMaxHealthMessage = string.Format("<color=#90EE90>{{viewer}}</color> <color=#32CD32>increased</color> <color=#FFFFFF>your max health! Max:</color> <color=#FFD93D>{0}</color>", playerData.maxHealth);
            
            PriroTiaMod.ShowMsg(currentRequest.viewer, increaseMaxHealthMessage);
            PriroTiaMod.LogDebug(string.Format("Increased max health! Max health is now {0}", playerData.maxHealth));
            
            return EffectResponse.Success(currentRequest.ID);
        }

        // Lowers maxHealth and maxHealthBase by one each, each floored at 1, and clamps current
        // health to the new max. For example, max 5 with health 5 becomes 4/4, while health 3
        // stays 3/4.
        private EffectResponse DecreaseMaxHealth(PlayerData playerData, HeroController heroController, EffectRequest currentRequest)
        {
            // Don't decrease if already at minimum health (1)
            if (playerData.maxHealth <= 1)
            {
                PriroTiaMod.LogDebug("Player is already at minimum possible health, skipping decrease");
                return EffectResponse.Failure(currentRequest.ID, "Player is at minimum max health.");
            }

            // Store current health
            int currentHealth = playerData.health;
            
            // Decrease max health by 1
            int newMaxHealth = Mathf.Max(1, playerData.maxHealth - 1);
            // maxHealthBase is floored on its own, so it stays at least 1 even if it was already
            // below maxHealth.
            int newMaxHealthBase = Mathf.Max(1, playerData.maxHealthBase - 1);
            
            // Set the new max health values
            playerData.maxHealth = newMaxHealth;
            playerData.maxHealthBase = newMaxHealthBase;
            
            // If current health is now over the new max, clamp it
            if (currentHealth > newMaxHealth)
            {
                // Health above the new max is cut down to it, so health never exceeds maxHealth
                // after this effect.
                playerData.health = newMaxHealth;
                PriroTiaMod.LogDebug(string.Format("Decreased max health! Health reduced from {0} to {1}/{2}", currentHealth, playerData.health, playerData.maxHealth));
            }
            else
            {
                // Keep current health if still valid
                playerData.health = currentHealth;
                PriroTiaMod.LogDebug(string.Format("Decreased max health! Health kept at {0}/{1}", playerData.health, playerData.maxHealth));
            }
            
            // Force update PlayMaker FSM variables to ensure UI updates
            EventRegister.SendEvent(EventRegisterEvents.HealthUpdate);
            
            // Create user-friendly max health decrease message with different colors
            string decreaseMaxHealthMessage = string.Format("<color=#FF6B6B>{{viewer}}</color> <color=#FF4500>decreased</color> <color=#FFFFFF>your max health! Max:</color> <color=#FFD93D>{0}</color>", playerData.maxHealth);
            
            PriroTiaMod.ShowMsg(currentRequest.viewer, decreaseMaxHealthMessage);
            
            return EffectResponse.Success(currentRequest.ID);
        }

        // Sets health straight to maxHealth and raises the same two events as a single heal. For
        // example, 2/5 becomes 5/5, and full health is refused.
        private EffectResponse FullHealPlayer(PlayerData playerData, HeroController heroController, EffectRequest currentRequest)
        {
            // Don't heal if already at max health
            if (playerData.health >= playerData.maxHealth)
            {
                PriroTiaMod.LogDebug("Player is already at max health, skipping full heal");
                return EffectResponse.Failure(currentRequest.ID, "Player is already at max health.");
            }

            // Set health to max health
            playerData.health = playerData.maxHealth;
            
            // Force update PlayMaker FSM variables to ensure UI updates
            EventRegister.SendEvent(EventRegisterEvents.HealthUpdate);
            
            // Send hero healed event for sound effects
            EventRegister.SendEvent(EventRegisterEvents.HeroHealed);
            
            // Create user-friendly full healing message with different colors
            string fullHealMessage = "<color=#90EE90>{viewer}</color> <color=#32CD32>fully healed</color> <color=#FFFFFF>you!</color>";
            
            PriroTiaMod.ShowMsg(currentRequest.viewer, fullHealMessage);
            PriroTiaMod.LogDebug(string.Format("Fully healed player! Health is now {0}/{1}", playerData.health, playerData.maxHealth));
            
            return EffectResponse.Success(currentRequest.ID);
        }

        // Drops health to exactly 1 whatever it was before. For example, 5/5 becomes 1/5, and
        // health of 1 or less is refused.
        private EffectResponse OHKOPlayer(PlayerData playerData, HeroController heroController, EffectRequest currentRequest)
        {
            // Don't OHKO if already at minimum health
            if (playerData.health <= 1)
            {
                PriroTiaMod.LogDebug("Player is already at minimum health, skipping OHKO");
                return EffectResponse.Failure(currentRequest.ID, "Player is already at minimum health.");
            }

            // Set health to 1 (one hit from death, well above death threshold of 0)
            playerData.health = 1;
            
            // Force update PlayMaker FSM variables to ensure UI updates
            EventRegister.SendEvent(EventRegisterEvents.HealthUpdate);
            
            // Create user-friendly OHKO message with different colors
            string ohkoMessage = "<color=#FF6B6B>{viewer}</color> <color=#FF0000>OHKO'd</color> <color=#FFFFFF>you!</color>";
            
            PriroTiaMod.ShowMsg(currentRequest.viewer, ohkoMessage);
            PriroTiaMod.LogDebug(string.Format("OHKO! Health reduced to {0}/{1}", playerData.health, playerData.maxHealth));
            
            return EffectResponse.Success(currentRequest.ID);
        }

        // Refuses if the hero is already dead. Otherwise it sets health to 0 and calls
        // HeroController's non-public Die(nonLethal, frostDeath) by reflection, then runs the
        // IEnumerator it returns as a coroutine on the hero.
        private EffectResponse KillPlayer(PlayerData playerData, HeroController heroController, EffectRequest currentRequest)
        {
            // Don't kill if already dead
            if (heroController.cState.dead)
            {
                PriroTiaMod.LogDebug("Player is already dead, skipping kill");
                return EffectResponse.Failure(currentRequest.ID, "Player is already dead.");
            }

            // Randomly select death type with 50% probability each for non-lethal and frost death
            bool nonLethal = UnityEngine.Random.Range(0f, 1f) < 0.5f;
            // The two draws are independent, so each of the four death types below comes up about
            // a quarter of the time.
            bool frostDeath = UnityEngine.Random.Range(0f, 1f) < 0.5f;
            
            // Determine death type name for logging
            string deathType = "";
            // deathType is only used for the log line. The two bools are what get passed to Die.
            if (nonLethal && frostDeath)
            {
                deathType = "Non-lethal Frost Death";
            }
            else if (nonLethal && !frostDeath)
            {
                deathType = "Non-lethal Death";
            }
            else if (!nonLethal && frostDeath)
            {
                deathType = "Frost Death";
            }
            else
            {
                deathType = "Normal Death";
            }
            
            PriroTiaMod.LogDebug(string.Format("Killing player with {0} (nonLethal: {1}, frostDeath: {2})", 
                     deathType, nonLethal, frostDeath));

            // Reflection failures, such as a changed signature making Invoke throw, are caught
            // here and reported as a Failure.
            try
            {
                // Force immediate death by setting health to 0
                playerData.health = 0;
                
                // Call the Die method with random parameters
                var dieMethod = typeof(HeroController).GetMethod("Die", 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                
                // GetMethod with Instance | NonPublic and no parameter types finds the method by
                // name alone.
                if (dieMethod != null)
                {
                    // Call with randomized nonLethal and frostDeath parameters
                    var dieResult = dieMethod.Invoke(heroController, new object[] { nonLethal, frostDeath });
                    
                    // Invoke only builds the coroutine object. Nothing in it runs until
                    // StartCoroutine is called below.
                    if (dieResult != null)
                    {
                        // Runs the death sequence on the hero's own MonoBehaviour, so it advances
                        // over the following frames rather than finishing inside this call.
                        heroController.StartCoroutine((IEnumerator)dieResult);
                        PriroTiaMod.LogDebug("Death coroutine started successfully");
                    }
                    else
                    {
                        Debug.LogError("Die method returned null coroutine");
                        // Failure is returned without showing the kill message.
                        return EffectResponse.Failure(currentRequest.ID, "Death method returned null.");
                    }
                }
                else
                {
                    Debug.LogError("Could not find Die method in HeroController");
                    return EffectResponse.Failure(currentRequest.ID, "Could not access death method.");
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(string.Format("Error calling Die method: {0}", ex));
                return EffectResponse.Failure(currentRequest.ID, "Error killing player.");
            }

            // Create user-friendly death message with different colors
            string killMessage = "<color=#FF6B6B>{viewer}</color> <color=#FF0000>killed</color> <color=#FFFFFF>you!</color>";
            
            PriroTiaMod.ShowMsg(currentRequest.viewer, killMessage);
            
            // Success is reported once the coroutine has started, before the death sequence has
            // finished.
            return EffectResponse.Success(currentRequest.ID);
        }
    }

    // === INFINITE AIR JUMP EFFECT ===
    [Effect("infinite_air_jump", 20f, true)]
    public class InfiniteAirJump : Effect
    {
        /// <summary>
        /// Passes the mod and network client through to the Effect base class.
        /// </summary>
        public InfiniteAirJump(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        /// <summary>
        /// playerData.infiniteAirJump as it was when Start ran. It stays false (the default) if
        /// Start never reached the store.
        /// </summary>
        private bool originalInfiniteAirJump;

        /// <summary>
        /// Saves the current infiniteAirJump flag and sets it to true. It retries while the hero or
        /// playerData is missing, or if an exception is thrown.
        /// </summary>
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

                // Store original state and set infinite air jump
                originalInfiniteAirJump = playerData.infiniteAirJump;
                // Set once here and not asserted again on later ticks. The flag stays true until
                // Stop or something else changes it.
                playerData.infiniteAirJump = true;

                // Create user-friendly infinite air jump message with different colors
                string infiniteJumpMessage = "<color=#90EE90>{viewer}</color> <color=#FFFFFF>gave you</color> <color=#FFD93D>infinite air jumps</color>!";
                
                PriroTiaMod.ShowMsg(request.viewer, infiniteJumpMessage);
                PriroTiaMod.LogDebug("Infinite air jump enabled!");
                
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError(string.Format("InfiniteAirJump Error: {0}", e));
                return EffectResponse.Retry(request.ID);
            }
        }

        /// <summary>
        /// Writes the saved flag back to the current hero's playerData if there is one, then shows
        /// the end message and finishes in every case.
        /// </summary>
        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                var heroController = HeroController.instance;
                if (heroController?.playerData != null)
                {
                    // Restores the saved value rather than forcing false, so a player who already
                    // had infinite air jumps keeps them.
                    heroController.playerData.infiniteAirJump = originalInfiniteAirJump;
                }

                // Create user-friendly infinite air jump ending message with different colors
                string endInfiniteJumpMessage = "<color=#FFD93D>Infinite air jumps</color> <color=#FFFFFF>were</color> <color=#FF4500>removed</color>!";
                
                PriroTiaMod.ShowMsg(request.viewer, endInfiniteJumpMessage);
                PriroTiaMod.LogDebug("Infinite air jump disabled");
                
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError(string.Format("InfiniteAirJump Stop Error: {0}", e));
                return EffectResponse.Finished(request.ID);
            }
        }
    }
}

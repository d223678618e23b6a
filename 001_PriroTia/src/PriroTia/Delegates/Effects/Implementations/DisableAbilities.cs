/*
 * Turns off one of the player's movement or combat abilities for as long as the effect runs, by
 * writing false into the matching boolean field of the hero's PlayerData, found by reflection.
 * Start maps the request code to a display name and a field name, refuses if the player does not
 * have the ability yet, saves the original value and switches the field off. Tick runs repeatedly
 * while the effect is active and writes the field again each time, putting the original value back
 * whenever the game state says effects should pause. Stop writes the original value back and
 * reports the end to the shared GameStateManager, pairing the OnEffectStarted call made in Start.
 */
using System;
using ConnectorLib.JSON;
using PriroTia.Utilities;
using HutongGames.PlayMaker;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// One class serves all fifteen codes; Start picks the ability from request.code and keeps the
    /// chosen names in instance fields for Tick and Stop to use.
    /// </summary>
    [Effect(new string[] {"disable_dash", "disable_brolly", "disable_walljump", "disable_doublejump", "disable_superjump", "disable_harpoondash", "disable_chargeslash", "disable_silkspecial", "disable_needlethrow", "disable_threadsphere", "disable_parry", "disable_silkcharge", "disable_silkbomb", "disable_silkbossneedle", "disable_needolin"}, 30f, true)]
    public class DisableAbilities : Effect
    {
        private PriroTiaMod ap = PriroTiaMod.Instance;
        private HeroController heroController;
        // Set only after the field has actually been switched off; Tick and Stop leave PlayerData
        // alone unless it is true.
        private bool wasApplied = false;
        private string abilityName = "";
        private string abilityField = "";
        // Always true once set, because Start fails before this point unless the field already
        // held true; Stop and paused ticks write this value back.
        private bool originalValue;
        // Pause state seen on the previous Tick, used only to log once per change instead of on
        // every tick.
        private bool wasPaused = false; // Track pause state

        public DisableAbilities(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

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

                // The null-conditional covers both a missing hero and a hero without PlayerData in
                // one test.
                if (heroController?.playerData == null)
                {
                    return EffectResponse.Failure(request.ID, "HeroController or PlayerData not found.");
                }

                // Map effect ID to ability info
                var abilityInfo = GetAbilityInfo(request.code);
                if (abilityInfo == null)
                {
                    return EffectResponse.Failure(request.ID, $"Unknown ability: {request.code}");
                }

                // The shared instance's fields take the pair only past the refusals, so a refusal
                // leaves a running request's pair.
                var (name, fieldName) = abilityInfo.Value;

                // Check if player has the ability
                var field = heroController.playerData.GetType().GetField(fieldName);
                // GetField by name finds only a public instance field, so an absent name gives
                // null and the effect fails before anything is changed.
                if (field == null)
                {
                    return EffectResponse.Failure(request.ID, $"Ability field '{fieldName}' not found!");
                }

                var value = field.GetValue(heroController.playerData);
                // The pattern requires the value to be a bool that is true, so an ability the
                // player has not earned, or a field that is not a bool, fails here and nothing is
                // switched off.
                if (!(value is bool hasAbility && hasAbility))
                {
                    return EffectResponse.Failure(request.ID, $"Player needs to have {name} ability first!");
                }

                (abilityName, abilityField) = (name, fieldName);
                originalValue = hasAbility;

                // Disable the ability
                field.SetValue(heroController.playerData, false);
                wasApplied = true;

                // Track this effect
                ap.GameStateManager.OnEffectStarted(request.code);
                // The doubled braces put a literal {viewer} token into the text, which is passed
                // along with request.viewer.
                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FF6B6B>{{viewer}}</color> <color=#FF4500>disabled</color> <color=#FFFFFF>your</color> <color=#FFD93D>{abilityName}</color> <color=#FFFFFF>ability</color>!", "");
                PriroTiaMod.LogDebug($"{abilityName} disabled!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"DisableAbilities Error: {ex}");
                return EffectResponse.Failure(request.ID, $"Error disabling ability: {ex.Message}");
            }
        }

        // Returns a tuple of display name and PlayerData field name, or null for any code not
        // listed, which Start reports as an unknown ability.
        private (string name, string field)? GetAbilityInfo(string effectId)
        {
            return effectId switch
            {
                "disable_dash" => ("Dash", "hasDash"),
                "disable_brolly" => ("Brolly", "hasBrolly"),
                "disable_walljump" => ("Wall Jump", "hasWalljump"),
                "disable_doublejump" => ("Double Jump", "hasDoubleJump"),
                "disable_superjump" => ("Super Jump", "hasSuperJump"),
                "disable_harpoondash" => ("Harpoon Dash", "hasHarpoonDash"),
                "disable_chargeslash" => ("Charge Slash", "hasChargeSlash"),
                "disable_silkspecial" => ("Silk Special", "hasSilkSpecial"),
                "disable_needlethrow" => ("Needle Throw", "hasNeedleThrow"),
                "disable_threadsphere" => ("Thread Sphere", "hasThreadSphere"),
                "disable_parry" => ("Parry", "hasParry"),
                "disable_silkcharge" => ("Silk Charge", "hasSilkCharge"),
                "disable_silkbomb" => ("Silk Bomb", "hasSilkBomb"),
                "disable_silkbossneedle" => ("Silk Boss Needle", "hasSilkBossNeedle"),
                "disable_needolin" => ("Needolin", "hasNeedolin"),
                _ => null
            };
        }
        
        // Track pause state for effect tick
        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                // Nothing was disabled, because Start failed or Stop already ran, so the effect is
                // reported finished instead of being enforced.
                if (!wasApplied)
                {
                    return EffectResponse.Finished(request.ID);
                }

                // Get effects status
                bool shouldPause = PriroTia.Utilities.GameStateChecker.ShouldPauseEffects();
                
                // Log transitions
                if (shouldPause != wasPaused)
                {
                    if (shouldPause)
                    {
                        PriroTiaMod.LogDebug($"{abilityName} Disable PAUSED - Game state: {PriroTia.Utilities.GameStateChecker.GetGameStateDebugInfo()}");
                    }
                    else
                    {
                        PriroTiaMod.LogDebug($"{abilityName} Disable RESUMED - Game state: {PriroTia.Utilities.GameStateChecker.GetGameStateDebugInfo()}");
                    }
                }
                
                wasPaused = shouldPause;

                // After a scene change the cached hero can be gone (Unity's overloaded == treats a
                // destroyed object as null). A fresh instance is looked up, and if none exists yet
                // the tick still returns success, so the lookup is tried again on the next tick.
                if (heroController == null)
                {
                    heroController = HeroController.instance;
                    if (heroController == null)
                    {
                        return EffectResponse.Success(request.ID);
                    }
                    PriroTiaMod.LogDebug("DisableAbilities: Re-found HeroController after scene change");
                }

                if (heroController?.playerData != null)
                {
                    var field = heroController.playerData.GetType().GetField(abilityField);
                    if (field != null)
                    {
                        // The field is written on every tick, not only when the pause state
                        // changes. If it is set back to true while the effect runs, the next tick
                        // switches it off again; while paused, the saved true is written so the
                        // ability works.
                        if (shouldPause)
                        {
                            // When paused, maintain the original state - don't disable it further
                            // Just ensure it stays in its original state without applying our disable
                            field.SetValue(heroController.playerData, originalValue);
                        }
                        else
                        {
                            // Normal operation - enforce the disable
                            field.SetValue(heroController.playerData, false);
                        }
                    }
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"DisableAbilities Tick Error: {ex}");
                // Any error reports the effect finished instead of failing again on every tick.
                return EffectResponse.Finished(request.ID);
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // The guard keeps a failed Start from writing originalValue, which is still false
                // by default, into an ability the player actually has.
                if (wasApplied)
                {
                    if (heroController == null)
                    {
                        heroController = HeroController.instance;
                    }

                    if (heroController?.playerData != null)
                    {
                        var field = heroController.playerData.GetType().GetField(abilityField);
                        if (field != null)
                        {
                            field.SetValue(heroController.playerData, originalValue);
                            PriroTiaMod.LogDebug($"{abilityName} restored to {originalValue}");
                        }
                    }
                    else
                    {
                        PriroTiaMod.LogDebug($"DisableAbilities stop: HeroController or playerData not found, but effect is ending");
                    }
                    
                    // Cleared so that a second Stop call does not write the field again.
                    wasApplied = false;
                }

                // Effect tracking cleanup
                ap.GameStateManager.OnEffectStopped(request.code);
                // The GameStateManager notification above and this message happen on every Stop,
                // whether or not Start succeeded.
                PriroTiaMod.ShowMsg(request.viewer, $"<color=#FFD93D>{abilityName}</color> <color=#FFFFFF>ability was</color> <color=#32CD32>restored</color>!", "");
                
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"DisableAbilities Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }
    }
}

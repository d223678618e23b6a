/*
 * Changes the hero's damage for three effect codes, each with its own multiplier. Start refuses
 * while NailDamagePatch reports an override is already active, so one damage effect runs at a
 * time. It then turns on the patch's override with the chosen multiplier, and scales
 * playerData.beamDamage by the same factor after saving the original. Tick never changes damage;
 * it ends the effect if the hero is gone and logs pause and resume transitions. The multiplier
 * stays in force while paused. Stop clears the override and writes the saved beam damage back.
 */
using System;
using PriroTia.Utilities;
using PriroTia.Harmony;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect(new[] { "one_hit_kill", "weak_damage", "high_damage" }, duration: 30, customDuration: true)]
public class DamageEffects : Effect
{
    private bool wasApplied;
    // Saved before scaling, so Stop can put back the unscaled value instead of dividing.
    private int originalBeamDamage;
    private float damageMultiplier;
    private string effectName;
    private bool wasPaused = false;

    public DamageEffects(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // Retry rather than failure, so the request can be tried again once the other damage
            // effect has ended.
            if (NailDamagePatch.IsDamageOverrideActive())
            {
                return EffectResponse.Retry(request.ID);
            }

            (damageMultiplier, effectName) = GetDamageSettings(request.code);

            if (HeroController.instance?.playerData != null)
            {
                originalBeamDamage = HeroController.instance.playerData.beamDamage;
            }

            NailDamagePatch.SetDamageOverride(true, damageMultiplier);
            
            if (HeroController.instance?.playerData != null)
            {
                if (damageMultiplier < 1.0f)
                {
                    // For example, a beam damage of 10 becomes RoundToInt(10 × 0.1) = 1 for weak
                    // damage, 30 for high damage and 1000 for one hit kill. RoundToInt sends a
                    // halfway value to the even integer.
                    HeroController.instance.playerData.beamDamage = UnityEngine.Mathf.RoundToInt(originalBeamDamage * damageMultiplier);
                }
                else
                {
                    HeroController.instance.playerData.beamDamage = UnityEngine.Mathf.RoundToInt(originalBeamDamage * damageMultiplier);
                }
            }

            wasApplied = true;
            
            PriroTiaMod.ShowMsg(request.viewer, 
                $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>made you deal</color> <color=#FFD93D>{effectName.ToLower()}</color> <color=#FFFFFF>damage</color>!");
            
            PriroTiaMod.LogDebug($"{effectName} enabled! Damage multiplier: {damageMultiplier}x");

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"DamageEffects Error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }

    // Maps an effect code to its multiplier and display name. Any other code gets 1.0, which
    // leaves damage unchanged.
    private (float multiplier, string name) GetDamageSettings(string effectId)
    {
        return effectId switch
        {
            "one_hit_kill" => (100.0f, "One hit kill"),
            "weak_damage" => (0.1f, "Weak damage"),
            "high_damage" => (3.0f, "High damage"),
            _ => (1.0f, "Unknown damage")
        };
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        try
        {
            if (!wasApplied || HeroController.instance == null)
            {
                return EffectResponse.Finished(request.ID);
            }

            bool shouldPause = GameStateChecker.ShouldPauseEffects();
            // Logs only when the pause state changes; wasPaused is updated on every tick so the
            // next change can be detected.
            if (shouldPause != wasPaused)
            {
                if (shouldPause)
                {
                    PriroTiaMod.LogDebug($"{effectName} PAUSED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");
                }
                else
                {
                    PriroTiaMod.LogDebug($"{effectName} RESUMED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");
                }
            }
            wasPaused = shouldPause;

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"DamageEffects Tick Error: {ex}");
            return EffectResponse.Finished(request.ID);
        }
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            if (wasApplied)
            {
                // The patch override is cleared and the saved beam damage restored in the same
                // step, then wasApplied is reset so a repeated Stop restores nothing twice.
                NailDamagePatch.ClearDamageOverride();
                if (HeroController.instance?.playerData != null)
                {
                    HeroController.instance.playerData.beamDamage = originalBeamDamage;
                }
                wasApplied = false;
            }

            PriroTiaMod.ShowMsg(request.viewer, 
                "<color=#90EE90>Normal damage</color> <color=#FFFFFF>was</color> <color=#32CD32>restored</color>!");
            PriroTiaMod.LogDebug($"{effectName} disabled");
            return EffectResponse.Finished(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"DamageEffects Stop Error: {ex}");
            return EffectResponse.Finished(request.ID);
        }
    }
}

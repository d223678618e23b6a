/*
 * Holds the hero's gravity scale at a chosen value. GravityPatch rewrites the body's gravity scale
 * after every FixedUpdate while the override is set, and ResetGravityPatch skips the game's own
 * gravity reset for as long as the same flag is on. SetGravityOverride sets the flag and scale,
 * and ClearGravityOverride turns the flag off.
 */
using HarmonyLib;
using UnityEngine;

namespace PriroTia.Harmony;

/// <summary>
/// Harmony patch for controlling gravity independently of object base scale.
/// This patch intercepts the HeroController.FixedUpdate method to apply a custom
/// gravity scale while a gravity override is active.
/// </summary>
[HarmonyPatch(typeof(HeroController), "FixedUpdate")]
public static class GravityPatch
{
    /// <summary>
    /// Static flag to control whether the gravity override should be applied.
    /// </summary>
    private static bool gravityOverrideActive = false;

    /// <summary>
    /// Static value to store the gravity scale that should be applied.
    /// </summary>
    private static float overrideGravityScale = 1f;

    /// <summary>
    /// Sets a custom gravity scale override.
    /// </summary>
    /// <param name="active">Whether to enable the gravity override.</param>
    /// <param name="gravityScale">The custom gravity scale to set.</param>
    public static void SetGravityOverride(bool active, float gravityScale = 1f)
    {
        gravityOverrideActive = active;
        // The scale is stored even when active is false, and ClearGravityOverride leaves it in
        // place.
        overrideGravityScale = gravityScale;
    }

    /// <summary>
    /// Clears the gravity scale override.
    /// </summary>
    public static void ClearGravityOverride()
    {
        // Clearing does not restore the body's gravity scale; the prefix simply stops skipping
        // ResetGravity from its next call onward.
        gravityOverrideActive = false;
    }

    /// <summary>
    /// Gets whether gravity override is currently active.
    /// </summary>
    public static bool IsGravityOverrideActive()
    {
        return gravityOverrideActive;
    }

    /// <summary>
    /// Harmony postfix method that intercepts HeroController.FixedUpdate.
    /// - When no gravity override is active: allows natural game behavior
    /// - When gravity override is active: applies the custom gravity scale
    /// </summary>
    private static void Postfix(HeroController __instance)
    {
        // Checked after every FixedUpdate, so any gravity the game set during the step is
        // overwritten; while ShouldPauseEffects returns true, the body keeps what the game set.
        if (gravityOverrideActive && __instance != null && __instance.Body != null && !Utilities.GameStateChecker.ShouldPauseEffects())
        {
            // Apply the custom gravity scale
            __instance.Body.gravityScale = overrideGravityScale;
        }
    }
}

/// <summary>
/// Harmony patch for preventing gravity resets when gravity override is active.
/// This patch intercepts the HeroController.ResetGravity method to prevent gravity
/// from being reset to normal while the override is active.
/// </summary>
[HarmonyPatch(typeof(HeroController), nameof(HeroController.ResetGravity))]
public static class ResetGravityPatch
{
    /// <summary>
    /// Harmony prefix method that intercepts HeroController.ResetGravity.
    /// This method prevents gravity resets when gravity override is active.
    /// </summary>
    /// <param name="__instance">The HeroController instance.</param>
    /// <returns>True to allow original method execution, false to skip original method</returns>
    private static bool Prefix(HeroController __instance)
    {
        // If gravity override is active, skip the original ResetGravity method
        if (GravityPatch.IsGravityOverrideActive())
        {
            // Returning false from a Harmony prefix skips the original method, so the normal
            // gravity never replaces the override.
            return false; // Skip original method
        }
        return true; // Allow original method
    }
}

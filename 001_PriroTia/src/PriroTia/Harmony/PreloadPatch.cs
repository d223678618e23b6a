/*
 * Starts the object preload when the hero enters a scene, and overrides the hero's walk, run and
 * dash speeds. PreloadPatch calls PrefabLoader.checkPreload before every GameManager.EnterHero.
 * Each speed patch keeps its own flag, multiplier and base speed, so each must be set and cleared
 * on its own. Walk and run replace the getter's result, while dash writes DASH_SPEED on the hero
 * before Dash runs and writes the base speed back afterwards. All three changes are skipped while
 * GameStateChecker.ShouldPauseEffects returns true.
 */
using HarmonyLib;
using HutongGames.PlayMaker.Actions;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using PriroTia.Utilities;

namespace PriroTia.Harmony;

// ============================================================================
// SCENE MANAGEMENT PATCHES
// These handle preloading of scene objects
// ============================================================================

/// <summary>
/// Harmony patch for preloading scene objects.
/// This patch intercepts GameManager.EnterHero to start preloading
/// when the player enters the game world.
/// </summary>
[HarmonyPatch(typeof(GameManager), nameof(GameManager.EnterHero))]
public static class PreloadPatch
{
    /// <summary>
    /// Harmony prefix method that intercepts GameManager.EnterHero.
    /// This method starts preloading if it has not been started yet.
    /// </summary>
    private static void Prefix()
    {
        // The return value is ignored here; only the first call starts loading, and later calls
        // leave the load state as it is.
        PrefabLoader.checkPreload();
    }
}

// ============================================================================
// PLAYER MOVEMENT PATCHES
// These handle speed control
// ============================================================================

/// <summary>
/// Harmony patch for controlling walk speed independently of object scale.
/// This patch intercepts the HeroController.GetWalkSpeed method to modify walk speed
/// when speed overrides are active, without affecting the player's actual size.
/// </summary>
[HarmonyPatch(typeof(HeroController), nameof(HeroController.GetWalkSpeed))]
public static class WalkSpeedPatch
{
    /// <summary>
    /// Static flag to control whether speed overrides should be applied.
    /// </summary>
    private static bool speedOverrideActive = false;

    /// <summary>
    /// Static value to store the speed multiplier that should be applied.
    /// </summary>
    private static float walkSpeedMultiplier = 1f;

    /// <summary>
    /// Static value to store the original walk speed to scale from.
    /// </summary>
    private static float originalWalkSpeed = 0f;

    /// <summary>
    /// Sets speed override parameters.
    /// </summary>
    /// <param name="active">Whether to enable the speed override.</param>
    /// <param name="multiplier">The speed multiplier to apply.</param>
    /// <param name="originalSpeed">The original speed to scale from.</param>
    public static void SetSpeedOverride(bool active, float multiplier, float originalSpeed)
    {
        speedOverrideActive = active;
        walkSpeedMultiplier = multiplier;
        // The base speed is captured when this is called, so the result does not follow later
        // changes to the game's own walk speed.
        originalWalkSpeed = originalSpeed;
    }

    /// <summary>
    /// Clears the speed override.
    /// </summary>
    public static void ClearSpeedOverride()
    {
        // Only the flag is cleared, so the original getter's value is returned again from the next
        // call.
        speedOverrideActive = false;
    }

    /// <summary>
    /// Harmony postfix method that intercepts HeroController.GetWalkSpeed.
    /// This method modifies walk speed when speed overrides are active.
    /// </summary>
    private static void Postfix(ref float __result)
    {
        // The game's result is replaced, not scaled: a base of 6 with multiplier 1.5 returns 9,
        // whatever GetWalkSpeed computed.
        if (speedOverrideActive && !Utilities.GameStateChecker.ShouldPauseEffects())
        {
            // Apply the speed multiplier
            __result = originalWalkSpeed * walkSpeedMultiplier;
        }
    }
}

/// <summary>
/// Harmony patch for controlling run speed independently of object scale.
/// This patch intercepts the HeroController.GetRunSpeed method to modify run speed
/// when speed overrides are active, without affecting the player's actual size.
/// </summary>
[HarmonyPatch(typeof(HeroController), nameof(HeroController.GetRunSpeed))]
public static class RunSpeedPatch
{
    /// <summary>
    /// Static flag to control whether speed overrides should be applied.
    /// </summary>
    private static bool speedOverrideActive = false;

    /// <summary>
    /// Static value to store the speed multiplier that should be applied.
    /// </summary>
    private static float runSpeedMultiplier = 1f;

    /// <summary>
    /// Static value to store the original run speed to scale from.
    /// </summary>
    private static float originalRunSpeed = 0f;

    /// <summary>
    /// Sets speed override parameters.
    /// </summary>
    /// <param name="active">Whether to enable the speed override.</param>
    /// <param name="multiplier">The speed multiplier to apply.</param>
    /// <param name="originalSpeed">The original speed to scale from.</param>
    public static void SetSpeedOverride(bool active, float multiplier, float originalSpeed)
    {
        speedOverrideActive = active;
        runSpeedMultiplier = multiplier;
        // Same as the walk patch but with separate state, so walk and run can carry different
        // multipliers and bases.
        originalRunSpeed = originalSpeed;
    }

    /// <summary>
    /// Clears the speed override.
    /// </summary>
    public static void ClearSpeedOverride()
    {
        speedOverrideActive = false;
    }

    /// <summary>
    /// Harmony postfix method that intercepts HeroController.GetRunSpeed.
    /// This method modifies run speed when speed overrides are active.
    /// </summary>
    private static void Postfix(ref float __result)
    {
        // Replaces the result outright: a base of 8 with multiplier 0.5 returns 4, and a
        // multiplier of 0 returns 0.
        if (speedOverrideActive && !Utilities.GameStateChecker.ShouldPauseEffects())
        {
            // Apply the speed multiplier
            __result = originalRunSpeed * runSpeedMultiplier;
        }
    }
}

/// <summary>
/// Harmony patch for controlling dash speed independently of object scale.
/// This patch intercepts the HeroController.Dash method to modify dash speed
/// when speed overrides are active, without affecting the player's actual size.
/// </summary>
[HarmonyPatch(typeof(HeroController), nameof(HeroController.Dash))]
public static class DashSpeedPatch
{
    /// <summary>
    /// Static flag to control whether speed overrides should be applied.
    /// </summary>
    private static bool speedOverrideActive = false;

    /// <summary>
    /// Static value to store the speed multiplier that should be applied.
    /// </summary>
    private static float dashSpeedMultiplier = 1f;

    /// <summary>
    /// Static value to store the original dash speed for restoration.
    /// </summary>
    private static float originalDashSpeed = 0f;

    /// <summary>
    /// Sets speed override parameters.
    /// </summary>
    /// <param name="active">Whether to enable the speed override.</param>
    /// <param name="multiplier">The speed multiplier to apply.</param>
    /// <param name="originalSpeed">The original speed to scale from.</param>
    public static void SetSpeedOverride(bool active, float multiplier, float originalSpeed)
    {
        speedOverrideActive = active;
        dashSpeedMultiplier = multiplier;
        // originalSpeed is what the postfix writes back into DASH_SPEED after every dash, so it
        // becomes the field's value from then on.
        originalDashSpeed = originalSpeed;
    }

    /// <summary>
    /// Clears the speed override.
    /// </summary>
    public static void ClearSpeedOverride()
    {
        // Clearing leaves DASH_SPEED at whatever the last postfix wrote, which is
        // originalDashSpeed if any dash ran while the flag was on.
        speedOverrideActive = false;
    }

    /// <summary>
    /// Harmony prefix method that intercepts HeroController.Dash.
    /// This method modifies dash speed when speed overrides are active by temporarily
    /// changing the DASH_SPEED field value.
    /// </summary>
    private static void Prefix(HeroController __instance)
    {
        // The field is set just before Dash runs: a base of 20 with multiplier 1.5 writes 30 for
        // this call.
        if (speedOverrideActive && !Utilities.GameStateChecker.ShouldPauseEffects())
        {
            // Temporarily modify the DASH_SPEED field for this dash
            __instance.DASH_SPEED = originalDashSpeed * dashSpeedMultiplier;
        }
    }

    /// <summary>
    /// Harmony postfix method that restores the original dash speed after dashing.
    /// This ensures the dash speed returns to its original value for subsequent dashes.
    /// </summary>
    private static void Postfix(HeroController __instance)
    {
        // There is no pause check here, so the base speed is written back after every dash while
        // the flag is set, even when the prefix skipped its change.
        if (speedOverrideActive)
        {
            // Restore the original dash speed after dashing
            __instance.DASH_SPEED = originalDashSpeed;
        }
    }
}

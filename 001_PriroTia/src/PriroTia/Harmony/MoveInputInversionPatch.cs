/*
 * Flips the hero's horizontal input while the flag is set, by negating move_input right after
 * UpdateMoveInput fills it, so a value of 1 becomes -1 and 0 stays 0.
 */
using HarmonyLib;
using UnityEngine;

namespace PriroTia.Harmony;

/// <summary>
/// Harmony patch for implementing movement input inversion.
/// This patch intercepts the HeroController.UpdateMoveInput method to invert the horizontal
/// movement input when inversion is active, making left movement go right and vice versa.
/// </summary>
[HarmonyPatch(typeof(HeroController), "UpdateMoveInput")]
public static class MoveInputInversionPatch
{
    /// <summary>
    /// Static flag to control whether movement input inversion is active.
    /// </summary>
    private static bool inversionActive = false;

    /// <summary>
    /// Sets movement input inversion.
    /// </summary>
    /// <param name="active">Whether to enable movement inversion.</param>
    public static void SetInversionActive(bool active)
    {
        // Takes effect on the next UpdateMoveInput call; there is no separate clear method, so
        // pass false to stop.
        inversionActive = active;
    }

    /// <summary>
    /// Harmony postfix method that intercepts HeroController.UpdateMoveInput.
    /// This method inverts the horizontal movement input when inversion effect is active,
    /// without affecting jumping or other movement mechanics.
    /// </summary>
    private static void Postfix(HeroController __instance)
    {
        if (inversionActive)
        {
            __instance.move_input = -__instance.move_input;
        }
    }
}

/*
 * Flips the hero's vertical input while the flag is set, by negating vertical_input after
 * LookForInput has read it, so a value of 1 becomes -1 and 0 stays 0.
 */
using HarmonyLib;
using UnityEngine;

namespace PriroTia.Harmony;

/// <summary>
/// Harmony patch for implementing vertical input inversion.
/// This patch intercepts the HeroController.LookForInput method to invert the vertical
/// input when inversion is active, making up direction go down and vice versa.
/// </summary>
[HarmonyPatch(typeof(HeroController), "LookForInput")]
public static class VerticalInputInversionPatch
{
    /// <summary>
    /// Static flag to control whether vertical input inversion is active.
    /// </summary>
    private static bool inversionActive = false;

    /// <summary>
    /// Sets vertical input inversion.
    /// </summary>
    /// <param name="active">Whether to enable vertical inversion.</param>
    public static void SetInversionActive(bool active)
    {
        // There is no separate clear method; after this is set to false, the next LookForInput
        // call leaves the value as read.
        inversionActive = active;
    }

    /// <summary>
    /// Harmony postfix method that intercepts HeroController.LookForInput.
    /// This method inverts the vertical input when inversion is active,
    /// making up direction go down and vice versa.
    /// </summary>
    private static void Postfix(HeroController __instance)
    {
        if (inversionActive)
        {
            __instance.vertical_input = -__instance.vertical_input;
        }
    }
}

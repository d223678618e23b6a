/*
 * Scales the nail damage that the PlayerData getter returns while an override is set, without
 * changing the stored value, so the effect survives anything that rewrites that value.
 */
using HarmonyLib;
using UnityEngine;

namespace PriroTia.Harmony;

/// <summary>
/// Harmony patch for controlling nail damage independently of game state changes.
/// This patch intercepts the PlayerData.nailDamage getter method to modify nail damage
/// when nail damage overrides are active, ensuring the effect persists even when the game
/// would normally reset nail damage based on nail level changes.
/// </summary>
[HarmonyPatch(typeof(PlayerData), "nailDamage", MethodType.Getter)]
public static class NailDamagePatch
{
    /// <summary>
    /// Static flag to control whether nail damage overrides should be applied.
    /// </summary>
    private static bool damageOverrideActive = false;

    /// <summary>
    /// Static value to store the damage multiplier that should be applied.
    /// </summary>
    private static float damageMultiplier = 1f;

    /// <summary>
    /// Sets nail damage override parameters.
    /// </summary>
    /// <param name="active">Whether to enable the nail damage override.</param>
    /// <param name="multiplier">The damage multiplier to apply.</param>
    public static void SetDamageOverride(bool active, float multiplier = 1f)
    {
        damageOverrideActive = active;
        // The multiplier is stored even when active is false, and ClearDamageOverride leaves it in
        // place; it only matters while the flag is set.
        damageMultiplier = multiplier;
    }

    /// <summary>
    /// Clears the nail damage override.
    /// </summary>
    public static void ClearDamageOverride()
    {
        damageOverrideActive = false;
    }

    /// <summary>
    /// Gets whether nail damage override is currently active.
    /// </summary>
    public static bool IsDamageOverrideActive()
    {
        return damageOverrideActive;
    }

    /// <summary>
    /// Harmony postfix method that intercepts PlayerData.nailDamage getter.
    /// This method scales the returned nail damage by the multiplier while the override is active.
    /// </summary>
    private static void Postfix(ref int __result)
    {
        if (damageOverrideActive)
        {
            // Rounded to the nearest int: a base of 21 with multiplier 1.2 gives 25.2, which is
            // returned as 25; a multiplier of 0 returns 0.
            __result = Mathf.RoundToInt(__result * damageMultiplier);
        }
    }
}

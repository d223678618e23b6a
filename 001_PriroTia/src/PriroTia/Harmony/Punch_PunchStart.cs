/*
 * Returning false skips PunchStart, so no punch starts while NoPunchActive is set.
 */
using HarmonyLib;

namespace PriroTia.Harmony;

[HarmonyPatch(typeof(Punch), "PunchStart")]
internal static class Punch_PunchStart
{
    private static bool Prefix() => !CombatFlags.NoPunchActive;
}

/*
 * Runs the mod's game tick after each player Update, if the mod exists.
 */
using HarmonyLib;

namespace PriroTia.Harmony;

[HarmonyPatch(typeof(NewMovement), "Update")]
internal static class NewMovement_Update
{
    private static void Postfix() => PriroTiaMod.Instance?.Update();
}

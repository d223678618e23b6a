/*
 * Before each ApplyRotations call, reapplies the invert or drunk state when either is active, so
 * the effect survives the game's own rotation update.
 */
using HarmonyLib;

namespace PriroTia.Harmony;

[HarmonyPatch(typeof(CameraController), "ApplyRotations")]
internal static class CameraController_ApplyRotations
{
    private static void Prefix(CameraController __instance)
    {
        if (!CameraEffectState.InvertActive && !CameraEffectState.DrunkActive)
        {
            return;
        }

        CameraEffectState.Apply(__instance);
    }
}

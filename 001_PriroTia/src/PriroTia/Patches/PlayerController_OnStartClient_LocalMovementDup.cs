/*
 * Postfix on the player controller's client start. It passes the controller to
 * PreparePrivatePlayerSettings, so that call runs after OnStartClient has assigned the shared
 * settings.
 */
using HarmonyLib;

namespace PriroTia.Patches;

/// <summary>
/// Mirror local player inits <see cref="PlayerController.settings"/> to the shared asset in
/// <see cref="PlayerController.OnStartClient"/> before <see cref="PlayerController.Start"/> duplication.
/// </summary>
[HarmonyPatch(typeof(PlayerController), "OnStartClient")]
internal static class PlayerController_OnStartClient_LocalMovementDup
{
    private static void Postfix(PlayerController __instance)
    {
        GwyfLocalMovementSpeed.PreparePrivatePlayerSettings(__instance);
    }
}

/*
 * Harmony postfixes on the game's own network manager. They register the mod's four server message
 * handlers when a server starts and unregister the same four when it stops. They also install the
 * two client-side handlers once the client connects. The start and stop lists must stay paired so
 * that every registered handler is removed on shutdown.
 */
using HarmonyLib;

namespace PriroTia.Patches;

/// <summary>
/// Only dedicated servers call <see cref="CustomNetworkManager.OnStartServer"/>; listen hosts use
/// <see cref="Mirror.NetworkManager.OnStartServer"/> alone — patch both (registration is idempotent).
/// </summary>
[HarmonyPatch(typeof(CustomNetworkManager), "OnStartServer")]
internal static class CustomNetworkManager_OnStartServer_PriroTiaNet
{
    private static void Postfix()
    {
        PriroTiaItemNetwork.RegisterServerHandlerIfNeeded();
        PriroTiaStreamerEffectNetwork.RegisterServerHandlerIfNeeded();
        PriroTiaHostCcRelay.RegisterServerHandlerIfNeeded();
        PriroTiaGlobalHudMirrorNetwork.RegisterServerHandlerIfNeeded();
    }
}

[HarmonyPatch(typeof(CustomNetworkManager), "OnStopServer")]
internal static class CustomNetworkManager_OnStopServer_PriroTiaNet
{
    private static void Postfix()
    {
        // Same four handlers as the start postfix.
        PriroTiaItemNetwork.UnregisterServerHandlerIfNeeded();
        PriroTiaStreamerEffectNetwork.UnregisterServerHandlerIfNeeded();
        PriroTiaHostCcRelay.UnregisterServerHandlerIfNeeded();
        PriroTiaGlobalHudMirrorNetwork.UnregisterServerHandlerIfNeeded();
    }
}

[HarmonyPatch(typeof(CustomNetworkManager), "OnClientConnect")]
internal static class CustomNetworkManager_OnClientConnect_PriroTiaNet
{
    private static void Postfix()
    {
        // Runs after the game's own connect logic, so the relay response handler and the global
        // HUD handler are installed on a connected client.
        PriroTiaHostCcRelay.RegisterClientResponseHandlerIfNeeded();
        PriroTiaGlobalTimedHud.InstallClientHandlerIfNeeded();
    }
}

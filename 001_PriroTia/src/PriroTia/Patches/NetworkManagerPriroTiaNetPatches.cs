/*
 * Harmony postfixes on Mirror's base NetworkManager. They register the mod's server handlers on
 * server start and unregister them on stop, and install or remove the client handlers on client
 * start and stop. Together with the CustomNetworkManager patches they cover both dedicated and
 * listen-host paths, so the same helpers can be reached twice in one session.
 */
using HarmonyLib;
using Mirror;

namespace PriroTia.Patches;

/// <summary>
/// Host / listen servers do not use <see cref="CustomNetworkManager.OnStartServer"/>; register handlers here too.
/// </summary>
[HarmonyPatch(typeof(Mirror.NetworkManager), "OnStartServer")]
internal static class NetworkManager_OnStartServer_PriroTiaItemNet
{
    /// <summary>
    /// A postfix on the base method runs only when the concrete manager does not override it, or
    /// calls base from its override.
    /// </summary>
    private static void Postfix()
    {
        PriroTiaItemNetwork.RegisterServerHandlerIfNeeded();
        PriroTiaStreamerEffectNetwork.RegisterServerHandlerIfNeeded();
        PriroTiaHostCcRelay.RegisterServerHandlerIfNeeded();
        PriroTiaGlobalHudMirrorNetwork.RegisterServerHandlerIfNeeded();
    }
}

[HarmonyPatch(typeof(Mirror.NetworkManager), "OnStopServer")]
internal static class NetworkManager_OnStopServer_PriroTiaItemNet
{
    private static void Postfix()
    {
        PriroTiaItemNetwork.UnregisterServerHandlerIfNeeded();
        PriroTiaStreamerEffectNetwork.UnregisterServerHandlerIfNeeded();
        PriroTiaHostCcRelay.UnregisterServerHandlerIfNeeded();
        PriroTiaGlobalHudMirrorNetwork.UnregisterServerHandlerIfNeeded();
    }
}

[HarmonyPatch(typeof(Mirror.NetworkManager), "OnStartClient")]
internal static class NetworkManager_OnStartClient_PriroTiaNet
{
    private static void Postfix()
    {
        PriroTiaHostCcRelay.RegisterClientResponseHandlerIfNeeded();
        PriroTiaGlobalTimedHud.InstallClientHandlerIfNeeded();
    }
}

[HarmonyPatch(typeof(Mirror.NetworkManager), "OnStopClient")]
internal static class NetworkManager_OnStopClient_PriroTiaNet
{
    /// <summary>
    /// Mirrors the start-client postfix, so handlers installed at start are removed when the client
    /// stops.
    /// </summary>
    private static void Postfix()
    {
        PriroTiaHostCcRelay.UnregisterClientResponseHandlerIfNeeded();
        PriroTiaGlobalTimedHud.UninstallClientHandlerIfNeeded();
    }
}

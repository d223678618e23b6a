/*
 * Static lookups for player components used by effects: the local player's voice component, and
 * arrays of every active voice, profile and customization component in loaded scenes.
 */
using Mirror;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// Scene / network component lookups. Plain static methods only (no LINQ <c>Select</c> + Object-to-bool mistakes).
/// </summary>
public static class GwyfSceneHelpers
{
    /// <param name="pv">Local player's voice effects component when the client has a local player; otherwise null.</param>
    public static bool TryGetLocalPlayerVoiceFx(out PlayerVoiceFX pv)
    {
        // pv is reset first, so every false return leaves it null.
        pv = null;
        if (!Mirror.NetworkClient.active || Mirror.NetworkClient.localPlayer == null)
        {
            return false;
        }

        // Searches the local player object first, then its descendants, inactive ones included.
        pv = Mirror.NetworkClient.localPlayer.GetComponent<PlayerVoiceFX>()
            ?? Mirror.NetworkClient.localPlayer.GetComponentInChildren<PlayerVoiceFX>(true);
        return pv != null;
    }

    public static PlayerVoiceFX[] FindAllPlayerVoiceFx()
    {
        // Inactive objects are excluded and the order is unspecified. Callers must not assume that
        // indexes line up across the three arrays.
        return UnityEngine.Object.FindObjectsByType<PlayerVoiceFX>(
            FindObjectsInactive.Exclude,
            FindObjectsSortMode.None);
    }

    public static PlayerProfile[] FindAllPlayerProfiles()
    {
        return UnityEngine.Object.FindObjectsByType<PlayerProfile>(
            FindObjectsInactive.Exclude,
            FindObjectsSortMode.None);
    }

    public static PlayerCustomization[] FindAllPlayerCustomizations()
    {
        return UnityEngine.Object.FindObjectsByType<PlayerCustomization>(
            FindObjectsInactive.Exclude,
            FindObjectsSortMode.None);
    }
}

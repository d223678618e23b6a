/*
 * Forces the camera's orthographic size while an override is set. SetZoomOverride stores a flag
 * and a size, and a postfix on CameraController.LateUpdate writes that size after the controller's
 * own update, every frame.
 */
using HarmonyLib;

namespace PriroTia.Harmony;

/// <summary>
/// Harmony patch for controlling camera zoom (orthographic size).
/// This patch intercepts the CameraController.LateUpdate method to apply a custom
/// orthographic size while a zoom override is active.
/// </summary>
[HarmonyPatch(typeof(CameraController), "LateUpdate")]
public static class CameraZoomPatch
{
    /// <summary>
    /// Static flag to control whether a custom zoom level should be applied.
    /// </summary>
    private static bool zoomOverrideActive = false;

    /// <summary>
    /// Static value to store the custom orthographic size to apply.
    /// </summary>
    private static float overrideOrthographicSize = 1f;

    /// <summary>
    /// Sets a custom orthographic size override.
    /// </summary>
    /// <param name="active">Whether to enable the zoom override.</param>
    /// <param name="orthographicSize">The custom orthographic size to set.</param>
    public static void SetZoomOverride(bool active, float orthographicSize = 1f)
    {
        zoomOverrideActive = active;
        // The size is stored even when active is false, but the postfix ignores it until the flag
        // is set again.
        overrideOrthographicSize = orthographicSize;

    }

    /// <summary>
    /// Clears the custom zoom override.
    /// </summary>
    public static void ClearZoomOverride()
    {
        // Only the flag is cleared; the stored size stays, and the postfix simply stops writing
        // it.
        zoomOverrideActive = false;
    }

    /// <summary>
    /// Gets whether a zoom override is currently active.
    /// </summary>
    public static bool IsZoomOverrideActive()
    {
        return zoomOverrideActive;
    }

    /// <summary>
    /// Harmony postfix method that intercepts CameraController.LateUpdate.
    /// - When no zoom override is active: allows natural camera behavior
    /// - When zoom override is active: applies the custom orthographic size
    /// </summary>
    private static void Postfix(CameraController __instance)
    {
        // Because this runs after LateUpdate, it overwrites whatever size the controller set this
        // frame; a null controller or camera is skipped.
        if (zoomOverrideActive && __instance != null && __instance.cam != null)
        {
            // Apply the custom orthographic size
            __instance.cam.orthographicSize = overrideOrthographicSize;
        }
    }
}

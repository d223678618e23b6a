/*
 * Holds the shared flags and sway timer for the invert and drunk camera effects and writes them
 * onto a CameraController. The effects call ApplyAndRefresh, which writes the rotations and then
 * runs ApplyRotations. A prefix on ApplyRotations calls Apply again, so the game's own rotation
 * pass keeps the effect. Invert wins if both flags are set.
 */
using UnityEngine;

namespace PriroTia;

/// <summary>
/// Shared camera state for the invert and drunk effects. Invert uses transitionRotationZ;
/// drunk uses tiltRotationZ and the ApplyRotations rotationOffset.
/// </summary>
internal static class CameraEffectState
{
    public static bool InvertActive { get; set; }
    public static bool DrunkActive { get; set; }
    public static float DrunkTime { get; set; }

    /// <summary>
    /// Keeps the missing-camera warning to one log; it is cleared once a camera is seen, so a later
    /// loss logs again.
    /// </summary>
    private static bool _loggedMissingCamera;

    /// <summary>Applies the active effect to the gameplay camera.</summary>
    public static void Apply(CameraController? camera)
    {
        if (camera == null)
        {
            return;
        }

        if (InvertActive)
        {
            camera.transitionRotationZ = 180f;
            camera.transitionRotationZSmooth = 180f;
        }
        else if (DrunkActive)
        {
            // Unscaled time keeps the sway advancing even when Time.timeScale is reduced or 0.
            DrunkTime += Time.unscaledDeltaTime;

            // Roll tilt with pitch/yaw drift.
            var roll = Mathf.Sin(DrunkTime * 2.2f) * 14f;
            // Different frequencies keep the axes out of step, e.g. at DrunkTime 1 the roll is
            // sin(2.2) * 14, about 11.3 degrees.
            var pitch = Mathf.Sin(DrunkTime * 3.1f) * 5f;
            var yaw = Mathf.Cos(DrunkTime * 2.4f) * 6f;

            camera.tiltRotationZ = roll;
            camera.tiltRotationZSmooth = roll;
            camera.rotationOffset = Quaternion.Euler(pitch, yaw, roll * 0.5f);
        }
    }

    public static void ApplyAndRefresh(CameraController? camera)
    {
        if (camera == null)
        {
            if (!_loggedMissingCamera)
            {
                _loggedMissingCamera = true;
                PriroTiaMod.Instance.Logger.LogWarning("CameraHelper: no active CameraController (invert/drunk cam inactive)");
            }
            return;
        }

        _loggedMissingCamera = false;
        Apply(camera);
        camera.ApplyRotations();
    }

    public static void ResetVisuals(CameraController? camera)
    {
        if (camera == null)
        {
            return;
        }

        camera.transitionRotationZ = 0f;
        camera.transitionRotationZSmooth = 0f;
        camera.tiltRotationZ = 0f;
        camera.tiltRotationZSmooth = 0f;
        camera.rotationOffset = Quaternion.identity;
        camera.ApplyRotations();
    }
}

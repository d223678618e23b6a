using HarmonyLib;
using UnityEngine;

using Il2CppScheduleOne.PlayerScripts;

namespace PriroTia.Harmony
{
    // Global camera roll effect. Set Degrees to a non-zero value to roll
    // the player camera around its forward vector; set to 0 to stop.
    // Patches PlayerCamera.LateUpdate so the rotation is applied after
    // the camera has finished its own per-frame work.
    public static class CameraRoll
    {
        // Roll angle in degrees.
        public static float Degrees;

        // The last rotation we set, so the roll is not applied again
        // while the camera still holds that rotation.
        static Quaternion? _lastApplied;

        /// <summary>
        /// Treats any roll within 0.01 degrees of zero as off, so tiny leftover values do nothing.
        /// </summary>
        public static bool Active => Mathf.Abs(Degrees) > 0.01f;

        public static void Clear()
        {
            Degrees = 0f;
            _lastApplied = null;
        }

        // Rolls the camera around its forward axis via a post-multiply
        // rotation. Skipped if the camera still holds the rotation we
        // applied last, to keep us from compounding the roll.
        [HarmonyPatch(typeof(PlayerCamera), nameof(PlayerCamera.LateUpdate))]
        public class PlayerCamera_LateUpdate_Patch
        {
            static void Postfix(PlayerCamera __instance)
            {
                if (!Active)
                {
                    // Forgets the last rotation when inactive, so a later roll is not skipped by a
                    // stale match.
                    _lastApplied = null;
                    return;
                }

                try
                {
                    var cam = __instance.Camera;
                    // Falls back to the PlayerCamera's own transform when it has no Camera.
                    var t   = cam != null ? cam.transform : __instance.transform;
                    if (t == null) return;

                    // If the game did not reset the rotation this frame, rolling again would add
                    // another Degrees on top, e.g. 15 becoming 30, 45 and so on.
                    if (_lastApplied.HasValue && t.rotation == _lastApplied.Value)
                        return;

                    // Apply roll around local Z (forward axis).
                    t.rotation = t.rotation * Quaternion.Euler(0f, 0f, Degrees);
                    // Stores the rotation after the roll, since that is what the next frame
                    // compares against.
                    _lastApplied = t.rotation;
                }
                catch { Clear(); }
            }
        }
    }
}

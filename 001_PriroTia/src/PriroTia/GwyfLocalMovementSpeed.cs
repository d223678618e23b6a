/*
 * Gives the local player a private copy of its movement settings and scales speed and acceleration
 * on that copy, while remote players keep the shared original. The unscaled values are captured
 * once from the fresh copy, so every multiplier is computed from them and never compounds. Pause
 * restores the baseline values but keeps the held multiplier for Resume, whereas RestoreBaseline
 * clears it so a later Resume does nothing.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;

namespace PriroTia
{
    using Object = UnityEngine.Object;

    /// <summary>
    /// Clone <see cref="PlayerSettings"/> onto the local <see cref="PlayerController"/> and scale walk/run/crouch/roll
    /// for the local player only. Remote players keep vanilla.
    /// </summary>
    internal static class GwyfLocalMovementSpeed
    {
        /// <summary>
        /// Controller whose private settings field now holds s_dupSettings. When it changes, the
        /// copy and baseline are rebuilt.
        /// </summary>
        private static PlayerController s_preparedController;
        private static PlayerSettings s_dupSettings;
        private static Baseline s_baseline;
        private static bool s_hasBaseline;
        /// <summary>
        /// Multiplier currently held. Null means no speed effect is active, and Pause and Resume
        /// then do nothing.
        /// </summary>
        private static float? s_appliedMultiplier;

        /// <summary>Must run after local identity is known (e.g. Mirror <c>OnStartLocalPlayer</c>).</summary>
        internal static void PreparePrivatePlayerSettings(PlayerController pc)
        {
            if (pc == null || !pc.isLocalPlayer)
                return;

            // Skipping a controller that is already prepared keeps the baseline from being
            // recaptured from values that are already scaled.
            if (s_preparedController == pc && s_dupSettings != null)
                return;

            var field = AccessTools.Field(typeof(PlayerController), "_ps");
            // The extra == null check uses Unity's overloaded equality and catches a destroyed
            // settings object, which the type pattern alone would accept.
            if (field.GetValue(pc) is not PlayerSettings orig || orig == null)
                return;

            // Scaling edits only this clone, and the original settings object is left untouched.
            var dup = Object.Instantiate(orig);
            dup.name = $"{orig.name} (CC local)";
            s_baseline = Baseline.From(dup);
            s_hasBaseline = true;
            field.SetValue(pc, dup);
            s_dupSettings = dup;
            s_preparedController = pc;
        }

        /// <summary>
        /// Prepares the copy on demand and then scales it from the baseline. Applying 2 and then 3
        /// gives 3x the original speeds, not 6x.
        /// </summary>
        internal static bool TryApplySpeedMultiplier(float multiplier, out string error)
        {
            error = null;
            if (!Mirror.NetworkClient.isConnected || Mirror.NetworkClient.localPlayer == null)
            {
                error = "No local player.";
                return false;
            }

            var pc = Mirror.NetworkClient.localPlayer.GetComponent<PlayerController>();
            if (pc == null)
            {
                error = "No PlayerController on local player.";
                return false;
            }

            PreparePrivatePlayerSettings(pc);
            if (s_dupSettings == null || !s_hasBaseline)
            {
                error = "Could not create private PlayerSettings copy.";
                return false;
            }

            s_baseline.ScaleInto(s_dupSettings, multiplier);
            s_appliedMultiplier = multiplier;
            return true;
        }

        internal static void RestoreBaseline()
        {
            if (s_dupSettings != null && s_hasBaseline)
                s_baseline.ApplyTo(s_dupSettings);
            s_appliedMultiplier = null;
        }

        /// <summary>Drop scaled <see cref="PlayerSettings"/> while paused, keeping the held multiplier.</summary>
        internal static void PauseHeldMultiplier()
        {
            if (s_dupSettings != null && s_hasBaseline && s_appliedMultiplier.HasValue)
                s_baseline.ApplyTo(s_dupSettings);
        }

        /// <summary>Re-apply the held multiplier after <see cref="PauseHeldMultiplier"/>.</summary>
        internal static void ResumeHeldMultiplier()
        {
            if (s_dupSettings == null || !s_hasBaseline || !s_appliedMultiplier.HasValue)
                return;
            s_baseline.ScaleInto(s_dupSettings, s_appliedMultiplier.Value);
        }

        private readonly struct Baseline
        {
            internal readonly float MaxSpeed;
            internal readonly float SprintMaxSpeed;
            internal readonly float CrouchMaxSpeed;
            internal readonly float RollMaxSpeed;
            internal readonly float Acceleration;
            internal readonly float RollAcceleration;

            internal static Baseline From(PlayerSettings ps)
            {
                return new Baseline(
                    ps.maxSpeed,
                    ps.sprintMaxSpeed,
                    ps.crouchMaxSpeed,
                    ps.rollMaxSpeed,
                    ps.acceleration,
                    ps.rollAcceleration);
            }

            private Baseline(
                float maxSpeed,
                float sprintMaxSpeed,
                float crouchMaxSpeed,
                float rollMaxSpeed,
                float acceleration,
                float rollAcceleration)
            {
                MaxSpeed = maxSpeed;
                SprintMaxSpeed = sprintMaxSpeed;
                CrouchMaxSpeed = crouchMaxSpeed;
                RollMaxSpeed = rollMaxSpeed;
                Acceleration = acceleration;
                RollAcceleration = rollAcceleration;
            }

            internal void ApplyTo(PlayerSettings ps)
            {
                ps.maxSpeed = MaxSpeed;
                ps.sprintMaxSpeed = SprintMaxSpeed;
                ps.crouchMaxSpeed = CrouchMaxSpeed;
                ps.rollMaxSpeed = RollMaxSpeed;
                ps.acceleration = Acceleration;
                ps.rollAcceleration = RollAcceleration;
            }

            /// <summary>
            /// Speeds scale linearly and accelerations by the square root. A multiplier of 4 gives
            /// 4x speed and 2x acceleration, and 0.25 gives 0.25x speed and 0.5x acceleration. The
            /// multiplier must be zero or more, because Mathf.Sqrt of a negative value returns NaN.
            /// </summary>
            internal void ScaleInto(PlayerSettings ps, float multiplier)
            {
                ps.maxSpeed = MaxSpeed * multiplier;
                ps.sprintMaxSpeed = SprintMaxSpeed * multiplier;
                ps.crouchMaxSpeed = CrouchMaxSpeed * multiplier;
                ps.rollMaxSpeed = RollMaxSpeed * multiplier;
                ps.acceleration = Acceleration * Mathf.Sqrt(multiplier);
                ps.rollAcceleration = RollAcceleration * Mathf.Sqrt(multiplier);
            }
        }
    }
}

using System;
using HarmonyLib;
using System.Reflection;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Harmony
{
    /// <summary>
    /// Patches ProtoActor movement input to reverse direction for ReverseControlsForTarget.
    /// </summary>
    public static class ReverseControlsPatch
    {
        /// <summary>
        /// Axis names compared case-insensitively in the Input postfixes; any other axis passes
        /// through unchanged.
        /// </summary>
        private static readonly string[] MovementAxisNames = new[] { "Horizontal", "Vertical", "Move X", "Move Y", "Move H", "Move V" };

        /// <summary>
        /// Global switch read by every postfix below; while false the patched methods return their
        /// values unchanged.
        /// </summary>
        public static bool IsReversed { get; set; } = false;

        public static void ApplyPatches(HarmonyLib.Harmony harmony)
        {
            if (harmony == null) return;

            // Finds a parameterless ProtoActor movement method returning Vector2 by trying
            // candidate names.
            MethodBase? getMovementMethodVec2 = GetProtoActorMovementMethod(typeof(Vector2));
            if (getMovementMethodVec2 != null)
            {
                var postfix = typeof(ReverseControlsPatch).GetMethod(nameof(ProtoActorVector2Postfix), BindingFlags.NonPublic | BindingFlags.Static);
                harmony.Patch(getMovementMethodVec2, postfix: new HarmonyMethod(postfix));
            }

            // The Vector3 version is patched only when no Vector2 method was found, so one
            // movement method is never negated twice.
            if (getMovementMethodVec2 == null)
            {
                MethodBase? getMovementMethodVec3 = GetProtoActorMovementMethod(typeof(Vector3));
                if (getMovementMethodVec3 != null)
                {
                    var postfix = typeof(ReverseControlsPatch).GetMethod(nameof(ProtoActorVector3Postfix), BindingFlags.NonPublic | BindingFlags.Static);
                    harmony.Patch(getMovementMethodVec3, postfix: new HarmonyMethod(postfix));
                }
            }

            // Input is looked up in the legacy input module first, then in CoreModule, so either
            // Unity layout works; if neither is found those patches are skipped.
            Type? inputType = Type.GetType("UnityEngine.Input, UnityEngine.InputLegacyModule")
                              ?? Type.GetType("UnityEngine.Input, UnityEngine.CoreModule");
            if (inputType != null)
            {
                MethodBase? getAxisMethod = inputType.GetMethod("GetAxis", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
                if (getAxisMethod != null)
                {
                    var postfix = typeof(ReverseControlsPatch).GetMethod(nameof(InputGetAxisPostfix), BindingFlags.NonPublic | BindingFlags.Static);
                    harmony.Patch(getAxisMethod, postfix: new HarmonyMethod(postfix));
                }

                MethodBase? getAxisRawMethod = inputType.GetMethod("GetAxisRaw", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
                if (getAxisRawMethod != null)
                {
                    var postfix = typeof(ReverseControlsPatch).GetMethod(nameof(InputGetAxisRawPostfix), BindingFlags.NonPublic | BindingFlags.Static);
                    harmony.Patch(getAxisRawMethod, postfix: new HarmonyMethod(postfix));
                }
            }
        }

        private static MethodBase? GetProtoActorMovementMethod(Type returnType)
        {
            Type protoActorType = typeof(ProtoActor);
            string[] candidateNames = new[] { "GetMovementInput", "GetInput", "GetMoveInput", "GetMovement", "GetMoveDir" };

            foreach (string candidate in candidateNames)
            {
                MethodInfo? method = protoActorType.GetMethod(candidate,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
                if (method != null && method.ReturnType == returnType)
                    return method;
            }

            return null;
        }

        private static void ProtoActorVector2Postfix(ref Vector2 __result)
        {
            if (!IsReversed) return;
            __result = new Vector2(-__result.x, -__result.y);
        }

        private static void ProtoActorVector3Postfix(ref Vector3 __result)
        {
            if (!IsReversed) return;
            // Only x and z are negated; y is kept so vertical movement is not reversed.
            __result = new Vector3(-__result.x, __result.y, -__result.z);
        }

        private static void InputGetAxisPostfix(string axisName, ref float __result)
        {
            // A matching axis is negated once; for example GetAxis("vertical") of 0.7 becomes
            // -0.7.
            if (!IsReversed || string.IsNullOrEmpty(axisName)) return;

            foreach (string name in MovementAxisNames)
            {
                if (string.Equals(axisName, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    __result = -__result;
                    break;
                }
            }
        }

        private static void InputGetAxisRawPostfix(string axisName, ref float __result)
        {
            if (!IsReversed || string.IsNullOrEmpty(axisName)) return;

            foreach (string name in MovementAxisNames)
            {
                if (string.Equals(axisName, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    __result = -__result;
                    break;
                }
            }
        }
    }
}

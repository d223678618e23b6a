/*
 * Guards enemy hit flashes with two Harmony patches. Before EnemyPatroller.OnHit runs, its
 * SimpleSpineFlashes array is replaced by one holding only non-null, active and enabled entries.
 * SimpleSpineFlash.FlashFillRed(float) gets a finalizer that discards a NullReferenceException and
 * passes any other exception on.
 */
using FMOD;
using HarmonyLib;
using System;
using UnityEngine;

namespace PriroTia.Harmony
{
    [HarmonyPatch(typeof(EnemyPatroller), "OnHit")]
    public static class Patch_EnemyPatrollerOnHit
    {
        public static void Prefix(EnemyPatroller __instance)
        {
            var flashes = __instance.SimpleSpineFlashes;
            if (flashes == null || flashes.Length == 0)
                return;

            // Count how many are valid
            int validCount = 0;
            for (int i = 0; i < flashes.Length; i++)
            {
                // The != null test uses Unity's object comparison, so destroyed components fail it
                // too; both loops must use the same test, or the counted size and the filled slots
                // will not match.
                if (flashes[i] != null && flashes[i].isActiveAndEnabled)
                    validCount++;
            }

            // If nothing is invalid, skip allocation
            if (validCount == flashes.Length)
                return;

            // Allocate an exactly‑sized array
            var cleaned = new SimpleSpineFlash[validCount];
            int index = 0;

            for (int i = 0; i < flashes.Length; i++)
            {
                if (flashes[i] != null && flashes[i].isActiveAndEnabled)
                {
                    cleaned[index++] = flashes[i];
                }
            }

            __instance.SimpleSpineFlashes = cleaned;
        }
    }

    [HarmonyPatch(typeof(SimpleSpineFlash), "FlashFillRed", new Type[] { typeof(float) })]
    public static class Patch_SimpleSpineFlash_FlashFillRed
    {
        // In a Harmony finalizer, returning null suppresses the exception and returning it
        // rethrows it.
        public static Exception Finalizer(Exception __exception)
        {
            if (__exception is NullReferenceException)
                return null; // swallow the exception
            return __exception;
        }
    }
}

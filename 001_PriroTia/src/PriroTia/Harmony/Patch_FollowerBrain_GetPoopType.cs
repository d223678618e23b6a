/*
 * While PriroTiaMod.ForceSpecialPoops is set, a Harmony prefix replaces
 * FollowerBrain.GetPoopType with a weighted random pick; otherwise the original method runs.
 */
using FMOD;
using HarmonyLib;
using System;
using UnityEngine;

namespace PriroTia.Harmony
{
    [HarmonyPatch(typeof(FollowerBrain), "GetPoopType")]
    public static class Patch_FollowerBrain_GetPoopType
    {
        public static bool Prefix(ref StructureBrain.TYPES __result)
        {
            if (!PriroTiaMod.ForceSpecialPoops)
                return true;

            float r = UnityEngine.Random.value;

            // Cumulative thresholds give POOP 30%, rotten stack 30%, doo-doo stack 20%, then the
            // shrine stack 10% only if shrine 1 is built, else SHRINE_2; for example r = 0.85
            // without shrine 1 gives SHRINE_2_POOP_STACK.
            if (r < 0.3f)
                __result = StructureBrain.TYPES.POOP;
            else if (r < 0.6f)
                __result = StructureBrain.TYPES.POOP_ROTTEN_STACK;
            else if (r < 0.8f)
                __result = StructureBrain.TYPES.DOO_DOO_STACK;
            else if (r < 0.9f && DataManager.Instance.HasBuiltShrine1)
                __result = StructureBrain.TYPES.SHRINE_POOP_STACK;
            else
                __result = StructureBrain.TYPES.SHRINE_2_POOP_STACK;

            return false; // skip original method
        }
    }
}

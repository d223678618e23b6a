/*
 * Before EnemyOnboarding.OnEnable runs, a Harmony prefix stores that instance in the static
 * PriroTiaMod.eo, replacing any earlier one.
 */
using HarmonyLib;

namespace PriroTia.Harmony
{
    [HarmonyPatch(typeof(EnemyOnboarding), "OnEnable")]
    public static class Patch_EnemyOnboarding_OnEnable
    {
        // keeps a static reference to the enemy onboarding instance
        public static void Prefix(EnemyOnboarding __instance)
        {
            PriroTiaMod.eo = __instance;
        }
    }
}

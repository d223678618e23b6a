using HarmonyLib;
using MelonLoader;

using Il2CppScheduleOne.UI.Phone;

namespace PriroTia.Harmony
{
    // Runs after HomeScreen.Start and hands the home screen to
    // PhoneApp.OnHomeScreenStart, which builds the in-game app.
    [HarmonyPatch(typeof(HomeScreen), "Start")]
    public static class HomeScreen_Start_Patch
    {
        /// <summary>
        /// Harmony calls this after every HomeScreen.Start, so OnHomeScreenStart runs once per home
        /// screen that starts.
        /// </summary>
        static void Postfix(HomeScreen __instance)
        {
            if (__instance == null)
                return;

            PriroTia.UI.PhoneApp.OnHomeScreenStart(__instance);
        }
    }
}

using HarmonyLib;

namespace PriroTia.Harmony
{
    [HarmonyPatch(typeof (Game), "OnApplicationQuit")]
    public class Quit
    {
        /// <summary>
        /// Runs before Game.OnApplicationQuit so the mod can shut down first.
        /// </summary>
        public static void Prefix() => Framework.mod?.Unload();
    }
}

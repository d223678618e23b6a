using HarmonyLib;

namespace PriroTia.Harmony
{
    [HarmonyPatch(typeof (Game), "LateUpdate")]
    public class Update
    {
        /// <summary>
        /// Runs before each Game.LateUpdate; requires Init to have already set Framework.mod.
        /// </summary>
        public static void Prefix() => Framework.mod.Update();
    }
}

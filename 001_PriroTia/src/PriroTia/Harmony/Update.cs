using HarmonyLib;

namespace PriroTia.Harmony
{
    [HarmonyPatch(typeof (Game), "LateUpdate")]
    public class Update
    {
        /// <summary>
        /// Runs before each Game.LateUpdate; does nothing until Init has set Framework.mod (the
        /// other starts, which share the Game type, never set it).
        /// </summary>
        public static void Prefix() => Framework.mod?.Update();
    }
}

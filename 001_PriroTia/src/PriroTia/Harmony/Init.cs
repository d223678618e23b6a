using HarmonyLib;

namespace PriroTia.Harmony
{
    [HarmonyPatch(typeof (Db), "Initialize")]
    public class Init
    {
        /// <summary>
        /// Runs before Db.Initialize, so the mod is created and initialised before the game
        /// database is set up.
        /// </summary>
        public static void Prefix()
        {
            Framework.mod = new PriroTiaMod();
            Framework.mod.Load();
        }
    }
}

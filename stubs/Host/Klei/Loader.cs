/*
 * Stand-in for the colony game's mod loader (namespace KMod): it applies a mod assembly's Harmony
 * patches as the game starts. KSerialization, the game's save format, is imported by effect
 * files and nothing of it is called: one type so that the namespace exists.
 */
using System.Reflection;

namespace KMod
{
    public static partial class Loader
    {
        public static void LoadMod(Assembly mod) => new HarmonyLib.Harmony(mod.GetName().Name).PatchAll(mod);
    }
}

namespace KSerialization
{
    public partial class SerializationConfig { }
}

/* Stand-in for the BepInEx loader's paths: the running process's name and the config folder under the working directory. */
namespace BepInEx;

public static partial class Paths
{
    public static string ProcessName => System.Diagnostics.Process.GetCurrentProcess().ProcessName;

    public static string ConfigPath => Path.Combine("BepInEx", "config");
}

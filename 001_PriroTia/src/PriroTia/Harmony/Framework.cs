using HarmonyLib;
using static PriroTia.PriroTiaMod;

namespace PriroTia.Harmony;

/// <summary>
/// Static holder for the mod instance, for use by Harmony patch code that has no instance reference
/// of its own.
/// </summary>
public static class Framework
{
    public static PriroTiaMod mod;
}

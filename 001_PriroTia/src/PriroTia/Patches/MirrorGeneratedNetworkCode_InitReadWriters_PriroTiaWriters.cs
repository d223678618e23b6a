/*
 * Postfixes Mirror's generated InitReadWriters in the game assembly. The mod's custom message
 * writers are then registered right after the game's own and before any such message is
 * serialized.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace PriroTia.Patches;

/// <summary>
/// Generated initializer runs once during Mirror startup; patch it so writers exist before serialization.
/// </summary>
[HarmonyPatch]
internal static class MirrorGeneratedNetworkCode_InitReadWriters_PriroTiaWriters
{
    private const string GameGeneratedNetworkCodeTypeName = "Mirror.GeneratedNetworkCode, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";

    /// <summary>
    /// The target is resolved by assembly-qualified name when Harmony applies the patch. Throwing
    /// instead of returning null makes the patch fail visibly rather than leave the writers
    /// unregistered.
    /// </summary>
    private static MethodBase TargetMethod()
    {
        var gen = Type.GetType(GameGeneratedNetworkCodeTypeName, false);
        if (gen == null)
        {
            throw new InvalidOperationException(
                $"PriroTia: could not resolve {GameGeneratedNetworkCodeTypeName} for InitReadWriters postfix.");
        }

        var m = AccessTools.Method(gen, "InitReadWriters", null, null);
        if (m == null)
        {
            throw new InvalidOperationException($"PriroTia: InitReadWriters not found on {gen.FullName}.");
        }

        return m;
    }

    private static void Postfix()
    {
        PriroTiaMirrorWriterBootstrap.ApplyAllCustomMessageWriters();
        // The log line is written only when the mod instance exists. The writers are applied
        // either way.
        if (PriroTiaMod.Instance != null)
        {
            PriroTiaMod.Instance.Logger.LogInfo(
                "PriroTia: custom Mirror message writers registered (post GeneratedNetworkCode.InitReadWriters).");
        }
    }
}

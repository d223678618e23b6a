using BepInEx.Logging;

namespace PriroTia;

/// <summary>The Msg/Warning/Error calls of the files written for another loader, on the plugin's log.</summary>
public static class ManualLogSourceEx
{
    public static void Msg(this ManualLogSource log, object data) => log.LogInfo(data);
    public static void Warning(this ManualLogSource log, object data) => log.LogWarning(data);
    public static void Error(this ManualLogSource log, object data) => log.LogError(data);
}

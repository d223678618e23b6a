/* Stand-in for UnityEngine.Time, advanced by the stand-in engine's frame loop. */
namespace UnityEngine;

public static partial class Time
{
    public static float deltaTime { get; internal set; } = StandIn.Engine.FRAME_SECONDS;
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float timeScale { get; set; } = 1f;
}

/* Stand-in for UnityEngine.Debug: writes to the console. */
public static partial class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine(message);
}

public partial struct Quaternion
{
    public float x, y, z, w;
}

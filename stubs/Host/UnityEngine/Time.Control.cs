/* Stand-in for UnityEngine.Time's physics step length and Transform's facing. */
namespace UnityEngine;

public static partial class Time
{
    public static float fixedDeltaTime { get; set; } = 0.02f;
}

public partial class Transform
{
    public Vector3 forward { get; set; } = Vector3.forward;
}

/* Stand-in for the engine's navigation mesh: the walkable areas are boxes the world sets. */
namespace UnityEngine.AI;

public partial struct NavMeshHit
{
    public Vector3 position;
}

public static partial class NavMesh
{
    public const int AllAreas = -1;

    /// <summary>The walkable areas, each from its lowest to its highest corner.</summary>
    public static List<(Vector3 min, Vector3 max)> Areas { get; } = new();

    /// <summary>The nearest walkable point within the distance.</summary>
    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        hit = default;
        float best = float.MaxValue;
        foreach ((Vector3 min, Vector3 max) in Areas)
        {
            var point = new Vector3(Math.Clamp(sourcePosition.x, min.x, max.x), Math.Clamp(sourcePosition.y, min.y, max.y), Math.Clamp(sourcePosition.z, min.z, max.z));
            float distance = Vector3.Distance(point, sourcePosition);
            if (distance > maxDistance || distance >= best) continue;
            best = distance;
            hit.position = point;
        }
        return best <= maxDistance;
    }
}

/* Stand-in for the engine's colliders and RaycastAll: a collider is a box around its object's position, sized as set. */
namespace UnityEngine;

public partial class Collider : Component
{
    public bool isTrigger;
    public Vector3 size = Vector3.one;
}

public partial struct RaycastHit
{
    public Collider collider;
    public Vector3 point;
    public float distance;
}

public static partial class Physics
{
    /// <summary>Every active collider's box that the ray meets within the distance, in no set order.</summary>
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
    {
        Vector3 dir = direction / direction.magnitude;
        var hits = new List<RaycastHit>();
        foreach (Collider collider in Object.FindObjectsOfType<Collider>())
        {
            if (collider.gameObject == null || !collider.gameObject.activeInHierarchy) continue;
            Vector3 min = collider.transform.position - collider.size / 2f, max = collider.transform.position + collider.size / 2f;
            float near = 0f, far = maxDistance;
            bool missed = false;
            foreach ((float o, float d, float lo, float hi) in new[] { (origin.x, dir.x, min.x, max.x), (origin.y, dir.y, min.y, max.y), (origin.z, dir.z, min.z, max.z) })
            {
                if (MathF.Abs(d) < 1e-6f) { missed |= o < lo || o > hi; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            if (!missed && near <= far) hits.Add(new RaycastHit { collider = collider, point = origin + dir * near, distance = near });
        }
        return hits.ToArray();
    }
}

public partial struct Vector3
{
    public static Vector3 down => new(0, -1, 0);
}

/* Stand-in for the engine members the climbing game's effects call: rigidbodies and the forces
 * they take, renderers, character controllers, collisions, rays cast against the colliders of the
 * world, bounds, curves, and the turns and searches the effects use. */
using System.Runtime.CompilerServices;

namespace UnityEngine;

public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

public partial class Rigidbody : Component
{
    public Vector3 velocity { get; set; }

    /// <summary>Every force added, with its mode, oldest first.</summary>
    public readonly List<(Vector3 force, ForceMode mode)> forces = new();

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => forces.Add((force, mode));
}

public partial class Renderer : Component { }

public partial class CharacterController : Collider { }

public partial class Collision
{
    public Rigidbody rigidbody { get; set; }
}

public partial class Transform
{
    public Vector3 localPosition
    {
        get => parent == null ? position : position - parent.position;
        set => position = parent == null ? value : parent.position + value;
    }

    /// <summary>The direct child of that name.</summary>
    public Transform Find(string n) => Children().FirstOrDefault(c => c.name == n);
}

public partial class Collision
{
    public GameObject gameObject { get; set; }
}

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public partial struct RaycastHit
{
    public Vector3 point;
    public Vector3 normal;
    public Collider collider;
}

public static partial class Physics
{
    /// <summary>
    /// The nearest live collider whose position lies on the ray (within half a unit of it) and no
    /// further than the distance; the hit's normal faces back along the ray.
    /// </summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        Vector3 dir = direction.normalized;
        hitInfo = default;
        float best = float.MaxValue;
        foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => c.gameObject.activeInHierarchy))
        {
            float along = Vector3.Dot(c.transform.position - origin, dir);
            Vector3 point = origin + dir * along;
            if (along < 0 || along > maxDistance || along >= best || Vector3.Distance(point, c.transform.position) > 0.5f) continue;
            best = along;
            hitInfo = new RaycastHit { point = point, normal = -dir, collider = c };
        }
        return hitInfo.collider != null;
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Raycast(origin, direction, out hitInfo, maxDistance);
}

public partial struct Vector3
{
    public static Vector3 down => new(0, -1, 0);
    public static Vector3 right => new(1, 0, 0);

    public Vector3 normalized => magnitude < 1e-5f ? zero : this / magnitude;

    public void Normalize() => this = normalized;

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public static float Angle(Vector3 from, Vector3 to) =>
        from.magnitude < 1e-5f || to.magnitude < 1e-5f ? 0f : MathF.Acos(Math.Clamp(Dot(from.normalized, to.normalized), -1f, 1f)) * 180f / MathF.PI;
}

public partial struct Quaternion
{
    /// <summary>The turn, as Euler degrees about y, that faces the direction.</summary>
    public static Quaternion LookRotation(Vector3 forward) => Euler(0, MathF.Atan2(forward.x, forward.z) * 180f / MathF.PI, 0);

    /// <summary>The turn, as Euler degrees, that takes one direction to the other: none when they agree.</summary>
    public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) =>
        fromDirection.normalized == toDirection.normalized ? identity : Euler(Vector3.Angle(fromDirection, toDirection), 0, 0);
}

public static partial class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f;

    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

public static partial class Resources
{
    /// <summary>Every object of the type, live or not, prefabs among them.</summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
}

public partial class Object
{
    public int GetInstanceID() => RuntimeHelpers.GetHashCode(this);

    public static Object[] FindObjectsOfType(Type type) => Live.Where(o => !o.destroyed && type.IsInstanceOfType(o)).ToArray();

    public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
        FindObjectsOfType<T>().Where(o => includeInactive || o is not Component c || c.gameObject.activeInHierarchy).ToArray();
}

public sealed partial class GameObject
{
    public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

    public Component AddComponent(Type componentType)
    {
        var component = (Component)Activator.CreateInstance(componentType);
        component.gameObject = this;
        components.Add(component);
        StandIn.Engine.Call(component, "Awake");
        if (component is Behaviour { enabled: true } && activeInHierarchy) StandIn.Engine.Call(component, "OnEnable");
        return component;
    }

    public T[] GetComponentsInChildren<T>() where T : class => GetComponentsInChildren<T>(false);

    public bool CompareTag(string tag) => this.tag == tag;

    public T GetComponentInParent<T>() where T : class => transform.GetComponentInParent<T>();

    public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
}

public partial class Component
{
    public Component GetComponent(string type) => gameObject?.GetComponent(type);

    public T[] GetComponentsInChildren<T>() where T : class => gameObject.GetComponentsInChildren<T>(false);

    /// <summary>The component on this object or the nearest one above it.</summary>
    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
}

public partial class SphereCollider : Collider
{
    public float radius;
    public bool isTrigger;
}

public partial class MeshRenderer : Renderer { }

public partial class Renderer
{
    public bool enabled { get; set; } = true;
}

public partial struct Bounds(Vector3 center, Vector3 size)
{
    public Vector3 center = center, size = size;
}

public partial class AnimationCurve
{
    /// <summary>The curve's keys as (time, value).</summary>
    public (float time, float value)[] keys = [];

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
        new() { keys = [(timeStart, valueStart), (timeEnd, valueEnd)] };
}

public partial struct Vector4(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;

    public static Vector4 zero => new(0, 0, 0, 0);
}

/// <summary>The shaders' global values, by name.</summary>
public static partial class Shader
{
    public static readonly Dictionary<string, object> globals = new();

    public static void SetGlobalFloat(string name, float value) => globals[name] = value;
    public static void SetGlobalColor(string name, Color value) => globals[name] = value;
    public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
}

public static partial class Resources
{
    public static Object[] FindObjectsOfTypeAll(Type type) => Object.Live.Where(type.IsInstanceOfType).ToArray();
}

public partial struct Scene
{
    public bool valid;

    public bool IsValid() => valid;
}

public sealed partial class GameObject
{
    /// <summary>The loaded scene the object lies in; none for a prefab or asset.</summary>
    public Scene scene => new() { valid = !destroyed };
}

public partial class Object
{
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
}

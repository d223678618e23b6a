/* Stand-in for the engine members the climbing game's effects call: rigidbodies and the forces
 * they take, renderers, character controllers, collisions, rays cast against the colliders of the
 * world, bounds, curves, and the turns and searches the effects use. */
namespace UnityEngine;

public partial class Rigidbody
{
    public Vector3 velocity { get; set; }

    public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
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
}

public partial class Collision
{
    public GameObject gameObject { get; set; }
}

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public partial struct RaycastHit
{
    public Vector3 normal;
}

public static partial class Physics
{
    /// <summary>The nearest of the ray's hits; its normal faces back along the ray.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = RaycastAll(origin, direction, maxDistance).OrderBy(h => h.distance).FirstOrDefault();
        hitInfo.normal = -direction.normalized;
        return hitInfo.collider != null;
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Raycast(origin, direction, out hitInfo, maxDistance);
}

public partial struct Vector3
{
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
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

public static partial class Resources
{
    /// <summary>Every object of the type, live or not, prefabs among them.</summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
}

public partial class Object
{
    public static Object[] FindObjectsOfType(Type type) => Live.Where(o => !o.destroyed && type.IsInstanceOfType(o)).ToArray();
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

    public bool CompareTag(string tag) => this.tag == tag;

    public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
}

public partial class Component
{
    public Component GetComponent(string type) => gameObject?.GetComponent(type);
}

public partial class SphereCollider : Collider
{
    public float radius;
}

public partial class MeshRenderer : Renderer { }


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

public partial struct Vector4
{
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



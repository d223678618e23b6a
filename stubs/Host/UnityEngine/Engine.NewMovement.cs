/* Stand-in for the engine members the NewMovement family calls: a transform's up axis, the
 * unscaled frame time, sine and cosine, rotations from Euler angles, and the object searches and
 * copies SpawnHelper uses. */
namespace UnityEngine;

public partial class Transform
{
    public Vector3 up { get; set; } = Vector3.up;
}

public static partial class Time
{
    public static float unscaledDeltaTime { get; internal set; } = StandIn.Engine.FRAME_SECONDS;
}

public static partial class Mathf
{
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
}

public partial struct Quaternion
{
    /// <summary>Turns z degrees about z, then x about x, then y about y.</summary>
    public static Quaternion Euler(float x, float y, float z)
    {
        float h = MathF.PI / 360f;
        float sx = MathF.Sin(x * h), cx = MathF.Cos(x * h), sy = MathF.Sin(y * h), cy = MathF.Cos(y * h), sz = MathF.Sin(z * h), cz = MathF.Cos(z * h);
        return new()
        {
            x = cy * sx * cz + sy * cx * sz,
            y = sy * cx * cz - cy * sx * sz,
            z = cy * cx * sz - sy * sx * cz,
            w = cy * cx * cz + sy * sx * sz,
        };
    }
}

public partial class Object
{
    public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectOfType<T>();

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
    {
        var copy = (GameObject)Instantiate((Object)original, parent);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }
}

public sealed partial class GameObject
{
    public bool TryGetComponent<T>(out T component) where T : class => (component = GetComponent<T>()) != null;
}

public partial class Component
{
    public T GetComponentInChildren<T>(bool includeInactive) where T : class =>
        GetComponent<T>() ?? transform.Children().Where(c => includeInactive || c.gameObject.activeInHierarchy).Select(c => c.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
}

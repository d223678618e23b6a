/* Stand-in for the engine members BepinControl's message bus and its effects call: comparing tags,
 * the root of a hierarchy, colliders found by a sphere, prefabs loaded by resource path, links
 * opened in the browser, magenta and rounding up. */
namespace UnityEngine;

public partial class Component
{
    public bool CompareTag(string tag) => gameObject.tag == tag;
}

public partial class Transform
{
    public Transform root => parent == null ? this : parent.root;
}

public partial class Collider : Component { }

public static partial class Physics
{
    /// <summary>The live colliders whose position lies within the sphere.</summary>
    public static Collider[] OverlapSphere(Vector3 position, float radius) =>
        Object.FindObjectsOfType<Collider>().Where(c => c.gameObject.activeInHierarchy && Vector3.Distance(c.transform.position, position) <= radius).ToArray();
}

public static partial class Resources
{
    /// <summary>The prefabs of the game's resources, by path.</summary>
    public static readonly Dictionary<string, Object> prefabs = new();

    public static T Load<T>(string path) where T : Object => prefabs.GetValueOrDefault(path) as T;
}

public static partial class Application
{
    /// <summary>Links opened in the browser, last one last.</summary>
    public static readonly List<string> openedUrls = new();

    public static void OpenURL(string url) => openedUrls.Add(url);
}

public partial struct Color
{
    public static Color magenta => new(1, 0, 1);
}

public static partial class Mathf
{
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
}

/* Stand-in for the engine members the FollowerBrain family calls: tags, searches of children and
 * components, coroutines stopped by their behaviour, enabled state, Random.value, Vector3.back and
 * Vector2Int. */
namespace UnityEngine;

public sealed partial class GameObject
{
    public string tag { get; set; } = "Untagged";

    /// <summary>The first active object with the tag, as the engine finds it.</summary>
    public static GameObject FindWithTag(string tag) =>
        Live.OfType<GameObject>().FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);

    /// <summary>The components on this object and every object under it, inactive ones only when asked.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
    {
        var found = new List<T>();
        Collect(this, includeInactive, found);
        return found.ToArray();
    }

    private static void Collect<T>(GameObject obj, bool includeInactive, List<T> found) where T : class
    {
        if (!includeInactive && !obj.activeInHierarchy) return;
        found.AddRange(obj.components.OfType<T>());
        foreach (Transform child in obj.transform.Children()) Collect(child.gameObject, includeInactive, found);
    }
}

public partial class Component
{
    public bool TryGetComponent<T>(out T component) where T : class => (component = GetComponent<T>()) != null;

    public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public partial class Behaviour
{
    public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
}

public partial class Coroutine
{
    internal MonoBehaviour owner;
}

public partial class MonoBehaviour
{
    public void StopAllCoroutines() => s_running.RemoveAll(c => c.owner == this);
}

public static partial class Random
{
    /// <summary>0 to 1 inclusive.</summary>
    public static float value => Range(0f, 1f);
}

public partial struct Vector3
{
    public static Vector3 back => new(0, 0, -1);
}

public partial struct Vector2Int(int x, int y)
{
    public int x = x, y = y;
}

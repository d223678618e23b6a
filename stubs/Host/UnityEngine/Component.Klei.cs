/* Stand-in for the engine members the colony game's effects call: TryGetComponent and FindObjectsByType. */
namespace UnityEngine;

public enum FindObjectsSortMode { None }

public partial class Component
{
    public bool TryGetComponent<T>(out T component) where T : class => (component = GetComponent<T>()) != null;
}

public partial class Object
{
    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Live.OfType<T>().Where(o => !o.destroyed).ToArray();
}

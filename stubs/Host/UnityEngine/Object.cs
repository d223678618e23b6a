/* Stand-in for UnityEngine.Object: keeps the live objects so that FindObjectOfType finds them. */
namespace UnityEngine;

public partial class Object
{
    internal static readonly List<Object> Live = new();
    internal bool destroyed;

    public string name { get; set; }

    public Object() => Live.Add(this);

    public static T FindObjectOfType<T>() where T : Object => Live.OfType<T>().FirstOrDefault(o => !o.destroyed);

    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        // Destruction takes effect at once here and calls no OnDestroy, unlike Unity, which
        // destroys the object after the current frame's updates.
        obj.destroyed = true;
        Live.Remove(obj);
        if (obj is GameObject go)
            foreach (Object part in go.components.Concat<Object>(Live.OfType<GameObject>().Where(child => child.transform?.parent == go.transform)).ToArray()) Destroy(part);
    }

    public static void DontDestroyOnLoad(Object obj) { }

    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null ? b.destroyed : b is null ? a.destroyed : false);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object obj) => obj != null;
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();
}

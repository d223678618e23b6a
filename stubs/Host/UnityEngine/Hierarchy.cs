/* Stand-in for the engine's object hierarchy: the IL2CPP base of Object, hideFlags, Instantiate under a parent (an active copy's behaviours are enabled), component names and sibling order. */
using System.Collections;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine;

public enum HideFlags { None = 0, HideAndDontSave = 61 }

public partial class Object : Il2CppSystem.Object
{
    private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    public HideFlags hideFlags { get; set; }

    /// <summary>
    /// A copy of a GameObject with its components and children, placed under the parent, as the
    /// engine copies it: the copy's references into the copied tree point at the copies, and its
    /// lists and IL2CPP data objects are its own; an active copy's enabled behaviours hear OnEnable.
    /// </summary>
    public static Object Instantiate(Object original, Transform parent)
    {
        var copies = new Dictionary<Object, Object>();
        GameObject copy = CopyTree((GameObject)original, parent, copies);
        copy.name = original.name + "(Clone)";
        foreach (Component component in copies.Values.OfType<Component>()) Relink(component, copies);
        foreach (Behaviour behaviour in copies.Values.OfType<Behaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy).ToArray()) StandIn.Engine.Call(behaviour, "OnEnable");
        return copy;
    }

    private static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(original.name);
        copy.SetActive(original.activeSelf);
        (copy.layer, copy.tag) = (original.layer, original.tag);
        copy.transform.parent = parent;
        copy.transform.position = original.transform.position;
        copy.transform.localScale = original.transform.localScale;
        copy.transform.rotation = original.transform.rotation;
        copies[original] = copy;
        copies[original.transform] = copy.transform;
        foreach (Component component in original.components.Where(c => c is not Transform))
        {
            var clone = (Component)s_memberwiseClone.Invoke(component, null);
            clone.Pointer = NewPointer();
            clone.gameObject = copy;
            if (clone is MonoBehaviour behaviour) behaviour.started = false;
            Live.Add(clone);
            copy.components.Add(clone);
            copies[component] = clone;
        }
        foreach (Transform child in original.transform.Children()) CopyTree(child.gameObject, copy.transform, copies);
        return copy;
    }

    private static void Relink(Component component, Dictionary<Object, Object> copies)
    {
        for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(component);
                if (value is Object obj) { if (copies.TryGetValue(obj, out Object copy)) field.SetValue(component, copy); }
                else if (value is Il2CppObjectBase data)
                {
                    var own = (Il2CppObjectBase)s_memberwiseClone.Invoke(data, null);
                    own.Pointer = NewPointer();
                    field.SetValue(component, own);
                }
                else if (value is IList list && value is not Array)
                {
                    var own = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) own.Add(item);
                    field.SetValue(component, own);
                }
            }
    }
}

public partial class Component
{
    /// <summary>A component is named after its GameObject.</summary>
    public new string name
    {
        get => gameObject != null ? gameObject.name : base.name;
        set { if (gameObject != null) gameObject.name = value; else base.name = value; }
    }
}

public partial class Transform
{
    private static long s_lastSiblingKey;

    /// <summary>Orders the children of one parent: later keys come later.</summary>
    private long m_siblingKey = Interlocked.Increment(ref s_lastSiblingKey);

    /// <summary>The live transforms under this one, in sibling order.</summary>
    internal List<Transform> Children() => Siblings(this);

    private static List<Transform> Siblings(Transform parent) =>
        Live.OfType<Transform>().Where(t => t.parent == parent && !t.destroyed).OrderBy(t => t.m_siblingKey).ToList();

    public int GetSiblingIndex() => Siblings(parent).IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        List<Transform> siblings = Siblings(parent);
        siblings.Remove(this);
        siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        foreach (Transform sibling in siblings) sibling.m_siblingKey = Interlocked.Increment(ref s_lastSiblingKey);
    }

    public void SetAsLastSibling() => m_siblingKey = Interlocked.Increment(ref s_lastSiblingKey);
}

/* Stand-in for UnityEngine.GameObject and its components. */
namespace UnityEngine;

public sealed partial class GameObject : Object
{
    internal readonly List<Component> components = new();
    private bool m_active = true;

    public GameObject() : this("GameObject") { }

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; }

    public bool activeSelf => m_active;

    public bool activeInHierarchy => m_active && (transform?.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        bool wasActive = activeInHierarchy;
        m_active = value;
        // Only this object's enabled behaviours hear OnEnable here, and going inactive calls no
        // OnDisable. Unity, unlike this stub, also enables the behaviours of children that become
        // active and calls OnDisable on deactivation.
        if (!wasActive && activeInHierarchy) foreach (Behaviour behaviour in components.OfType<Behaviour>().Where(b => b.enabled).ToArray()) StandIn.Engine.Call(behaviour, "OnEnable");
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        StandIn.Engine.Call(component, "Awake");
        if (component is Behaviour { enabled: true } && activeInHierarchy) StandIn.Engine.Call(component, "OnEnable");
        return component;
    }

    public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
}

public partial class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject?.transform;

    public T GetComponent<T>() where T : class => gameObject?.GetComponent<T>();
}

public partial class Transform : Component
{
    public Transform parent { get; set; }
    public Vector3 position { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Quaternion rotation { get; set; } = Quaternion.identity;

    public void SetParent(Transform newParent) => parent = newParent;
}

public partial class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public partial class MonoBehaviour : Behaviour
{
    internal bool started;
}

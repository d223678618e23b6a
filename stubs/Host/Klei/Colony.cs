/*
 * Stand-in for the colony game's colonists and their parts (global namespace): the behaviour
 * base, colonists with names, life, queued chores and state-machine instances, the per-type
 * lists of live objects, the immigration countdown, personalities and starting stats, prefabs
 * by tag and instantiation. Plain state: every change is held so that it can be read back.
 */
using Klei.AI;
using UnityEngine;

public partial class KMonoBehaviour : MonoBehaviour
{
    /// <summary>The world (asteroid) the object is on.</summary>
    public int worldId;

    /// <summary>The state-machine instances running on this object.</summary>
    public T GetSMI<T>() where T : StateMachine.Instance => GetComponent<StateMachineController>()?.smis.OfType<T>().FirstOrDefault();
}

public partial class MinionIdentity : KMonoBehaviour
{
    public string GetProperName() => name;

    public void SetName(string name) => this.name = name;

    /// <summary>A colonist that starts alive joins the live colonists.</summary>
    private void Start()
    {
        if (!GetComponent<Health>().dead) Components.LiveMinionIdentities.Add(this);
    }
}

/// <summary>The colony game's part of the global Health (shared with another game's stand-in).</summary>
public partial class Health
{
    public bool dead;

    private void Kill()
    {
        dead = true;
        Components.LiveMinionIdentities.Remove(GetComponent<MinionIdentity>());
    }
}

public partial class ChoreType(string id)
{
    public string Id { get; } = id;
}

public partial class StatusItem(string id)
{
    public string Id { get; } = id;
}

public partial class Chore { }

public partial class PeeChore(StateMachineController target) : Chore
{
    public StateMachineController target = target;
}

public partial class VomitChore(ChoreType choreType, KMonoBehaviour target, StatusItem statusItem, Notification notification, Action<Chore> onComplete) : Chore
{
    public ChoreType choreType = choreType;
    public KMonoBehaviour target = target;
    public StatusItem statusItem = statusItem;
    public Notification notification = notification;
}

/// <summary>The chores queued for a colonist, first one first.</summary>
public partial class ChoreProvider : KMonoBehaviour
{
    public readonly List<Chore> chores = new();

    public void AddChore(Chore chore) => chores.Add(chore);
}

public partial class StateMachineController : KMonoBehaviour
{
    public List<StateMachine.Instance> smis = new();
}

/// <summary>The colony game's part of the global StateMachine (shared with another game's stand-in): its states and running instances.</summary>
public partial class StateMachine
{
    public partial class BaseState(string name)
    {
        public string name = name;
    }

    public partial class Instance
    {
        public bool running;
        public BaseState currentState;

        public void StartSM() => running = true;

        public void GoTo(BaseState state) => currentState = state;
    }
}

public partial class BladderMonitor
{
    public static readonly BladderMonitor Def = new();

    public StateMachine.BaseState urgentwant = new("urgentwant");

    public new partial class Instance(KMonoBehaviour master) : StateMachine.Instance
    {
        public BladderMonitor sm = Def;
        public KMonoBehaviour master = master;
    }
}

/// <summary>The glow played over a new colonist.</summary>
public partial class UpgradeFX
{
    public new partial class Instance(KMonoBehaviour master, Vector3 offset) : StateMachine.Instance
    {
        public KMonoBehaviour master = master;
        public Vector3 offset = offset;
    }
}

public partial class StandardWorker : KMonoBehaviour { }

public partial class Telepad : KMonoBehaviour { }

public enum NotificationType { Bad, Good }

public partial class Notification(string titleText, NotificationType type, Func<List<Notification>, object, string> tooltip)
{
    public string titleText = titleText;
    public NotificationType type = type;
    public Func<List<Notification>, object, string> tooltip = tooltip;
}

public static partial class NotificationListExtensions
{
    /// <summary>The notifications' titles, one a line.</summary>
    public static string ReduceMessages(this List<Notification> notifications, bool countNames) =>
        string.Join("\n", notifications.Select(n => n.titleText));
}

/// <summary>The live objects of each kind.</summary>
public static partial class Components
{
    public partial class Cmps<T> : IEnumerable<T> where T : KMonoBehaviour
    {
        public List<T> Items { get; } = new();

        public int Count => Items.Count;

        public void Add(T item)
        {
            if (!Items.Contains(item)) Items.Add(item);
        }

        public void Remove(T item) => Items.Remove(item);

        public IEnumerable<T> GetItems(int worldId) => Items.Where(i => i.worldId == worldId);

        public int CountWorldItems(int worldId) => GetItems(worldId).Count();

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static readonly Cmps<MinionIdentity> LiveMinionIdentities = new();
    public static readonly Cmps<Telepad> Telepads = new();
    public static readonly Cmps<Battery> Batteries = new();
    public static readonly Cmps<Toilet> Toilets = new();
    public static readonly Cmps<Bed> NormalBeds = new();
}

/// <summary>The countdown to the next colonists on offer.</summary>
public partial class Immigration : KMonoBehaviour
{
    public static Immigration Instance;

    public float timeBeforeSpawn = 600f;
    public bool ImmigrantsAvailable;
    public readonly List<GameObject> prioritised = new();

    private void Awake() => Instance = this;

    public void ApplyDefaultPersonalPriorities(GameObject minion) => prioritised.Add(minion);
}

public partial class Personality(string name, Tag model)
{
    public string Name = name;
    public Tag model = model;
}

/// <summary>A new colonist's starting stats: the personality's name, its own amounts and its instances of the shared attributes.</summary>
public partial class MinionStartingStats(Personality personality)
{
    public Personality personality = personality;

    public void Apply(GameObject minion)
    {
        minion.GetComponent<MinionIdentity>().SetName(personality.Name);
        var modifiers = minion.GetComponent<MinionModifiers>();
        modifiers.amounts = Db.Get().Amounts.All.Select(a => new AmountInstance(a, a.startValue)).ToList();
        modifiers.attributes = new Attributes(Db.Get().Attributes.Select(a => new AttributeInstance(a)));
        minion.GetComponent<StateMachineController>().smis = [new BladderMonitor.Instance(minion.GetComponent<MinionIdentity>())];
    }
}

public partial class MinionModifiers : KMonoBehaviour
{
    public List<AmountInstance> amounts = new();
    public Attributes attributes = new([]);
}

public static partial class MinionConfig
{
    public const string ID = "Minion";
}

public readonly partial struct Tag(string name) : IEquatable<Tag>
{
    public string Name { get; } = name;

    public static implicit operator Tag(string name) => new(name);

    public bool Equals(Tag other) => Name == other.Name;
    public override bool Equals(object obj) => obj is Tag other && Equals(other);
    public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    public override string ToString() => Name;
}

public static partial class GameTags
{
    public static partial class Minions
    {
        public static partial class Models
        {
            public static readonly Tag Standard = new("Standard");
        }
    }
}

/// <summary>The prefabs by tag; an unknown tag has none.</summary>
public static partial class Assets
{
    public static readonly Dictionary<Tag, GameObject> Prefabs = new();

    public static GameObject GetPrefab(Tag tag) => Prefabs.GetValueOrDefault(tag);
}

public static partial class Util
{
    public static GameObject KInstantiate(GameObject original) => (GameObject)UnityEngine.Object.Instantiate(original, null);

    public static T GetRandom<T>(this IEnumerable<T> items)
    {
        T[] all = items.ToArray();
        return all[UnityEngine.Random.Range(0, all.Length)];
    }
}

public static partial class GameUtil
{
    public static GameObject KInstantiate(GameObject original, Grid.SceneLayer layer) => Util.KInstantiate(original);
}

public static partial class KleiObjectExtensions
{
    public static string GetProperName(this GameObject go) => go.GetComponent<MinionIdentity>()?.GetProperName() ?? go.name;

    public static void SetLocalPosition(this Transform transform, Vector3 position) => transform.position = position;

    public static void SetPosition(this Transform transform, Vector3 position) => transform.position = position;

    /// <summary>Hands an event and its data to every handler the object's behaviours subscribed for it.</summary>
    public static void BoxingTrigger<T>(this GameObject go, int hash, T data)
    {
        foreach (KMonoBehaviour behaviour in go.components.OfType<KMonoBehaviour>().ToArray()) behaviour.OnEvent(hash, data);
    }
}

public partial class KMonoBehaviour
{
    /// <summary>Handles an event triggered on this object.</summary>
    public virtual void OnEvent(int hash, object data) { }
}

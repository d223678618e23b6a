/*
 * Stand-in for the survival game's types that BepinControl's ControlClient and EffectDelegates
 * read and change (global namespace): the player and characters, hits, items and inventory,
 * foods, status effects, skills, HUD messages, the environment clock, the object database and
 * the networking singletons. Plain state: every change is held so that it can be read back.
 */
using UnityEngine;

public partial class Game : MonoBehaviour
{
    public static Game instance;
    public static bool m_paused;

    public static bool IsPaused() => m_paused;

    private void Awake() => instance = this;
}

public partial class HitData
{
    public partial struct DamageTypes
    {
        public float m_damage;
    }

    public enum HitType { Undefined, Self, PlayerHit, EnemyHit }

    public DamageTypes m_damage;
    public HitType m_hitType;
}

public partial class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Boss }

    public static readonly List<Character> s_characters = new();

    public Faction m_faction = Faction.ForestMonsters;
    public bool m_tamed;
    public float m_health = 100f, m_maxHealth = 100f;
    public float m_walkSpeed = 2f, m_runSpeed = 6f;
    /// <summary>The last hit taken.</summary>
    public HitData m_lastHit;

    private void Awake() => s_characters.Add(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public virtual bool IsPlayer() => false;
    public bool IsTamed() => m_tamed;
    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public float GetHealthPercentage() => m_health / m_maxHealth;
    public void SetHealth(float health) => m_health = Mathf.Clamp(health, 0f, m_maxHealth);

    public void Damage(HitData hit)
    {
        m_lastHit = hit;
        SetHealth(m_health - hit.m_damage.m_damage);
    }
}

public partial class Player : Character
{
    public partial class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_time, m_health, m_stamina, m_eitr;
    }

    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new();

    public bool m_inCutscene;
    public float m_stamina = 100f, m_maxStamina = 100f;
    public ItemDrop.ItemData m_currentWeapon;
    public readonly Inventory m_inventory = new();
    public readonly SEMan m_seman = new();
    public readonly Skills m_skills = new();
    private List<Food> m_foods = new();
    /// <summary>Messages shown on the HUD, last one last.</summary>
    public readonly List<string> m_messages = new();
    /// <summary>Skill level-ups announced.</summary>
    public readonly List<(Skills.SkillType, float)> m_levelUps = new();

    public Player() { m_faction = Faction.Players; }

    private void Awake()
    {
        s_characters.Add(this);
        s_players.Add(this);
    }

    private void Update() { }

    public override bool IsPlayer() => true;
    public bool InCutscene() => m_inCutscene;

    public static Player GetRandomPlayer() => s_players[UnityEngine.Random.Range(0, s_players.Count)];

    /// <summary>
    /// Moves the body at once and ignores distantTeleport; the game's own teleport waits for a
    /// distant area to load before placing the player.
    /// </summary>
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }

    /// <summary>
    /// Only records the text and ignores type, amount and icon; the game's own Message shows it on
    /// the HUD.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => m_messages.Add(msg);

    public ItemDrop.ItemData GetCurrentWeapon() => m_currentWeapon;
    public Inventory GetInventory() => m_inventory;

    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        inventory.RemoveItem(item, amount);
        if (item == m_currentWeapon && !inventory.ContainsItem(item)) m_currentWeapon = null;
        return true;
    }

    public List<Food> GetFoods() => m_foods;
    /// <summary>
    /// Empty here, so foods never burn down or run out; in the game this step counts each food's
    /// time down and drops those that are spent.
    /// </summary>
    private void UpdateFood(float dt, bool forceUpdate) { }
    public void RemoveOneFood() => m_foods.RemoveAt(0);
    public void ClearFood() => m_foods.Clear();

    public SEMan GetSEMan() => m_seman;
    public Skills GetSkills() => m_skills;
    public void OnSkillLevelup(Skills.SkillType skill, float level) => m_levelUps.Add((skill, level));
}

public partial class MessageHud
{
    public enum MessageType { TopLeft = 1, Center }
}

public partial class ItemDrop : MonoBehaviour
{
    public partial class ItemData
    {
        public enum ItemType { None, Material, Consumable, OneHandedWeapon, TwoHandedWeapon }

        public partial class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime;
            public Sprite[] m_icons = [new Sprite()];
        }

        public SharedData m_shared = new();
        public int m_stack = 1;
    }

    public ItemData m_itemData = new();
}

public partial class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new();

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    /// <summary>
    /// Always succeeds and merges into one stack of any size, where the game's inventory caps stack
    /// size and slots and returns false when full.
    /// </summary>
    public bool AddItem(string name, int stack)
    {
        ItemDrop.ItemData item = m_inventory.Find(i => i.m_shared.m_name == name);
        if (item == null) m_inventory.Add(new ItemDrop.ItemData { m_shared = { m_name = name }, m_stack = stack });
        else item.m_stack += stack;
        return true;
    }

    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
    }

    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);
}

public partial class StatusEffect
{
    public int m_nameHash;
    public bool m_stopped;

    public int NameHash() => m_nameHash;
    public void Stop() => m_stopped = true;
}

public partial class SE_Poison : StatusEffect
{
    public float m_damageLeft;

    public void AddDamage(float damage) => m_damageLeft += damage;
}

public partial class SEMan
{
    /// <summary>
    /// string.GetHashCode can give a different value in each run on modern .NET, so these hashes
    /// match only within one process, unlike the stable name hashes the game itself uses.
    /// </summary>
    public static readonly int s_statusEffectWet = "Wet".GetHashCode();
    public static readonly int s_statusEffectRested = "Rested".GetHashCode();
    public static readonly int s_statusEffectPoison = "Poison".GetHashCode();

    private List<StatusEffect> m_statusEffects = new();
    private HashSet<int> m_statusEffectsHashSet = new();

    public bool HaveStatusEffect(int nameHash) => m_statusEffectsHashSet.Contains(nameHash);

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false)
    {
        StatusEffect effect = m_statusEffects.Find(e => e.NameHash() == nameHash);
        if (effect != null) return effect;
        effect = nameHash == s_statusEffectPoison ? new SE_Poison() : new StatusEffect();
        effect.m_nameHash = nameHash;
        m_statusEffects.Add(effect);
        m_statusEffectsHashSet.Add(nameHash);
        return effect;
    }
}

public partial class Skills
{
    public enum SkillType { None, Swords, Knives, Clubs, Axes, Bows, Run, Jump, All = 999 }

    public readonly Dictionary<SkillType, float> m_skills = new();

    public float GetTotalSkill() => m_skills.Values.Sum();

    public void CheatRaiseSkill(string name, float value, bool showMessage = true)
    {
        foreach (SkillType skill in m_skills.Keys.ToArray())
            if (name == "all" || name == skill.ToString().ToLower()) m_skills[skill] += value;
    }

    public void LowerAllSkills(float factor)
    {
        foreach (SkillType skill in m_skills.Keys.ToArray()) m_skills[skill] -= m_skills[skill] * factor;
    }
}

public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public long m_dayLengthSec = 1200;
    private float m_smoothDayFraction = 0.5f;
    private bool m_skipTime;
    private double m_skipToTime;
    private double m_timeSkipSpeed = 1;

    public float DayFraction { get => m_smoothDayFraction; set => m_smoothDayFraction = value; }
    public bool SkipTime => m_skipTime;
    public double SkipToTime => m_skipToTime;
    public double TimeSkipSpeed => m_timeSkipSpeed;

    private void Awake() => instance = this;

    public int GetDay(double time) => (int)(time / m_dayLengthSec);

    /// <summary>Mornings begin a quarter into each day.</summary>
    public double GetMorningStartSec(int day) => (day + 0.25) * m_dayLengthSec;
}

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public readonly List<ItemDrop> m_items = new();

    private void Awake() => instance = this;

    public List<ItemDrop> GetAllItems(ItemDrop.ItemData.ItemType type, string startWith) =>
        m_items.Where(i => i.m_itemData.m_shared.m_itemType == type && i.name.StartsWith(startWith)).ToList();
}

public partial class ZNet : MonoBehaviour
{
    public partial struct PlayerInfo
    {
        public string m_name;
    }

    public static ZNet instance;

    public readonly List<PlayerInfo> m_players = new();
    public double m_netTime;

    private void Awake() => instance = this;

    public List<PlayerInfo> GetPlayerList() => m_players;
    public double GetTimeSeconds() => m_netTime;
}

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public readonly Dictionary<string, GameObject> m_namedPrefabs = new();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;
}

/*
 * Stand-in for the HeroController game's save data and the globals its effects read and write
 * (global namespace): PlayerData (health, currencies, silk, nail, abilities), the currency caps
 * of GlobalSettings, the events of EventRegister (kept, in order) and CheatManager's switch.
 */
using System.Runtime.CompilerServices;

public partial class PlayerData
{
    public int health;
    public int maxHealth;
    public int maxHealthBase;
    public int geo;
    public int silk;
    public int silkMax;
    public int nailUpgrades;
    public int beamDamage;
    public bool isInvincible;
    public bool infiniteAirJump;

    public bool hasDash;
    public bool hasBrolly;
    public bool hasWalljump;
    public bool hasDoubleJump;
    public bool hasSuperJump;
    public bool hasHarpoonDash;
    public bool hasChargeSlash;
    public bool hasSilkSpecial;
    public bool hasNeedleThrow;
    public bool hasThreadSphere;
    public bool hasParry;
    public bool hasSilkCharge;
    public bool hasSilkBomb;
    public bool hasSilkBossNeedle;
    public bool hasNeedolin;

    public int ShellShards { get; set; }

    private int m_nailDamage;

    public int nailDamage
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => m_nailDamage;
        set => m_nailDamage = value;
    }

    /// <summary>
    /// Adds without limit here, while the game's own AddHealth stops health at maxHealth.
    /// </summary>
    public void AddHealth(int amount) => health += amount;

    public void AddToMaxHealth(int amount)
    {
        maxHealth += amount;
        maxHealthBase += amount;
    }
}

public enum CurrencyType { Money, Shard }

public static partial class GlobalSettings
{
    public static partial class Gameplay
    {
        public static readonly Dictionary<CurrencyType, int> CurrencyCaps = new();

        public static int GetCurrencyCap(CurrencyType type) => CurrencyCaps[type];
    }
}

public static partial class EventRegisterEvents
{
    public const string HealthUpdate = "HEALTH UPDATE";
    public const string HeroHealed = "HERO HEALED";
    public const string ItemCollected = "ITEM COLLECTED";
    public const string SilkCursedUpdate = "SILK CURSED UPDATE";
}

public static partial class EventRegister
{
    /// <summary>Every event sent, oldest first.</summary>
    public static readonly List<string> Sent = new();

    public static void SendEvent(string eventName, UnityEngine.GameObject sender = null) => Sent.Add(eventName);
}

public static partial class CheatManager
{
    public static bool CanChangeEquipsAnywhere { get; set; }
}

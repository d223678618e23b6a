/*
 * Stand-in for the FollowerBrain game's player: PlayerFarming with its location, weapon, curse
 * (spells, faith ammo, a private state machine), relic and tarot cards; Health with its hearts,
 * immunities, ailments (private counters, -1 for none) and the enemy team list (an enemy joins it
 * when enabled); the managers the player effects call (equipment, trinkets, tarot deck, HUD, visual
 * effects).
 */
using Spine.Unity;
using UnityEngine;

public enum FollowerLocation { None = 0, Base = 1, Boss_4 = 2 }

public enum EquipmentType { None = 0, Helix_Fireball = 1, Spell_TentacleRitual = 2 }

public partial class PlayerFarming : MonoBehaviour
{
    public static PlayerFarming Instance;
    public static FollowerLocation Location;

    public int currentWeaponLevel;
    public EquipmentType currentWeapon;
    public EquipmentType currentCurse;
    public PlayerController playerController;
    public PlayerWeapon playerWeapon;
    public PlayerSpells playerSpells;
    public PlayerRelic playerRelic = new();
    public SkeletonAnimation Spine;
    public WeaponInfo CurrentWeaponInfo = new();
    public List<TarotCards.TarotCard> RunTrinkets = new();
    public GameObject CameraBone;

    private void Awake() => Instance = this;
}

public partial class StateMachine : MonoBehaviour
{
    public enum State { Idle, Moving, Attacking }

    public State CURRENT_STATE;
    public float LookAngle;
}

public partial class PlayerController : MonoBehaviour
{
    private StateMachine state;

    private void Awake() => state = GetComponent<StateMachine>();
}

public partial class WeaponInfo
{
    public WeaponData WeaponData = new();
}

public partial class WeaponData
{
    public string PickupAnimationKey;
}

public partial class PlayerWeapon : MonoBehaviour
{
    public void SetWeapon(EquipmentType weapon, int level)
    {
        PlayerFarming player = GetComponent<PlayerFarming>();
        player.currentWeapon = weapon;
        player.currentWeaponLevel = level;
    }
}

public partial class PlayerSpells : MonoBehaviour
{
    private StateMachine state;
    public FaithAmmo faithAmmo = new();
    public float AimAngle;
    public int SpellLevel;
    /// <summary>The spells cast, by method name, with the aim each was cast at.</summary>
    public readonly List<(string spell, float aim)> Casts = new();

    private void Awake() => state = GetComponent<StateMachine>();

    public void SetSpell(EquipmentType spell, int level)
    {
        GetComponent<PlayerFarming>().currentCurse = spell;
        SpellLevel = level;
    }

    public void Spell_EnemyBlast(GameObject player = null) => Casts.Add((nameof(Spell_EnemyBlast), AimAngle));
    public void Spell_Fireball(EquipmentType type, GameObject player = null) => Casts.Add((nameof(Spell_Fireball), AimAngle));
    public void Spell_MegaSlash(GameObject player = null) => Casts.Add((nameof(Spell_MegaSlash), AimAngle));
    public void Spell_ProjectileAOE(GameObject player = null) => Casts.Add((nameof(Spell_ProjectileAOE), AimAngle));
    public void Spell_Tentacle(GameObject player = null) => Casts.Add((nameof(Spell_Tentacle), AimAngle));
}

public partial class FaithAmmo
{
    public float Total;
    public float Ammo;

    public void UseAmmo(float amount) => Ammo -= amount;
}

public enum RelicType { None, Blessed, Damned }

public enum RelicSubType { None }

public partial class RelicData
{
    public RelicType RelicType;
}

public partial class PlayerRelic
{
    public RelicData CurrentRelic;
    public float RequiredChargeAmount;
    public float ChargedAmount;

    public void EquipRelic(RelicData relic) => CurrentRelic = relic;
    public void RemoveRelic(bool removeVisual) => CurrentRelic = null;
    public void FullyCharge() => ChargedAmount = RequiredChargeAmount;
}

public static partial class EquipmentManager
{
    public static readonly Dictionary<EquipmentType, WeaponData> Weapons = new();
    public static readonly List<RelicData> Relics = new();

    public static WeaponData GetWeaponData(EquipmentType type) => Weapons.GetValueOrDefault(type);

    public static RelicData GetRandomRelicData(bool allowDuplicates, PlayerFarming player, RelicSubType subType) =>
        Relics.Count == 0 ? null : Relics[UnityEngine.Random.Range(0, Relics.Count)];
}

public partial class Health : MonoBehaviour
{
    public enum Team { Neutral, PlayerTeam, Team2 }
    public enum AttackTypes { Melee, Heart }
    [Flags] public enum AttackFlags { None = 0, Indestructible = 1 }

    public static List<Health> team2 = new();

    public Team team;
    public bool isPlayer;
    public bool invincible;
    public float HP, totalHP, SpiritHearts, TotalSpiritHearts, BlueHearts, BlackHearts;
    public bool IsImmuneToAllStasis, PoisonImmune, IceImmune, ElectrifiedImmune, CharmImmune;
    public bool CanBePoisoned = true, CanBeIced = true, CanBeElectrified = true, CanBeCharmed = true;
    private int poisonCounter = -1, iceCounter = -1, electrifiedCounter = -1, charmCounter = -1;

    /// <summary>Raised by every hit that lands, with the attacker.</summary>
    public event Action<GameObject> OnHit;

    public bool IsAilemented => poisonCounter != -1 || iceCounter != -1 || electrifiedCounter != -1 || charmCounter != -1;

    /// <summary>An enemy that comes alive joins team2.</summary>
    private void OnEnable()
    {
        if (team == Team.Team2) team2.Add(this);
    }

    public void AddPoison(GameObject attacker, int amount) => poisonCounter = 0;
    public void ClearPoison() => poisonCounter = -1;
    public void AddIce() => iceCounter = 0;
    public void ClearIce() => iceCounter = -1;
    public void AddElectrified(GameObject attacker) => electrifiedCounter = 0;
    public void ClearElectrified() => electrifiedCounter = -1;
    public void AddCharm() => charmCounter = 0;
    public void ClearCharm() => charmCounter = -1;

    public bool DealDamage(float damage, GameObject attacker, Vector3 attackLocation, bool breakBlocking = false,
        AttackTypes attackType = AttackTypes.Melee, bool dealDamageImmediately = false, AttackFlags attackFlags = AttackFlags.None)
    {
        if (invincible) return false;
        HP = Math.Max(0f, HP - damage);
        OnHit?.Invoke(attacker);
        return true;
    }

    public void Heal(float amount) => HP = Math.Min(totalHP, HP + amount);
}

public static partial class TrinketManager
{
    public static readonly HashSet<PlayerFarming> PoisonImmunePlayers = new();

    public static bool IsPoisonImmune(PlayerFarming player) => PoisonImmunePlayers.Contains(player);
    public static void AddTrinket(TarotCards.TarotCard card, PlayerFarming player) => player.RunTrinkets.Add(card);
    public static void RemoveRandomTrinket(PlayerFarming player) => player.RunTrinkets.RemoveAt(UnityEngine.Random.Range(0, player.RunTrinkets.Count));
}

public partial class TarotCards
{
    public partial class TarotCard
    {
        public string Name;
    }

    /// <summary>The cards left to draw.</summary>
    public static readonly List<TarotCard> Deck = new();

    /// <summary>Takes a random card out of the deck; null when it is empty.</summary>
    public static TarotCard DrawRandomCard(PlayerFarming player)
    {
        if (Deck.Count == 0) return null;
        TarotCard card = Deck[UnityEngine.Random.Range(0, Deck.Count)];
        Deck.Remove(card);
        return card;
    }
}

public partial class HUD_Manager : MonoBehaviour
{
    public static HUD_Manager Instance;
    public bool Shown;

    private void Awake() => Instance = this;

    public void Show(int delay) => Shown = true;
}

public partial class BiomeConstants : MonoBehaviour
{
    public static BiomeConstants Instance;
    /// <summary>The visual effects emitted, by name.</summary>
    public readonly List<string> Emitted = new();

    private void Awake() => Instance = this;

    public void EmitHeartPickUpVFX(Vector3 position, float angle, string colour, string animation, bool playSound) => Emitted.Add(colour + " " + animation);
    public void EmitHitVFX(Vector3 position, float angle, string effect) => Emitted.Add(effect);
}

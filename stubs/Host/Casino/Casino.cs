/*
 * Stand-in for the Mirror-networked casino game's own types (global namespace) as the mod calls
 * them: the network singletons (game manager with its day timer, money manager with cash and
 * tickets, upgrade manager), the settings assets loaded from Resources, the tables (bets, limits,
 * estimated value, max-bet multiplier; roulette's bets per area), and the player's components
 * (controller and its movement settings, inventory, profile, buffs, voice effects, cosmetics).
 * Plain state: commands change the values their callers read back; no game rules.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

namespace Extensions
{
    /// <summary>A networked behaviour of which the game holds one, reachable as Instance.</summary>
    public partial class NetworkSingleton<T> : NetworkBehaviour where T : class
    {
        public static T Instance { get; set; }
    }
}

/// <summary>A money amount as a mantissa and a power of ten.</summary>
public readonly partial struct BigNumber : IEquatable<BigNumber>
{
    private readonly double m_value;

    public BigNumber(double mantissa, int exponent) => m_value = mantissa * Math.Pow(10, exponent);

    public static BigNumber Zero => default;

    public int Exponent => m_value == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(m_value)));
    public double Mantissa => m_value / Math.Pow(10, Exponent);

    public long ToLong() => (long)Math.Round(m_value);
    public string ToKeypadString() => ToLong().ToString(CultureInfo.InvariantCulture);

    public static explicit operator BigNumber(long value) => new(value, 0);
    public static BigNumber operator +(BigNumber a, BigNumber b) => new(a.m_value + b.m_value, 0);
    public static bool operator <(BigNumber a, BigNumber b) => a.m_value < b.m_value;
    public static bool operator >(BigNumber a, BigNumber b) => a.m_value > b.m_value;
    public static bool operator <(BigNumber a, long b) => a.m_value < b;
    public static bool operator >(BigNumber a, long b) => a.m_value > b;
    public static bool operator ==(BigNumber a, BigNumber b) => a.Equals(b);
    public static bool operator !=(BigNumber a, BigNumber b) => !a.Equals(b);
    public static BigNumber Min(BigNumber a, BigNumber b) => a < b ? a : b;
    public static BigNumber Max(BigNumber a, BigNumber b) => a > b ? a : b;

    public bool Equals(BigNumber other) => Math.Abs(m_value - other.m_value) < 1e-6;
    public override bool Equals(object obj) => obj is BigNumber b && Equals(b);
    public override int GetHashCode() => m_value.GetHashCode();
    public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
}

public static partial class MoneyFormatter
{
    public static string FormatWithDollar(BigNumber amount, bool shortForm) => "$" + amount;
}

public enum ChangeType { Other }

/// <summary>The shared cash and ticket balances of a run; commands run on the host.</summary>
public partial class MoneyManager : Extensions.NetworkSingleton<MoneyManager>
{
    public BigNumber balance;
    public long ticketBalance;
    public BigNumber defaultBalance;
    public long defaultTicketBalance;

    public void CmdTryChangeBalance(double mantissa, int exponent, PlayerProfile changer, ChangeType changeType) =>
        balance += new BigNumber(mantissa, exponent);

    public void CmdTryChangeTicketBalance(long amount) => ticketBalance += amount;

    public void CmdResetBalancesToDefault()
    {
        balance = defaultBalance;
        ticketBalance = defaultTicketBalance;
    }
}

/// <summary>The game's settings asset: how long a day lasts.</summary>
public partial class GameSettings : ScriptableObject
{
    public float dayDuration;
}

/// <summary>The day: the seconds gone on its timer, and the auxiliary money granted (the casino game's network singleton).</summary>
public partial class GameManager
{
    public static GameManager Instance
    {
        get => Extensions.NetworkSingleton<GameManager>.Instance;
        set => Extensions.NetworkSingleton<GameManager>.Instance = value;
    }

    public float Network_timer;
    public int auxiliaryMoneyGrants;

    /// <summary>Moves the timer on by the seconds (a negative value leaves more of the day).</summary>
    public void ServerAdjustTimer(float seconds) => Network_timer += seconds;

    public void ServerGetAuxiliaryMoney() => auxiliaryMoneyGrants++;
}

public enum PlayerUpgradeType { Insurance, BonusDraw, Stakeholder, GamblersConfidence, PercentStrength }

/// <summary>A player's run upgrades, as a new run starts them.</summary>
public partial class PlayerUpgradeData
{
    /// <summary>The values a new run starts with.</summary>
    public static readonly Dictionary<PlayerUpgradeType, float> RunStart = new();

    public Dictionary<PlayerUpgradeType, float> Upgrades = new(RunStart);
}

/// <summary>Each player's run upgrades, by Steam id.</summary>
public partial class UpgradeManager : Extensions.NetworkSingleton<UpgradeManager>
{
    public readonly Dictionary<ulong, PlayerUpgradeData> players = new();

    private PlayerUpgradeData Of(ulong steamId) => players.TryGetValue(steamId, out var data) ? data : players[steamId] = new PlayerUpgradeData();

    public float GetUpgradeData(ulong steamId, PlayerUpgradeType type) => Of(steamId).Upgrades.GetValueOrDefault(type);
    public void SetUpgradeData(ulong steamId, PlayerUpgradeType type, float value) => Of(steamId).Upgrades[type] = value;
    public void ChangeUpgradeData(ulong steamId, PlayerUpgradeType type, float delta) => SetUpgradeData(steamId, type, GetUpgradeData(steamId, type) + delta);
}

/// <summary>A casino table: its bet, limits, estimated value and max-bet multiplier.</summary>
public partial class GameBase : NetworkBehaviour
{
    internal bool canBet = true;
    internal float estimatedValue;

    public bool isPlaying;
    public bool isGoldenChipApplied;
    public Keypad Keypad;
    public BigNumber MinBet;
    public BigNumber MaxBet;
    public BigNumber currentBet;
    public double MaxBetOverrideMultiplier = 1d;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ServerSetBet(BigNumber bet) => currentBet = bet;

    public void SetEstimatedValue(float value) => estimatedValue = value;
}

/// <summary>The number pad a table takes bets from.</summary>
public partial class Keypad : MonoBehaviour { }

/// <summary>Roulette: a bet per area name, the area buttons and the total-bet text.</summary>
public partial class Roulette : GameBase
{
    internal Dictionary<string, BigNumber> _bets = new();
    internal RouletteButton[] buttons = [];
    public string totalBetText;

    private void RpcSetTotalBetText(string text) => totalBetText = text;
}

public partial class RouletteButton : MonoBehaviour
{
    public BigNumber maxBet;
    public BigNumber bet;

    public void ServerSetBets(BigNumber max, BigNumber amount)
    {
        maxBet = max;
        bet = amount;
    }
}

/// <summary>Movement values of a player (a shared asset; the local player may own a copy).</summary>
public partial class PlayerSettings : ScriptableObject
{
    public float maxSpeed;
    public float sprintMaxSpeed;
    public float crouchMaxSpeed;
    public float rollMaxSpeed;
    public float acceleration;
    public float rollAcceleration;
}

/// <summary>The casino game's player controller (a Mirror behaviour there).</summary>
public partial class PlayerController
{
    /// <summary>The shared movement asset; OnStartClient hands it to the controller.</summary>
    public PlayerSettings settings;
    private PlayerSettings _ps;
    public GameObject head;

    public PlayerSettings CurrentSettings => _ps;

    public bool isLocalPlayer => GetComponent<NetworkIdentity>()?.isLocalPlayer ?? false;

    public virtual void OnStartClient() => _ps = settings;
}

public partial class PlayerInventory : NetworkBehaviour { }

public partial class PlayerProfile : NetworkBehaviour
{
    public ulong steamId;
}

public enum PlayerBuffType { Luck, Immunity, Boring, Strength, InspiringMelody }

public partial class BuffArea
{
    public Transform Source;
    public float Range;
    public float Amount;
    public bool IsActive;
}

/// <summary>The buffs applied to a player, and the buff areas they stand in.</summary>
public partial class PlayerBuff : NetworkBehaviour
{
    public readonly List<(PlayerBuffType Type, float Amount, float Seconds)> applied = new();
    public readonly Dictionary<(PlayerBuffType, object), BuffArea> areas = new();

    public void ApplyBuff(PlayerBuffType type, float amount, float seconds) => applied.Add((type, amount, seconds));
    public void SetBuffArea(PlayerBuffType type, object source, BuffArea area) => areas[(type, source)] = area;
    public void ResetBuffArea(PlayerBuffType type, object source) => areas.Remove((type, source));
}

public partial class VoipManipulationManager
{
    public enum VoipFX { None, ChipmunkVoice, LowPitch, Radio, Drunk }
}

/// <summary>The voice effect a player speaks with and its seconds.</summary>
public partial class PlayerVoiceFX : NetworkBehaviour
{
    public VoipManipulationManager.VoipFX current;
    public float seconds;

    public void CmdStartTimedVoiceFX(VoipManipulationManager.VoipFX fx, float seconds, bool hasTimer) => RpcStartTimedVoiceFX(fx, seconds, hasTimer);

    public void RpcStartTimedVoiceFX(VoipManipulationManager.VoipFX fx, float seconds, bool hasTimer)
    {
        current = fx;
        this.seconds = seconds;
    }

    public void CmdResetVoiceFX() => current = VoipManipulationManager.VoipFX.None;
}

public enum CosmeticType { Hat, Face, Body }

/// <summary>The cosmetics of the game, by id.</summary>
public static partial class CosmeticDataManager
{
    public static readonly Dictionary<int, CosmeticType> Cosmetics = new();

    public static int[] GetValidCosmeticIdsSorted() => Cosmetics.Keys.Order().ToArray();
}

/// <summary>The cosmetics a player wears.</summary>
public partial class PlayerCustomization : NetworkBehaviour
{
    public readonly List<int> worn = new();

    public void CmdChangeCustomization(int cosmeticId, bool shouldSave)
    {
        worn.RemoveAll(id => CosmeticDataManager.Cosmetics[id] == CosmeticDataManager.Cosmetics[cosmeticId]);
        worn.Add(cosmeticId);
    }

    public void ResetCustomization() => worn.Clear();

    public void ClearCategory(CosmeticType type) => worn.RemoveAll(id => CosmeticDataManager.Cosmetics[id] == type);
}

/// <summary>The game's network manager.</summary>
public partial class CustomNetworkManager : Mirror.NetworkManager
{
    public override void OnStartServer() => base.OnStartServer();
    public override void OnStopServer() => base.OnStopServer();
    public override void OnClientConnect() => base.OnClientConnect();
}

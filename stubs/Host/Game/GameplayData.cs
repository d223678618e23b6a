/*
 * Stand-in for the slot-machine game's run data (global GameplayData) and the symbol and pattern
 * kinds it is keyed by: one Instance holds the run's values; the static Get/Add/Set calls read and
 * change them.
 */
using System.Numerics;

public partial class GameplayData
{
    public static GameplayData Instance = new();

    public BigInteger coins;
    public BigInteger debt;
    public BigInteger depositedCoins;
    public int cloverTickets;
    public int spinsLeft;
    /// <summary>In whole points, the unit InterestRateAdd steps.</summary>
    public float interestRate;
    public int allSymbolsMultiplier;
    public int allPatternsMultiplier;
    public readonly Dictionary<SymbolScript.Kind, float> symbolChance = new();
    public readonly Dictionary<SymbolScript.Kind, int> symbolCoinsValueExtra = new();
    public readonly Dictionary<PatternScript.Kind, double> patternValueExtra = new();
    public float _666Chance;
    public int maxEquippablePowerups;

    public static BigInteger CoinsGet() => Instance.coins;
    public static void CoinsAdd(BigInteger n) => Instance.coins += n;

    public static BigInteger DebtGet() => Instance.debt;

    public static BigInteger DepositGet() => Instance.depositedCoins;
    public static void DepositAdd(BigInteger n) => Instance.depositedCoins += n;
    public static void DepositSet(BigInteger n) => Instance.depositedCoins = n;

    public static int CloverTicketsGet() => Instance.cloverTickets;
    public static void CloverTicketsAdd(int n, bool option = true) => Instance.cloverTickets += n;

    public static int SpinsLeftGet() => Instance.spinsLeft;
    public static void SpinsLeftAdd(int n) => Instance.spinsLeft += n;

    public static float InterestRateGet() => Instance.interestRate;
    public static void InterestRateAdd(float n) => Instance.interestRate += n;

    public static int AllSymbolsMultiplierGet() => Instance.allSymbolsMultiplier;
    public static void AllSymbolsMultiplierAdd(int n) => Instance.allSymbolsMultiplier += n;

    public static int AllPatternsMultiplierGet() => Instance.allPatternsMultiplier;
    public static void AllPatternsMultiplierAdd(int n) => Instance.allPatternsMultiplier += n;

    public static float Symbol_Chance_Get(SymbolScript.Kind kind) => Instance.symbolChance.GetValueOrDefault(kind);
    public static void Symbol_Chance_Add(SymbolScript.Kind kind, float n) => Instance.symbolChance[kind] = Symbol_Chance_Get(kind) + n;

    public static int Symbol_CoinsValueExtra_Get(SymbolScript.Kind kind) => Instance.symbolCoinsValueExtra.GetValueOrDefault(kind);
    public static void Symbol_CoinsValueExtra_Add(SymbolScript.Kind kind, int n) => Instance.symbolCoinsValueExtra[kind] = Symbol_CoinsValueExtra_Get(kind) + n;

    public static double Pattern_ValueExtra_Get(PatternScript.Kind kind) => Instance.patternValueExtra.GetValueOrDefault(kind);
    public static void Pattern_ValueExtra_Add(PatternScript.Kind kind, double n) => Instance.patternValueExtra[kind] = Pattern_ValueExtra_Get(kind) + n;

    public static int MaxEquippablePowerupsGet() => Instance.maxEquippablePowerups;
}

public partial class SymbolScript
{
    public enum Kind { Undefined, Lemon, Cherry, Clover, Bell, Diamond, Coins, Seven }
}

public partial class PatternScript
{
    public enum Kind { Error, Horizontal, HorLarge, HorXL, Vertical, Diagonal, Above, Below, Downward, Upward, AllCorners, Jackpot }
}

/*
 * Sends the slot-game effect codes through fx.App and checks GameplayData values and the
 * PowerupScript lists, both the changes that succeed and the Retry refusals at floors and
 * ceilings. The constructor reloads the slots world and clears the captured labels before each
 * test, so values such as 6 clover tickets and 5 spins start fresh. All sends a whole batch at
 * once and waits until every request has answered with one status; with concurrent codes, one that
 * moved the wrong kind shows up as a wrong value. Successful codes add a label whose text names
 * the viewer and the change, and refusals add none.
 */
using System.Numerics;
using ConnectorLib.JSON;

namespace PriroTia.Tests;

/// <summary>The GameplayData / PowerupScript family through the running mod: coins and debt, clover tickets and spins, odds and multipliers, charms, and the on-screen message; then the floors and refusals they rest on.</summary>
[Collection("mod")]
public class SlotsTests
{
    /// <summary>
    /// Lower-case names used as the suffix of the per-symbol codes.
    /// </summary>
    private static readonly string[] s_symbols = ["lemon", "cherry", "clover", "bell", "diamond", "coins", "seven"];
    /// <summary>
    /// Pattern suffixes; each is mapped to its kind in s_patternKinds.
    /// </summary>
    private static readonly string[] s_patterns = ["hor", "horl", "horxl", "vert", "diag", "zig", "zag", "above", "below", "eye", "jackpot"];

    private readonly ModFixture fx;

    private static GameplayData Data => GameplayData.Instance;

    /// <summary>Each test starts from the loaded run with no label on screen.</summary>
    public SlotsTests(ModFixture fx)
    {
        this.fx = fx;
        StandIn.World.LoadSlots();
        Harmony.Patches.labels.Clear();
    }

    private void Ok(string code) => fx.App.WaitForEffect(fx.App.Send(code), "Success");

    private void Refused(string code) => fx.App.WaitForEffect(fx.App.Send(code), "Retry");

    /// <summary>Sends the codes at once and waits until each has answered with the status.</summary>
    private void All(string status, IEnumerable<string> codes)
    {
        // Every code is sent before any waiting, so the batch runs concurrently.
        uint[] ids = codes.Select(code => fx.App.Send(code)).ToArray();
        var seen = new HashSet<uint>();
        // A reply counts only if it has the status and one of the batch ids; seen.Add ignores
        // repeated replies for the same id, and the wait ends when every id has been seen once.
        fx.App.WaitFor(m => (string)m["status"] == status && ids.Contains((uint)m["id"]) && seen.Add((uint)m["id"]) && seen.Count == ids.Length);
    }

    /// <summary>
    /// Capitalises the suffix to parse the kind, e.g. "cherry" → "Cherry".
    /// </summary>
    private static SymbolScript.Kind Symbol(string name) => Enum.Parse<SymbolScript.Kind>(name == "coins" ? "Coins" : char.ToUpper(name[0]) + name[1..]);

    /// <summary>
    /// zig and zag map to Downward and Upward, and eye maps to AllCorners.
    /// </summary>
    private static readonly Dictionary<string, PatternScript.Kind> s_patternKinds = new()
    {
        ["hor"] = PatternScript.Kind.Horizontal, ["horl"] = PatternScript.Kind.HorLarge, ["horxl"] = PatternScript.Kind.HorXL,
        ["vert"] = PatternScript.Kind.Vertical, ["diag"] = PatternScript.Kind.Diagonal, ["zig"] = PatternScript.Kind.Downward,
        ["zag"] = PatternScript.Kind.Upward, ["above"] = PatternScript.Kind.Above, ["below"] = PatternScript.Kind.Below,
        ["eye"] = PatternScript.Kind.AllCorners, ["jackpot"] = PatternScript.Kind.Jackpot,
    };

    [Fact]
    public void CoinsAndDebtChangeInBigInteger()
    {
        // 10^30 is far beyond the range of long, so the arithmetic below exercises BigInteger.
        BigInteger big = BigInteger.Pow(10, 30);
        Data.coins = big;
        Ok("givecoins100");
        Ok("givecoins1000");
        Assert.Equal(big + 1100, Data.coins);
        Ok("givecoins50per");
        // The 50per give adds half: (10^30 + 1100) × 3 / 2.
        Assert.Equal((big + 1100) * 3 / 2, Data.coins);
        Ok("takecoins50per");
        Ok("takecoins100");
        Ok("takecoins1000");
        Assert.Equal("<color=#FF6B6B>tester</color> <color=#FFFFFF>took 1000 coins!</color>", Harmony.Patches.labels[^1].text);
        BigInteger half = (big + 1100) * 3 / 2;
        // The 50per take removes half by integer division, then 100 and 1000 come off.
        Assert.Equal(half - half / 2 - 1100, Data.coins);

        // takedebt25 leaves 100 in deposits; givedebt25 then adds 100 and givedebt100 adds 400,
        // giving 600.
        Ok("takedebt25");
        Assert.Equal(100, Data.depositedCoins);
        Ok("givedebt25");
        Ok("givedebt100");
        Assert.Equal(100 + 100 + 400, Data.depositedCoins);
        Ok("takedebt100");
        Assert.Equal(0, Data.depositedCoins);
        // takedebt100 empties the deposits, and the debt is asserted at 400.
        Assert.Equal(400, Data.debt);
    }

    [Fact]
    public void CoinAndDepositTakesRetryWhenShort()
    {
        Data.coins = 99;
        // At 99 coins, takecoins100 and both 50per codes are refused.
        Refused("takecoins100");
        Refused("givecoins50per");
        Refused("takecoins50per");
        Data.coins = 999;
        // At 999 coins, taking 1000 is refused and the coins stay 999.
        Refused("takecoins1000");
        Assert.Equal(999, Data.coins);
        Data.depositedCoins = 99;
        Refused("takedebt25");
        Assert.Equal(99, Data.depositedCoins);
        Data.depositedCoins = 0;
        Refused("takedebt100");
        // None of the refusals above leaves a label.
        Assert.Empty(Harmony.Patches.labels);
    }

    [Fact]
    public void CloverTicketsAndSpinsChange()
    {
        Ok("giveclover");
        Ok("giveclover5");
        // The loaded run starts with 6 tickets; giveclover adds 1 and giveclover5 adds 5.
        Assert.Equal(6 + 6, Data.cloverTickets);
        Ok("takeclover");
        Ok("takeclover5");
        Assert.Equal(6, Data.cloverTickets);
        Ok("spinsup");
        // Spins start at 5; spinsup adds one and spinsdown removes it.
        Assert.Equal(6, Data.spinsLeft);
        Ok("spinsdown");
        Assert.Equal(5, Data.spinsLeft);
    }

    [Fact]
    public void TicketsAndSpinsRefuseAtTheirFloors()
    {
        // Taking 5 tickets needs at least 5, and taking 1 needs at least 1.
        Data.cloverTickets = 4;
        Refused("takeclover5");
        Data.cloverTickets = 0;
        Refused("takeclover");
        // spinsup is refused at 0 spins and spinsdown at 2 spins.
        Data.spinsLeft = 0;
        Refused("spinsup");
        Data.spinsLeft = 2;
        Refused("spinsdown");
        Assert.Equal(0, Data.cloverTickets);
        Assert.Equal(2, Data.spinsLeft);
    }

    /// <summary>Sent at once, each up code must have moved its own kind by one step (two codes on one kind would show as two steps and none).</summary>
    [Fact]
    public void OddsAndMultipliersEachChangeTheirOwnKind()
    {
        All("Success", s_symbols.SelectMany(s => new[] { "symbolchanceup_" + s, "symbolbonusup_" + s })
            .Concat(s_patterns.Select(p => "patternmultup_" + p))
            .Concat(["symbolmultup", "patternmultup", "sixsixsixup", "interestup"]));
        foreach (string s in s_symbols)
        {
            // One up step moves symbol chance 2 → 2.75 and coin bonus 10 → 15.
            Assert.Equal(2.75f, Data.symbolChance[Symbol(s)]);
            Assert.Equal(15, Data.symbolCoinsValueExtra[Symbol(s)]);
        }
        foreach (string p in s_patterns) Assert.Equal(1.5, Data.patternValueExtra[s_patternKinds[p]]);
        // The Error kind has no code and stays at 1.0, showing that only the named pattern kinds
        // moved.
        Assert.Equal(1.0, Data.patternValueExtra[PatternScript.Kind.Error]);
        // The multipliers go 3 → 4, interest 5 → 6, and the 666 chance 0.1 → 0.105, compared to
        // four decimal places.
        Assert.Equal((4, 4, 6f), (Data.allSymbolsMultiplier, Data.allPatternsMultiplier, Data.interestRate));
        Assert.Equal(0.105, Data._666Chance, 4);

        // The down codes undo each step exactly, back to the starting values.
        All("Success", s_symbols.SelectMany(s => new[] { "symbolchancedown_" + s, "symbolbonusdown_" + s })
            .Concat(s_patterns.Select(p => "patternmultdown_" + p))
            .Concat(["symbolmultdown", "patternmultdown", "sixsixsixdown", "interestdown"]));
        Assert.All(s_symbols, s => Assert.Equal((2f, 10), (Data.symbolChance[Symbol(s)], Data.symbolCoinsValueExtra[Symbol(s)])));
        Assert.All(s_patterns, p => Assert.Equal(1.0, Data.patternValueExtra[s_patternKinds[p]]));
        Assert.Equal((3, 3, 5f), (Data.allSymbolsMultiplier, Data.allPatternsMultiplier, Data.interestRate));
        Assert.Equal(0.1, Data._666Chance, 4);
    }

    [Fact]
    public void OddsAndMultipliersRefuseAtTheirFloors()
    {
        Data.symbolChance[SymbolScript.Kind.Bell] = 0.5f;
        Data.symbolCoinsValueExtra[SymbolScript.Kind.Seven] = 4;
        Data.patternValueExtra[PatternScript.Kind.Jackpot] = 0.25;
        Data.allSymbolsMultiplier = Data.allPatternsMultiplier = 1;
        Data._666Chance = 0;
        Data.interestRate = 0;
        // Each value is set just below the point where its down step is allowed, so the whole
        // batch is refused.
        All("Retry", ["symbolchancedown_bell", "symbolbonusdown_seven", "patternmultdown_jackpot", "symbolmultdown", "patternmultdown", "sixsixsixdown", "interestdown"]);
        // At a 666 chance of 0.5 the up step is refused as well.
        Data._666Chance = 0.5f;
        Refused("sixsixsixup");
        // Every refused value is left exactly as it was set.
        Assert.Equal((0.5f, 4, 0.25, 1, 1, 0.5f, 0f),
            (Data.symbolChance[SymbolScript.Kind.Bell], Data.symbolCoinsValueExtra[SymbolScript.Kind.Seven], Data.patternValueExtra[PatternScript.Kind.Jackpot],
             Data.allSymbolsMultiplier, Data.allPatternsMultiplier, Data._666Chance, Data.interestRate));
    }

    /// <summary>With the row full, each give drawers one equipped charm and equips an unbought non-Stat charm of its rarity.</summary>
    [Fact]
    public void CharmsAreGivenTakenAndUnequipped()
    {
        var given = new Dictionary<string, PowerupScript.Rarity[]>
        {
            ["givecommon"] = [PowerupScript.Rarity.Common],
            ["giveuncommon"] = [PowerupScript.Rarity.Uncommon],
            ["giverare"] = [PowerupScript.Rarity.Rare, PowerupScript.Rarity.MildlyRare],
            ["giveveryrare"] = [PowerupScript.Rarity.VeryRare, PowerupScript.Rarity.Legendary],
        };
        // rare may give Rare or MildlyRare, and veryrare may give VeryRare or Legendary.
        foreach ((string code, PowerupScript.Rarity[] rarities) in given)
        {
            int drawer = PowerupScript.list_Drawer.Count;
            Ok(code);
            PowerupScript charm = PowerupScript.list_EquippedNormal[^1];
            Assert.Contains(charm.rarity, rarities);
            Assert.Equal(PowerupCategory.Other, charm.category);
            Assert.DoesNotContain(charm, PowerupScript.list_NotBought);
            Assert.Equal(4, PowerupScript.list_EquippedNormal.Count);
            Assert.Equal(drawer + 1, PowerupScript.list_Drawer.Count);
        }
        // Each give refreshes the charm placement once, so four gives make four calls.
        Assert.Equal(4, PowerupScript.refreshPlacementAllCalls);

        // takecharm throws one charm away and unequip moves one to the drawer, leaving 2 equipped
        // and 5 in the drawer; each adds one refresh, for 6.
        Ok("takecharm");
        Assert.Single(PowerupScript.list_ThrownAway);
        Ok("unequip");
        Assert.Equal(5, PowerupScript.list_Drawer.Count);
        Assert.Equal(2, PowerupScript.list_EquippedNormal.Count);
        Assert.Equal(6, PowerupScript.refreshPlacementAllCalls);
    }

    [Fact]
    public void CharmsRefuseWithOnlyStatCharmsLeftOrAnEmptyRow()
    {
        // With only Stat charms left unbought, no give can find a charm.
        PowerupScript.list_NotBought.RemoveAll(p => p.category != PowerupCategory.Stat);
        All("Retry", ["givecommon", "giveuncommon", "giverare", "giveveryrare"]);
        PowerupScript.list_EquippedNormal.Clear();
        Refused("takecharm");
        Refused("unequip");
        // The refusals neither refresh the placement nor put anything in the drawer.
        Assert.Equal(0, PowerupScript.refreshPlacementAllCalls);
        Assert.Empty(PowerupScript.list_Drawer);
    }

    [Fact]
    public void ASuccessShowsItsTextWithTheViewerAndARefusalNone()
    {
        Ok("givecoins100");
        // The label colours the viewer name and the message separately.
        Assert.Equal("<color=#FF6B6B>tester</color> <color=#FFFFFF>gave you 100 coins!</color>", Assert.Single(Harmony.Patches.labels).text);
        Data.cloverTickets = 0;
        Refused("takeclover");
        Assert.Single(Harmony.Patches.labels);
        // A request written directly with only an id and a code shows "PriroTia" where the viewer
        // name would be.
        fx.App.Write(new EffectRequest { id = 4711, code = "patternmultup_zig" });
        fx.App.WaitForEffect(4711, "Success");
        Assert.Equal("<color=#FF6B6B>PriroTia</color> <color=#FFFFFF>increased the value of zig!</color>", Harmony.Patches.labels[^1].text);
    }
}

/*
 * Drives the running mod through fx.App and then reads the game state directly: colonist amounts
 * and attributes, grid cells, chores, buildings and research. Run sends an effect code and waits
 * for the reply carrying the same id and a status of "Success", "Retry" or "Failure". SetAll and
 * All map values to colonists by their position in the live list, and Changes combines them into
 * one before/after check. Every fact except the patch check reloads the colony first, so effects
 * never carry over between facts. KModStartTests starts the example program as a separate process
 * and talks to it over an AppSocket.
 */
using Klei.AI;
using UnityEngine;

namespace PriroTia.Tests;

/// <summary>
/// The Klei/KMod family's effects through the running mod, each on a freshly loaded colony: three
/// colonists (Ada, Bo, Cy), open oxygen cells above a rock floor with a pool of water at the right
/// end, the cursor over the open cells.
/// </summary>
[Collection("mod")]
public class KleiTests(ModFixture fx)
{
    /// <summary>
    /// The list is live: killed colonists leave it and spawned ones join it, so an index can point
    /// at a different colonist partway through a fact.
    /// </summary>
    private static List<MinionIdentity> Colonists => Components.LiveMinionIdentities.Items;
    private static Database.Amounts Amounts => Db.Get().Amounts;
    /// <summary>
    /// Row-major cell index. For example, Cell(5, 2) is 2 * KLEI_WIDTH + 5, and the last cell of
    /// one row is followed directly by the first cell of the next.
    /// </summary>
    private static int Cell(int x, int y) => y * StandIn.World.KLEI_WIDTH + x;
    /// <summary>
    /// Moving GameCursor.position changes this value, which is how the grid facts aim their codes.
    /// </summary>
    private static int CursorCell => Grid.PosToCell(GameCursor.position);

    private static AmountInstance Of(MinionIdentity minion, Amount amount) => amount.Lookup(minion.gameObject);

    /// <summary>
    /// The value at index i goes to Colonists[i]. Colonists past the end of values are left as they
    /// are, and extra values would index past the list.
    /// </summary>
    private static void SetAll(Amount amount, params float[] values)
    {
        for (int i = 0; i < values.Length; i++) Of(Colonists[i], amount).SetValue(values[i]);
    }

    /// <summary>
    /// Uses the same colonist order as SetAll, so the arrays line up element by element.
    /// </summary>
    private static float[] All(Amount amount) => Colonists.Select(m => Of(m, amount).value).ToArray();

    private static void Until(Func<bool> done)
    {
        // Runs the engine in real time with a limit of 300. A timeout does not throw here, so the
        // assert that follows is what turns a timeout into a failure.
        StandIn.Engine.RunUntil(done, 300, realTime: true);
        Assert.True(done());
    }

    /// <summary>Sends the code and answers with the status the mod sent back for it.</summary>
    private string Run(string code)
    {
        uint id = fx.App.Send(code);
        // Other messages, and replies for other ids or without a status, are skipped until the
        // matching status arrives.
        return (string)fx.App.WaitFor(m => (uint?)m["id"] == id && m["status"] != null)["status"];
    }

    /// <summary>Sets the colonists' amount, runs the code and checks the amounts it leaves.</summary>
    private void Changes(string code, Amount amount, float[] before, float[] after)
    {
        // The amounts are set before the code runs so the effect sees them, and the result is
        // compared element by element with exact floats.
        SetAll(amount, before);
        Assert.Equal("Success", Run(code));
        Assert.Equal(after, All(amount));
    }

    [Fact]
    public void AmountCodesChangeOnlyColonistsThatCanStillMoveSo()
    {
        StandIn.World.LoadKlei();
        // Only the colonist at 100 is skipped. The one at 95 still rises to 105, so a colonist can
        // take the change as long as it starts below 100.
        Changes("bladderup_all_10", Amounts.Bladder, [95, 100, 50], [105, 100, 60]);
        // One at random: in each case only one colonist can still move that way.
        Changes("breathdown_one_15", Amounts.Breath, [0, 40, 0], [0, 25, 0]);
        // Only the third colonist moves, from 1000000 to 2000000, so the code's 1000 stands for
        // 1000000 in the amount.
        Changes("caloriesup_one_1000", Amounts.Calories, [4000000, 4000000, 1000000], [4000000, 4000000, 2000000]);
        Changes("staminaup_one_10", Amounts.Stamina, [50, 100, 100], [60, 100, 100]);
        Changes("stressup_one_5", Amounts.Stress, [100, 100, 20], [100, 100, 25]);
        // Bo at 37 drops to 35, while the two at 30 are left alone.
        Changes("tempdown_one_2", Amounts.Temperature, [30, 37, 30], [30, 35, 30]);
    }

    [Fact]
    public void AmountsRetryWhenNoColonistCanMoveSoAndCaloriesStopAtTheFloor()
    {
        StandIn.World.LoadKlei();
        SetAll(Amounts.Stress, 0, 0, 0);
        // With every stress value at 0 nothing can go down, so the code is retried instead of
        // succeeding with no change.
        Assert.Equal("Retry", Run("stressdown_all_5"));
        SetAll(Amounts.Temperature, 44, 50, 44);
        // No colonist can go up from these temperatures, so "tempup" is retried.
        Assert.Equal("Retry", Run("tempup_one_1"));
        // 200 becomes 200000 in the amount. 600000 stops at 500000 instead of 400000, 500000 does
        // not move, and 3000000 falls the full amount to 2800000.
        Changes("caloriesdown_all_200", Amounts.Calories, [500000, 600000, 3000000], [500000, 500000, 2800000]);
        // A code with no number is a Failure, not a Retry.
        Assert.Equal("Failure", Run("bladderup_all"));
    }

    [Fact]
    public void AttributeCodesRaiseOrLowerOneColonistWithinZeroToTwenty()
    {
        StandIn.World.LoadKlei();
        AttributeInstance Attr(MinionIdentity m, string id) => m.GetComponent<MinionModifiers>().attributes.Get(id);
        Assert.Equal("Success", Run("Digging_up"));
        // Totals are sorted because the colonist that is raised is picked at random. Exactly one
        // goes from 5 to 6.
        Assert.Equal([5f, 5f, 6f], Colonists.Select(m => Attr(m, "Digging").GetTotalValue()).Order());
        Assert.Equal(5f, Attr(Colonists[0], "Digging").GetBaseValue());
        // The message uses "Excavation" for the Digging attribute.
        Assert.Equal("Excavation increased", ScreenMessages.Shown[^1].title);
        Assert.Equal("Success", Run("Ranching_down"));
        Assert.Equal([4f, 5f, 5f], Colonists.Select(m => Attr(m, "Ranching").GetTotalValue()).Order());

        // With every colonist at 20 none can go higher, so "up" is retried. Setting every colonist
        // to 0 does the same for "down".
        foreach (MinionIdentity m in Colonists) Attr(m, "Construction").Attribute.BaseValue = 20;
        Assert.Equal("Retry", Run("Construction_up"));
        foreach (MinionIdentity m in Colonists) Attr(m, "Art").Attribute.BaseValue = 0;
        Assert.Equal("Retry", Run("Art_down"));
    }

    [Fact]
    public void ColonistsAreKilledButNeverTheLastAndArriveOrSpawn()
    {
        StandIn.World.LoadKlei();
        MinionIdentity[] before = Colonists.ToArray();
        Assert.Equal("Success", Run("kill"));
        Assert.Equal("Success", Run("kill"));
        // The third kill is refused so that the last colonist stays alive.
        Assert.Equal("Retry", Run("kill"));
        Assert.Single(Colonists);
        // before still holds the removed colonists, so their Health can be read after they have
        // left the live list.
        Assert.Equal(2, before.Count(m => m.GetComponent<Health>().dead));

        Assert.Equal("Success", Run("spawn_arrive"));
        // "spawn_arrive" zeroes the immigration timer. A second call while it is still 0 is
        // retried.
        Assert.Equal(0f, Immigration.Instance.timeBeforeSpawn);
        Assert.Equal("Retry", Run("spawn_arrive"));

        Assert.Equal("Success", Run("spawn_self"));
        // The spawn happens over frames, so the test waits for a colonist named after the viewer.
        // A second "spawn_self" is retried while that colonist exists.
        Until(() => Colonists.Any(m => m.GetProperName() == "tester"));
        Assert.Equal("Retry", Run("spawn_self"));
        Assert.Equal("Success", Run("spawn_dupe"));
        // One survivor plus "tester" plus the dupe makes three, and the newest colonist is last in
        // the list.
        Until(() => Colonists.Count == 3);
        MinionIdentity dupe = Colonists[^1];
        Assert.Equal(Components.Telepads.Items[0].transform.position, dupe.transform.position);
        // The dupe has its own stress instance rather than sharing Colonists[1]'s.
        Assert.NotSame(Of(Colonists[1], Amounts.Stress), Of(dupe, Amounts.Stress));
        Assert.Equal($"tester spawned {dupe.GetProperName()}", ScreenMessages.Shown[^1].text);
    }

    [Fact]
    public void GridCodesFillAndEmptyTheCellsByTheCursorAndSpawnThere()
    {
        StandIn.World.LoadKlei();
        int cursor = CursorCell;
        Assert.Equal("Success", Run("gas_helium"));
        int[] helium = Enumerable.Range(0, Grid.CellCount).Where(c => Grid.Element[c].name == "HELIUM").ToArray();
        // Thirteen cells turn to helium, the cursor cell among them, each holding mass 2.
        Assert.Equal(13, helium.Length);
        Assert.Contains(cursor, helium);
        Assert.All(helium, c => Assert.Equal(2f, Grid.Mass[c]));
        Assert.Equal("Success", Run("gas_sponge"));
        // "gas_sponge" leaves 0.05 in each of those cells, checked within a tolerance of 0.0001.
        Assert.All(helium, c => Assert.Equal(0.05f, Grid.Mass[c], 0.0001f));
        Assert.Equal("Success", Run("flood_magma"));
        Assert.Equal("MAGMA", Grid.Element[cursor].name);

        Assert.Equal("Success", Run("spawnitem_Crate"));
        // Each spawned object is placed at the cursor cell's position, converted back with
        // CellToPos.
        Assert.Equal(Grid.CellToPos(cursor), UnityEngine.Object.FindObjectsOfType<GameObject>().Last(g => g.name == "Crate").transform.position);
        Assert.Equal("Success", Run("spawn_Critter"));
        Assert.Equal(Grid.CellToPos(cursor), UnityEngine.Object.FindObjectsOfType<GameObject>().Last(g => g.name == "Critter").transform.position);
        Assert.Equal("Success", Run("spawnore_COPPER"));
        PrimaryElement ore = UnityEngine.Object.FindObjectsOfType<PrimaryElement>().Last(p => p.gameObject.activeSelf);
        // Compares element, mass and position in one tuple: copper, 100, cursor cell.
        Assert.Equal((SimHashes.Copper, 100f, Grid.CellToPos(cursor)), (ore.ElementID, ore.Mass, ore.transform.position));

        // The pool: water in the rightmost four columns, two rows deep.
        GameCursor.position = new Vector3(StandIn.World.KLEI_WIDTH - 2.5f, 2.5f, 0);
        Assert.Equal("Success", Run("sponge_water"));
        // Aimed at the pool, "sponge_water" leaves no liquid water cell anywhere on the grid.
        Assert.DoesNotContain(Enumerable.Range(0, Grid.CellCount), c => Grid.IsLiquid(c) && Grid.Element[c].name == "WATER");
    }

    [Fact]
    public void CellSearchSkipsWallsAndFloodStopsAtStepsAndSolids()
    {
        StandIn.World.LoadKlei();
        // The cursor over the rock floor: the nearest open cell is just above it.
        GameCursor.position = new Vector3(5.5f, 0.5f, 0);
        // The cursor is in Cell(5, 0). Rows 0 and 1 are rock, so within a radius of 4 the search
        // finds Cell(5, 2).
        Assert.Equal(Cell(5, 2), PriroTiaMod.SearchCell(CursorCell, 4, PriroTiaMod.IsEmpty));
        // Within a radius of 1 from Cell(5, 0) there is no open cell, so the result is -1.
        Assert.Equal(-1, PriroTiaMod.SearchCell(Cell(5, 0), 1, PriroTiaMod.IsEmpty));
        List<int> flood = PriroTiaMod.FloodCell(Cell(0, 2), 2, PriroTiaMod.IsEmpty);
        // From the left edge with a limit of 2 steps, the flood reaches 1 + 2 + 3 = 6 cells.
        // Nothing exists left of column 0, and row 1 is rock.
        Assert.Equal(new[] { Cell(0, 2), Cell(1, 2), Cell(0, 3), Cell(2, 2), Cell(1, 3), Cell(0, 4) }.Order(), flood.Order());
        // A start cell that fails the predicate yields an empty list.
        Assert.Empty(PriroTiaMod.FloodCell(Cell(0, 1), 2, PriroTiaMod.IsEmpty));
        // The last cell of a row is not joined to the first of the next.
        int rowEnd = Cell(StandIn.World.KLEI_WIDTH - 1, 2);
        // rowEnd + 1 is Cell(0, 3) and passes the predicate, but it is not a neighbour, so only
        // rowEnd is returned.
        Assert.Equal([rowEnd], PriroTiaMod.FloodCell(rowEnd, 1, c => c == rowEnd || c == rowEnd + 1));

        Assert.Equal("Success", Run("gas_oxygen"));
        // With the cursor on the floor, the oxygen goes into the open cell above, and the rock
        // under it is untouched.
        Assert.Equal(2f, Grid.Mass[Cell(5, 2)]);
        Assert.Equal("ROCK", Grid.Element[Cell(5, 1)].name);
        GameCursor.position = new Vector3(-3, 5, 0);
        // A cursor off the grid gives Retry, as does a spot with no water nearby for
        // "sponge_water". Unknown element names give Failure instead.
        Assert.Equal("Retry", Run("gas_oxygen"));
        GameCursor.position = new Vector3(2.5f, 8.5f, 0);
        Assert.Equal("Retry", Run("sponge_water"));
        Assert.Equal("Failure", Run("gas_argon"));
        Assert.Equal("Failure", Run("flood_lava"));
        Assert.Equal("Failure", Run("spawnore_UNOBTAINIUM"));
    }

    [Fact]
    public void MessCodesQueueChoresAndMopTakesTheSpills()
    {
        StandIn.World.LoadKlei();
        Assert.Equal("Success", Run("pee_one"));
        // Exactly one colonist gets a single chore, a PeeChore, and its bladder monitor moves to
        // "urgentwant".
        MinionIdentity peeing = Assert.Single(Colonists, m => m.GetComponent<ChoreProvider>().chores.Count == 1);
        Assert.IsType<PeeChore>(peeing.GetComponent<ChoreProvider>().chores[0]);
        Assert.Equal("urgentwant", peeing.GetSMI<BladderMonitor.Instance>().currentState.name);
        Assert.Equal("Success", Run("vomit_all"));
        // Single demands exactly one VomitChore per colonist, and each one targets its own
        // colonist.
        Assert.All(Colonists, m => Assert.Same(m, m.GetComponent<ChoreProvider>().chores.OfType<VomitChore>().Single().target));

        Assert.Equal("Success", Run("mop_all"));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Moppable>());
        // Once every Moppable is gone, another mop has nothing to take and is retried.
        Assert.Equal("Retry", Run("mop_all"));
    }

    [Fact]
    public void BuildingCodesChargeBatteriesSoilToiletsAndBreakAndRepairBuildings()
    {
        StandIn.World.LoadKlei();
        float[] Joules() => Components.Batteries.Items.Select(b => b.JoulesAvailable).ToArray();
        Components.Batteries.Items[0].joules = 19000;
        Assert.Equal("Success", Run("building_battery_charge"));
        // The first battery stops at 20000 even though it started at 19000, and the second reads
        // 5000.
        Assert.Equal([20000f, 5000f], Joules());
        Assert.Equal("Success", Run("building_battery_fullcharge"));
        Assert.Equal("Success", Run("building_battery_deplete"));
        // After a full charge, "deplete" leaves 15000 in each battery.
        Assert.Equal([15000f, 15000f], Joules());
        Assert.Equal("Success", Run("building_battery_fulldeplete"));
        Assert.Equal([0f, 0f], Joules());

        Toilet toilet = Components.Toilets.Items[0];
        Assert.Equal("Success", Run("building_toilet_dirty"));
        Assert.Equal(100, toilet.flushesUsed);
        Assert.Equal("Success", Run("building_toilet_clean"));
        Assert.Equal(0, toilet.flushesUsed);

        // Sorted because "break" and "repair" pick a single bed.
        int[] Beds() => Components.NormalBeds.Items.Select(b => b.GetComponent<BuildingHP>().HitPoints).Order().ToArray();
        Assert.Equal("Success", Run("building_bed_break"));
        Assert.Equal([0, 100], Beds());
        Assert.Equal("Success", Run("building_bed_breakall"));
        Assert.Equal([0, 0], Beds());
        // With both beds at 0 nothing is left to break, and with both at 100 nothing is left to
        // repair.
        Assert.Equal("Retry", Run("building_bed_break"));
        Assert.Equal("Success", Run("building_bed_repair"));
        Assert.Equal([0, 100], Beds());
        Assert.Equal("Success", Run("building_bed_repairall"));
        Assert.Equal([100, 100], Beds());
        Assert.Equal("Retry", Run("building_bed_repair"));

        // Taken before the break so the same set of objects is checked afterwards.
        BuildingHP[] all = UnityEngine.Object.FindObjectsOfType<BuildingHP>();
        Assert.Equal("Success", Run("building_any_break"));
        BuildingHP broken = Assert.Single(all, hp => hp.HitPoints == 0);
        // The break is recorded as damage from "Comet".
        Assert.Equal("Comet", broken.lastDamage.source);
        Assert.Equal("Success", Run("building_any_repair"));
        Assert.All(all, hp => Assert.Equal(100, hp.HitPoints));
    }

    [Fact]
    public void ResearchCodesMoveTheActiveResearchWithinItsCosts()
    {
        StandIn.World.LoadKlei();
        TechInstance tech = Research.Instance.GetActiveResearch();
        // This holds the live dictionary, so later reads see what the codes change.
        Dictionary<string, float> points = tech.progressInventory.PointsByTypeID;
        Assert.Equal("Success", Run("research_plus"));
        // One "plus" adds 12.5 basic and 25 advanced. Two "minus" stop at 0, and five "plus" stop
        // at 50 and 100 instead of reaching 62.5 and 125.
        Assert.Equal((12.5f, 25f), (points["basic"], points["advanced"]));
        Assert.Equal("Success", Run("research_minus"));
        Assert.Equal("Success", Run("research_minus"));
        Assert.Equal((0f, 0f), (points["basic"], points["advanced"]));
        for (int i = 0; i < 5; i++) Assert.Equal("Success", Run("research_plus"));
        Assert.Equal((50f, 100f), (points["basic"], points["advanced"]));
        Assert.Equal("Success", Run("research_reset"));
        Assert.Equal((0f, 0f), (points["basic"], points["advanced"]));
        // "research_reset" sends ResearchPointsChanged.
        Assert.Contains(GameHashes.ResearchPointsChanged, Research.Instance.notified);

        Assert.Equal("Success", Run("research_complete"));
        Assert.True(tech.complete);
        // Once the tech is complete, "plus" is retried.
        Assert.Equal("Retry", Run("research_plus"));
    }

    [Fact]
    public void MessagesShowTitleTextSignedAmountAndPlace()
    {
        StandIn.World.LoadKlei();
        SetAll(Amounts.Stress, 100, 10, 100);
        Assert.Equal("Success", Run("stressup_one_5"));
        // Only Bo at 10 can rise. The message names Bo, carries the amount as -5 and is placed at
        // Bo's position.
        Assert.Equal(new ScreenMessages.Message("Stress increased", "tester increased Bo's stress", -5f, Colonists[1].transform.position), ScreenMessages.Shown[^1]);
        Assert.Equal("Success", Run("spawn_arrive"));
        // The arrival message carries 1 and no position.
        Assert.Equal(new ScreenMessages.Message("Dupe Available", "tester sent new dupes", 1f, null), ScreenMessages.Shown[^1]);
    }

    /// <summary>
    /// At the KMod start the loader has applied the patch classes before the Init hook runs Load:
    /// Load must apply none of them a second time (ReverseControlsPatch, which Load patches by
    /// hand, is put back as it was).
    /// </summary>
    [Fact]
    public void LoadAppliesNoPatchClassThatIsAppliedAlready()
    {
        // Pairs each patched method with every prefix, postfix, transpiler and finalizer on it,
        // across all Harmony ids. ToArray takes a snapshot of the patched methods first.
        IEnumerable<(System.Reflection.MethodBase original, System.Reflection.MethodInfo patch)> Patches() =>
            HarmonyLib.Harmony.GetAllPatchedMethods().ToArray().SelectMany(original =>
            {
                HarmonyLib.Patches info = HarmonyLib.Harmony.GetPatchInfo(original);
                return info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers).Select(p => (original, p.PatchMethod));
            });
        Type byHand = typeof(PriroTia.Harmony.ReverseControlsPatch);
        // Precondition: Init's patch is already in place, which shows the loader has applied the
        // patch classes.
        Assert.Contains(Patches(), p => p.patch.DeclaringType == typeof(PriroTia.Harmony.Init));
        fx.Mod.CallMethod("PatchEverything");
        try
        {
            // Identical pairs are grouped, and a group with more than one entry means the same
            // patch was applied twice.
            Assert.Empty(Patches().Where(p => p.patch.DeclaringType != byHand).GroupBy(p => p).Where(twice => twice.Count() > 1));
        }
        finally
        {
            var harmony = new HarmonyLib.Harmony("EvveTix.PriroTia");
            // Distinct ensures each pair is unpatched only once before the single re-apply.
            foreach ((System.Reflection.MethodBase original, System.Reflection.MethodInfo patch) in Patches().Where(p => p.patch.DeclaringType == byHand).Distinct().ToArray())
                harmony.Unpatch(original, patch);
            PriroTia.Harmony.ReverseControlsPatch.ApplyPatches(harmony);
        }
    }

    [Fact]
    public void SpawnCodesThatNoExactCodeClaimsRetryWithoutAPrefab()
    {
        StandIn.World.LoadKlei();
        int objects = UnityEngine.Object.FindObjectsOfType<GameObject>().Length;
        Assert.Equal("Retry", Run("spawn_nosuchprefab"));
        // An unchanged object count shows that the retried code created nothing.
        Assert.Equal(objects, UnityEngine.Object.FindObjectsOfType<GameObject>().Length);
    }
}

/// <summary>
/// The KMod start as the example program runs it (`example -- KMod --port N`): the loader's patches, Db.Initialize creating the mod, Game.LateUpdate each
/// frame, Game.OnApplicationQuit when the program's input closes.
/// </summary>
public class KModStartTests
{
    private static string ExampleDll =>
        Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "PriroTia.Tests"), "example"), "example.dll");

    [Fact]
    public void KModStartMakesOneModAtDbInitializeThatAnswersTimesByFramesAndEndsWithItsInput()
    {
        using var app = new AppSocket();
        var output = new System.Collections.Concurrent.ConcurrentQueue<string>();
        // Input is redirected so that closing it can end the program, and output is captured to
        // check the load line.
        var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(ExampleDll) };
        start.ArgumentList.Add(ExampleDll);
        start.ArgumentList.Add("KMod");
        start.ArgumentList.Add("--port");
        start.ArgumentList.Add(app.Port.ToString());
        using var example = System.Diagnostics.Process.Start(start);
        // The handler is attached before reading starts. A null Data marks the end of the stream
        // and is skipped.
        example.OutputDataReceived += (_, line) => { if (line.Data != null) output.Enqueue(line.Data); };
        example.BeginOutputReadLine();
        try
        {
            app.AcceptMod();
            app.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Ready");
            app.WaitForEffect(app.Send("kill"), "Success");
            app.WaitForEffect(app.Send("building_bed_break"), "Success");

            // The effect's time runs down once a frame (60 a second), however many hooks call Update.
            uint timed = app.Send("testeffecttimed", durationMs: 500);
            app.WaitForEffect(timed, "Success");
            var clock = System.Diagnostics.Stopwatch.StartNew();
            app.WaitForEffect(timed, "Finished");
            // At 60 frames a second, 500 ms takes about 30 frames. If the time were taken off by
            // more than one hook per frame it would finish early and fall below the 400 ms floor.
            Assert.InRange(clock.ElapsedMilliseconds, 400, 5000);
            // No second connection is waiting, so only one mod connected.
            Assert.False(app.ConnectionPending);

            example.StandardInput.Close();
            Assert.True(example.WaitForExit(10_000));
            Assert.Equal(0, example.ExitCode);
            // The load line appears exactly once.
            Assert.Single(output, line => line.Contains("Loaded EvveTix.PriroTia."));
        }
        finally
        {
            // Kills the process if an assert failed before it exited, so no program is left
            // running.
            if (!example.HasExited) example.Kill();
        }
    }
}

/*
 * Drives the egg game's effects end to end: each test sends a code through the fixture's app,
 * waits for the status it is answered with, then reads the egg, raw egg, narrator, save progress
 * and physics values. Every test body runs inside Restoring, which puts the shared egg world back
 * to a fixed baseline in a finally block. The collection fixture is shared by every test class in
 * the "mod" collection. Shown snapshots Patches.labels around an action so Ok can check that a
 * notice with the viewer's name was added. Timed codes are followed through their Success, Paused
 * and Finished answers, which the game state tracker drives.
 */
using Last.Management;
using PriroTia.Harmony;
using UnityEngine;

namespace PriroTia.Tests;

using Patches = PriroTia.Harmony.Patches;

/// <summary>The egg family's effects through the running mod: egg state, course progress, pushes, the narrator and the timed physics.</summary>
[Collection("mod")]
public class EggTests(ModFixture fx)
{
    private static global::World W => global::World.instance;
    private static EggController Egg => W.egg;
    /// <summary>
    /// Reads the named float through the GetProperty helper, for members such as eggJumpForce and
    /// maxAngularVelocity that the tests reach only by name.
    /// </summary>
    private static float Private(object obj, string name) => obj.GetProperty<float>(name);

    /// <summary>Runs body with the egg world put back afterwards (whole egg, fragility, forces, raw egg, narrator, save, game state).</summary>
    private static void Restoring(Action body)
    {
        // The reset sits in finally, so a failed assertion still leaves the baseline for the next
        // test that shares this world.
        try { body(); }
        finally
        {
            // These values are the baseline the tests assume on entry. Fragility 2.5 lets repair
            // drop to 1.5, jump force 10 is what jump_high doubles to 20, and the three crack
            // fields null mean an unbroken, undamaged egg.
            Egg.coreData.yolkState = false;
            Egg.coreData.fragility = 2.5f;
            Egg.coreData.freeze = false;
            Egg.coreData.rigidbody.addedForce = Vector3.zero;
            Egg.SetProperty("eggJumpForce", 10f);
            Egg.fullCrack = null;
            Egg.preCrack = null;
            Egg.semiCrack = null;
            W.rawEgg.fryProgress = 0;
            W.rawEgg.SetProperty("startRebuildProgress", 0f);
            W.narrator.line = null;
            // Progress 10 is the starting point the course tests count from: next gives 15 and
            // prev brings it back to 10.
            Persistent.instance.saveData.progress = 10;
            // Field is the state in which timed effects run; the timed physics test switches to
            // GameOver to pause them.
            Il2CppSystem.SingletonMonoBehaviour<GameStateTracker>.instance.CurrentState = GameStates.Field;
        }
    }

    /// <summary>The texts of the notices added while the action ran.</summary>
    private static string[] Shown(Action action)
    {
        // ToList takes a copy, so labels added by the action are absent from the snapshot and
        // Except returns only the new ones.
        var before = Patches.labels.ToList();
        action();
        return Patches.labels.Except(before).Select(l => l.text).ToArray();
    }

    /// <summary>The code succeeds and shows its text with the viewer's name.</summary>
    private void Ok(string code, string text) =>
        Assert.Contains(Shown(() => fx.App.WaitForEffect(fx.App.Send(code), "Success")), t => t.Contains("tester") && t.Contains(text));

    /// <summary>
    /// Only the status is checked here; callers then assert that the egg state is unchanged.
    /// </summary>
    private void Retry(string code) => fx.App.WaitForEffect(fx.App.Send(code), "Retry");

    /// <summary>Waits until every one of the effects has answered with the status.</summary>
    private void AllAnswer(uint[] ids, string status)
    {
        var left = new HashSet<uint>(ids);
        // Remove runs only for a message with the wanted status, because && short-circuits. It
        // returns false for an id that is unknown or already removed, so repeats do not count.
        // With ids {1, 2}: 1 answers and the count is 1, so the wait goes on; 2 answers and the
        // count is 0, so the wait ends.
        fx.App.WaitFor(m => (string)m["status"] == status && left.Remove((uint)m["id"]) && left.Count == 0);
    }

    [Fact]
    public void BreakDamageRepairFryAndUnfryChangeTheEgg() => Restoring(() =>
    {
        // A known position gives damage a known crack origin: (1, 2, 3) is expected back as (1,
        // 2.3, 3), raised by 0.3 in y, with size 32.
        Egg.transform.position = new Vector3(1, 2, 3);
        Ok("damage", "damaged the egg");
        Assert.Equal((new Vector3(1, 2.3f, 3), 32f), Egg.preCrack);
        Assert.Equal(32f, Egg.semiCrack);
        Ok("repair", "repaired the egg");
        // Repair lowers fragility by one, from the restored 2.5 to 1.5.
        Assert.Equal(1.5f, Egg.coreData.fragility);

        Ok("break", "broke the egg");
        Assert.Equal((Egg.highestPoint, Egg.lowestPoint, false), Egg.fullCrack);
        Ok("fry", "fried the egg");
        // Fry is expected to set the raw egg's fry progress to 180.1, compared to three decimal
        // places.
        Assert.Equal(180.1f, W.rawEgg.fryProgress, 3);
        Ok("unfry", "unfried the egg");
        Assert.Equal(0f, W.rawEgg.fryProgress);
        // Once the egg is broken, repair is expected to start the raw egg's rebuild
        // (startRebuildProgress 100).
        Ok("repair", "repaired the egg");
        Assert.Equal(100f, Private(W.rawEgg, "startRebuildProgress"));
    });

    [Fact]
    public void EggStateGuardsRetryAndLeaveTheEggAsItIs() => Restoring(() =>
    {
        // On a whole egg, fry and unfry have nothing to act on and must retry.
        Retry("fry");
        Retry("unfry");
        Assert.Equal(0f, W.rawEgg.fryProgress);

        Ok("break", "broke the egg");
        // Clearing fullCrack by hand shows that the guard does not rest on that field. After one
        // break, break and damage still retry and create no new cracks.
        Egg.fullCrack = null;
        Retry("break");
        Retry("damage");
        Assert.Null(Egg.fullCrack);
        Assert.Null(Egg.preCrack);
        Retry("unfry");
        // Fry retries when frying has already begun, and leaves progress at 5.
        W.rawEgg.fryProgress = 5;
        Retry("fry");
        Assert.Equal(5f, W.rawEgg.fryProgress);
    });

    [Fact]
    public void RepairFloorsFragilityAtZeroAndRetriesThere() => Restoring(() =>
    {
        // 0.4 minus one would be negative, so the result is expected to floor at 0. A second
        // repair at 0 retries.
        Egg.coreData.fragility = 0.4f;
        Ok("repair", "repaired the egg");
        Assert.Equal(0f, Egg.coreData.fragility);
        Retry("repair");
        Assert.Equal(0f, Egg.coreData.fragility);
    });

    [Fact]
    public void DamageBreakAndLaunchAreTheEggsNotTheOtherGames() => Restoring(() =>
    {
        // These snapshots come from other games in the same world whose effects share code names
        // (damage, break, launch). Each value must be unchanged, so only the egg was acted on.
        var me = Hub.s.PData.main.MyAvatar;
        long hp = me.netSyncActorData.hp;
        int launches = MonoSingleton<NewMovement>.Instance.launches.Count;
        var bed = StructureManager.GetAllStructuresOfType<Structures_Bed>().Single();
        bool collapsed = bed.Data.IsCollapsed;
        Ok("damage", "damaged the egg");
        Ok("break", "broke the egg");
        Ok("launch", "launched your egg");
        Assert.NotNull(Egg.preCrack);
        Assert.NotNull(Egg.fullCrack);
        Assert.Equal(new Vector3(0, 1000, 0), Egg.coreData.rigidbody.addedForce);
        Assert.Equal(hp, me.netSyncActorData.hp);
        Assert.Equal(collapsed, bed.Data.IsCollapsed);
        Assert.Equal(launches, MonoSingleton<NewMovement>.Instance.launches.Count);
    });

    [Fact]
    public void NextPrevAndBottomMoveAlongTheCourse() => Restoring(() =>
    {
        // Each move is expected to count one biome swap and one unstuck. After three moves both
        // counters are three higher.
        int swaps = W.progress.biomeSwaps, unstuck = Egg.unstuckCount;
        Ok("next", "sent you to the next area");
        Assert.Equal(15, Persistent.instance.saveData.progress);
        Ok("prev", "sent you to the last area");
        Assert.Equal(10, Persistent.instance.saveData.progress);
        Ok("bottom", "sent you to the bottom");
        Assert.Equal(0, Persistent.instance.saveData.progress);
        Assert.Equal(swaps + 3, W.progress.biomeSwaps);
        Assert.Equal(unstuck + 3, Egg.unstuckCount);
        // Prev moves back one step of 5: from 20 it goes to 15, and from 15 it went to 10 above.
        Persistent.instance.saveData.progress = 20;
        Ok("prev", "sent you to the last area");
        Assert.Equal(15, Persistent.instance.saveData.progress);
    });

    [Fact]
    public void NextAtTheTopAndPrevAtTheBottomRetry() => Restoring(() =>
    {
        int swaps = W.progress.biomeSwaps;
        // Progress 35 is treated as the top, so next retries. At 0, prev retries. Neither counts a
        // biome swap.
        Persistent.instance.saveData.progress = 35;
        Retry("next");
        Persistent.instance.saveData.progress = 0;
        Retry("prev");
        Assert.Equal(0, Persistent.instance.saveData.progress);
        Assert.Equal(swaps, W.progress.biomeSwaps);
    });

    [Fact]
    public void LaunchesAndShovesAddTheirForceToTheEgg() => Restoring(() =>
    {
        Rigidbody body = Egg.coreData.rigidbody;
        (string code, Vector3 force)[] pushes =
        [
            ("launch", new(0, 1000, 0)), ("launch_big", new(0, 2000, 0)), ("shove_forward", new(0, 0, 1000)),
            ("shove_back", new(0, 0, -1000)), ("shove_left", new(-1000, 0, 0)), ("shove_right", new(1000, 0, 0)),
        ];
        foreach ((string code, Vector3 force) in pushes)
        {
            // Force is read again before each code, and the expected value is before plus the
            // push. This shows pushes add to the force already there rather than replace it.
            Vector3 before = body.addedForce;
            Ok(code, code.StartsWith("launch") ? "launched your egg" : "shoved your egg");
            Assert.Equal(before + force, body.addedForce);
        }
    });

    [Fact]
    public void NarratorPlaysItsLineAndRetriesWhileOnePlays() => Restoring(() =>
    {
        // Both flags start false to show that the narrator code turns the narrator on itself.
        W.narrator.narratorEnabled = W.narrator.active = false;
        Ok("narrate_fall", "triggered the narrator");
        Assert.True(W.narrator.narratorEnabled && W.narrator.active);
        Assert.Equal("progressloss", W.narrator.line);
        // A second narrator code retries while progressloss is still playing, and the line is left
        // as it was.
        Retry("narrate_fail");
        Assert.Equal("progressloss", W.narrator.line);

        // The StandIn engine is stepped until the line clears; only then can another narrator code
        // succeed.
        StandIn.Engine.RunUntil(() => W.narrator.line == null);
        Ok("narrate_foul", "triggered the narrator");
        Assert.Equal("foul", W.narrator.line);
    });

    [Fact]
    public void TimedPhysicsApplyPauseWithTheGameAndAreUndoneAtFinished() => Restoring(() =>
    {
        Transform[] scaled = [Egg.transform, W.rawEgg.transform, Egg.shell.transform];
        var lens = ((Cinemachine.CinemachineVirtualCamera)W.GetProperty<Cinemachine.CinemachinePOV>("pov").VirtualCamera);
        uint[] ids = null;
        string[] shown = Shown(() =>
        {
            // Five timed codes are sent at once with a 500 ms duration, so all of them can finish
            // within the test.
            ids = new[] { "jump_high", "scale_50", "speed_zero", "grav_anti", "fov_wide" }.Select(code => fx.App.Send(code, durationMs: 500)).ToArray();
            AllAnswer(ids, "Success");
        });
        // Four notices are expected for five codes, and no text is checked for scale_50.
        Assert.Equal(4, shown.Length);
        foreach (string text in new[] { "changed your jump height", "changed your speed", "changed gravity", "adjusted the camera" })
            Assert.Contains(shown, t => t.Contains("tester") && t.Contains(text));
        // One frame is run before the values are read, so the timed effects are in place. Jump
        // force is doubled from 10 to 20, scale is halved, speed is zeroed with the egg frozen,
        // gravity turns upward at half strength, and field of view is 120.
        StandIn.Engine.RunFrame();
        Assert.Equal(20f, Private(Egg, "eggJumpForce"));
        Assert.All(scaled, t => Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), t.localScale));
        Assert.Equal((0f, 0f, true), (Private(Egg, "maxAngularVelocity"), Private(Egg, "accelerationSpeed"), Egg.coreData.freeze));
        Assert.Equal(9.81f * 0.5f, Physics.gravity.y, 3);
        Assert.Equal(120f, lens.m_Lens.FieldOfView);

        // GameOver pauses every timed effect. Going back to Field resumes them, and with 500 ms
        // durations they then report Finished. After that each value must be back at its baseline,
        // including gravity at -9.81 and field of view at 60.
        Il2CppSystem.SingletonMonoBehaviour<GameStateTracker>.instance.CurrentState = GameStates.GameOver;
        AllAnswer(ids, "Paused");
        Il2CppSystem.SingletonMonoBehaviour<GameStateTracker>.instance.CurrentState = GameStates.Field;
        AllAnswer(ids, "Finished");
        Assert.Equal(10f, Private(Egg, "eggJumpForce"));
        Assert.All(scaled, t => Assert.Equal(Vector3.one, t.localScale));
        Assert.Equal((10f, 6f, false), (Private(Egg, "maxAngularVelocity"), Private(Egg, "accelerationSpeed"), Egg.coreData.freeze));
        Assert.Equal(-9.81f, Physics.gravity.y, 3);
        Assert.Equal(60f, lens.m_Lens.FieldOfView);
    });

    [Fact]
    public void TimedCodesRunFifteenSecondsAndOneGroupWaitsForTheOther() => Restoring(() =>
    {
        uint high = fx.App.Send("jump_high");
        // With no duration given, the code runs for 15000 ms, which is reported as timeRemaining.
        Assert.Equal(15000, (long)fx.App.WaitForEffect(high, "Success")["timeRemaining"]);
        // jump_low retries while jump_high is running, because the two belong to the same group.
        Retry("jump_low");
        // A Stop request for the running id ends it early, and the jump force goes back to 10.
        fx.App.Send(null, type: ConnectorLib.JSON.RequestType.Stop, id: high);
        fx.App.WaitForEffect(high, "Finished");
        Assert.Equal(10f, Private(Egg, "eggJumpForce"));
    });
}

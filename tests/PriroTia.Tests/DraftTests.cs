/*
 * Sends effect codes through the running mod and checks the game state each one leaves: FSM
 * variables, HUD text, the names of drawn rooms and the GUI notices. Tests that touch the draft
 * run inside Restoring, so the static Patches fields, the deck and the controller go back to their
 * loaded values even when an assertion fails. The tests share the "mod" fixture and the static
 * Patches state. The notice tests therefore first wait in NoLabels until earlier notices have
 * gone.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using PriroTia.Harmony;
using TMPro;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;

namespace PriroTia.Tests;

using Patches = PriroTia.Harmony.Patches;

/// <summary>
/// The room-drafting family through the running mod: the HUD counters, stars and steps, the next
/// room's overrides, redrafts, the draft patches, the move speeds and the notices drawn by the
/// PlayMaker GUI hook.
/// </summary>
[Collection("mod")]
public class DraftTests(ModFixture fx)
{
    /// <summary>
    /// Looked up again on every access, so it always finds the helper in the current scene.
    /// </summary>
    private static RoomDraftHelper Draft => UnityEngine.Object.FindObjectOfType<RoomDraftHelper>();
    private static PlayMakerFSM Fsm(string name) => PriroTiaMod.getScript(name);
    /// <summary>
    /// Returns the live FsmInt, so setting its Value changes the counter the game shows.
    /// </summary>
    private static FsmInt Hud(string counter, string variable) => GameObject.Find("/__SYSTEM/HUD/" + counter).GetComponent<PlayMakerFSM>().FsmVariables.GetFsmInt(variable);
    private static string HudText(string path) => GameObject.Find("/__SYSTEM/HUD/" + path).GetComponent<TextMeshPro>().text;
    /// <summary>
    /// Prefab names of the cards now drawn, in slot order, so index 1 is the middle slot.
    /// </summary>
    private static string[] Drawn() => Draft.Drawn.Select(c => c.Template.Prefab.name).ToArray();
    private static List<(Rect position, string text)> Labels() => GUI.Labels.ToList();

    /// <summary>
    /// Sends one code and blocks until the reply with the same id arrives; these tests expect the
    /// status to be "Success", "Failure" or "Retry".
    /// </summary>
    private string Status(string code)
    {
        uint id = fx.App.Send(code);
        return (string)fx.App.WaitFor(m => (uint?)m["id"] == id)["status"];
    }

    /// <summary>The game's action that adds a room to the house.</summary>
    private static void RoomAdded() => new IntAdd { intVariable = new FsmInt { Name = "Rooms in House" }, add = new FsmInt { Value = 1 } }.OnEnter();

    /// <summary>Runs body, then puts the draft, the overrides, the deck and the controller back as loaded.</summary>
    private static void Restoring(Action body)
    {
        try { body(); }
        finally
        {
            // An empty string means no override, and a slot lock of -1 means no slot is locked.
            Patches.roomover = Patches.roomcolor = "";
            Patches.drafting = Patches.coloronce = false;
            Patches.drafttimer = Patches.currentSlot = 0;
            Patches.slotlock = -1;
            Patches.rooms = ["", "", "", ""];
            // Refilling the deck makes every draft start from the loaded order, which the fixed
            // room names in the redraft test depend on.
            StandIn.World.FillDeck(Draft);
            // Only the counter test turns movement off, but it is restored here in case that test
            // fails.
            FirstPersonController.Active.CanMove = true;
        }
    }

    /// <summary>Frames until no notice is left from an earlier test.</summary>
    private static void NoLabels()
    {
        // Fails if notices from an earlier test are still showing after the wait limit.
        StandIn.Engine.RunUntil(() => Patches.labels.Count == 0, 2000);
        Assert.Empty(Patches.labels);
    }

    [Fact]
    public void HudCountersAddAndTakeWithTheirTextClampAtZeroAndWaitForTheController() => Restoring(() =>
    {
        // Each entry gives a counter, its FSM variable, its HUD text path and its effect suffix;
        // Bones uses "dice".
        foreach ((string counter, string variable, string text, string code) in new[]
        {
            ("Gold", "GOLD", "Gold/Gold Icon/Gold #", "coins"), ("Gems", "GEMS", "Gems/Gems Icon/Gem #", "gems"),
            ("Keys", "KEYS", "Keys/Keys Icon/Key #", "keys"), ("Bones", "BONES", "Bones/Bones Icon/Bone #", "dice"),
        })
        {
            FsmInt value = Hud(counter, variable);
            // Starting from zero makes the amount of a single add readable as the counter's new
            // value.
            value.Value = 0;
            Assert.Equal("Success", Status("add" + code));
            int one = value.Value;
            Assert.Equal("Success", Status("add" + code + "big"));
            Assert.True(value.Value > one && one > 0, code);
            Assert.Equal(value.Value.ToString(), HudText(text));
            int two = value.Value;
            Assert.Equal("Success", Status("take" + code));
            // The counter was one after the small add and two after the big add, so this check
            // shows that a small take removes exactly what a small add gave.
            Assert.Equal(two - one, value.Value);
            // Starting at 2 with a big take shows the value clamps at 0 and never goes negative;
            // taking again at 0 then fails.
            value.Value = 2;
            Assert.Equal("Success", Status("take" + code + "big"));
            Assert.Equal(0, value.Value);
            Assert.Equal("0", HudText(text));
            Assert.Equal("Failure", Status("take" + code));
        }
        // This notice shows that a small coin add gives 5.
        Assert.Contains(Patches.labels, l => l.text == "tester gave you 5 coins");

        // While the player cannot move, the effect returns Retry and Gold stays at 0, where the
        // loop left it.
        FirstPersonController.Active.CanMove = false;
        Assert.Equal("Retry", Status("addcoins"));
        Assert.Equal(0, Hud("Gold", "GOLD").Value);
    });

    [Fact]
    public void StarsAndStepsSetThePopupAndSendItsEventsInOrder() => Restoring(() =>
    {
        FsmVariables popup = Fsm("EatPopup").FsmVariables;
        FsmInt steps = Fsm("Steps").FsmVariables.GetFsmInt("STEPS");
        int stars = Fsm("Observatory(Clone)001").FsmVariables.GetFsmInt("StarTotal").Value;
        Assert.Equal("Success", Status("addstars"));
        Assert.Equal(stars + 1, Fsm("Observatory(Clone)001").FsmVariables.GetFsmInt("StarTotal").Value);

        // Clearing first means the order check below covers only the three step effects.
        Fsm("EatPopup").SentEvents.Clear();
        Assert.Equal("Success", Status("addsteps"));
        Assert.Equal(5, popup.GetFsmInt("AddSteps").Value);
        Assert.Equal("Success", Status("addstepsbig"));
        // The popup carries both the signed number and its text, "+25" or "-5".
        Assert.Equal((25, "+25"), (popup.GetFsmInt("AddSteps").Value, popup.GetFsmString("+Steps").Value));
        Assert.Equal("Success", Status("takesteps"));
        Assert.Equal((-5, "-5"), (popup.GetFsmInt("AddSteps").Value, popup.GetFsmString("+Steps").Value));
        Assert.Equal(["Event 0", "Event 5", "Update", "Event 5", "Update"], Fsm("EatPopup").SentEvents);

        // A take needs at least 3 steps left afterwards: 27 minus 25 leaves 2 and is retried, 27
        // minus 5 succeeds, 7 minus 5 is retried and 28 minus 25 succeeds.
        steps.Value = 27;
        Assert.Equal("Retry", Status("takestepsbig"));
        Assert.Equal("Success", Status("takesteps"));
        steps.Value = 7;
        Assert.Equal("Retry", Status("takesteps"));
        steps.Value = 28;
        Assert.Equal("Success", Status("takestepsbig"));
        Assert.Equal(-25, popup.GetFsmInt("AddSteps").Value);
        // Restoring does not reset steps, so they are put back here by hand.
        steps.Value = 50;
    });

    [Fact]
    public void NextRoomTakesAColourOrANameAndASecondWaitsUntilARoomIsAdded() => Restoring(() =>
    {
        Assert.Equal("Success", Status("color_red"));
        // Only one next-room override is taken at a time, so a name waits while a colour is
        // pending.
        Assert.Equal("Retry", Status("draft_Lost-and-Found"));
        Draft.StartDraft();
        Assert.All(Drawn(), room => Assert.StartsWith("RedRooms ", room));

        // Adding a room uses up the colour override, so the name is now accepted and a colour has
        // to wait.
        RoomAdded();
        Assert.Equal("Success", Status("draft_Lost-and-Found"));
        Assert.Equal("Retry", Status("color_blue"));
        Draft.StartDraft();
        Assert.Equal(["Lost & Found", "Lost & Found", "Lost & Found"], Drawn());
    });

    [Fact]
    public void RedraftsWaitForADraftAndTheTimerThenDrawAgain() => Restoring(() =>
    {
        // A redraft is retried until a draft has started.
        Assert.Equal("Retry", Status("redraftall"));
        Draft.StartDraft();
        Assert.Equal(["Parlor", "Billiard Room", "Storeroom"], Drawn());

        Assert.Equal("Success", Status("redraftall"));
        Assert.Equal(["Kitchen", "Darkroom", "Gymnasium"], Drawn());
        // A redraft ends by sending these two events to the picker FSM.
        Assert.Equal(["Pick a Plan", "Update"], Fsm("MASTER PICKER - OVERRIDE").SentEvents.TakeLast(2));
        // Redrafting starts drafttimer, so a second redraft is retried until 30 one-second frames
        // bring the timer back to 0.
        Assert.Equal("Retry", Status("redraft_2"));
        for (int i = 0; i < 30; i++) StandIn.Engine.RunFrame(1f);
        Assert.Equal(0, Patches.drafttimer);

        Assert.Equal("Success", Status("redraft_2"));
        // "redraft_2" replaces only the second slot (index 1).
        Assert.Equal(["Kitchen", "Chapel", "Gymnasium"], Drawn());
        Patches.drafttimer = 0;
        FsmVariables picker = Fsm("MASTER PICKER - OVERRIDE").FsmVariables;
        FsmInt[] variables = picker.IntVariables;
        // With the picker's int variables removed, the colour redraft is retried; once they are
        // restored it succeeds.
        picker.IntVariables = [];
        Assert.Equal("Retry", Status("redraft_green"));
        picker.IntVariables = variables;
        Assert.Equal("Success", Status("redraft_green"));
        Assert.Equal("Kitchen", Drawn()[0]);
        Assert.StartsWith("GreenRooms ", Drawn()[1]);
        Assert.Equal("Gymnasium", Drawn()[2]);
    });

    [Fact]
    public void MoveSpeedsAreScaledHeldEachTickAndRestored()
    {
        FirstPersonController me = FirstPersonController.Active;
        // Each multiplier scales the base walk speed of 4 and run speed of 8.
        foreach ((string code, float mult) in new[] { ("fastmove", 3f), ("slowmove", 0.5f), ("ufastmove", 6f), ("uslowmove", 0.25f) })
        {
            uint id = fx.App.Send(code, durationMs: 300);
            fx.App.WaitForEffect(id, "Success");
            Assert.Equal((4f * mult, 8f * mult, 8f * mult), (me.m_WalkSpeed, me.m_RunSpeed, me._actualRunSpeed));
            // A value written over the speed is set back on the next frame, because the scaled
            // speed is applied again each tick.
            me.m_WalkSpeed = 1f;
            StandIn.Engine.RunFrame();
            Assert.Equal(4f * mult, me.m_WalkSpeed);
            fx.App.WaitForEffect(id, "Finished");
            // When the effect finishes, both the set and the actual speeds are back at 4 and 8.
            Assert.Equal((4f, 8f, 4f, 8f), (me.m_WalkSpeed, me.m_RunSpeed, me._actualWalkSpeed, me._actualRunSpeed));
        }
    }

    [Fact]
    public void ShowMsgOfTheLaterEffectsFillsViewerAndAlphaAndFadesInAndOut()
    {
        fx.Mod.ConfigShowEffectHud.Value = false; // the effect HUD's own labels stay out of this count
        NoLabels();
        // {op} and the outer colour get the fade alpha, and {viewer} is filled in; a null viewer
        // becomes "PriroTia".
        PriroTiaMod.ShowMsg("alice", "<color=#FF6B6B{op}>{viewer}</color>", "key");
        PriroTiaMod.ShowMsg(null, "{viewer} here");
        StandIn.Engine.RunFrame();
        // Rows start at y 40 and are 50 apart, each 40 high and as wide as the screen; on the
        // first frame the alpha is 00.
        Assert.Equal([(new Rect(0, 40, Screen.width, 40), "<i><color=#FFFFFF00><color=#FF6B6B00>alice</color></color></i>"),
            (new Rect(0, 90, Screen.width, 40), "<i><color=#FFFFFF00>PriroTia here</color></i>")], Labels());
        StandIn.Engine.RunFrame();
        // On the second frame the alpha has risen to 0F. It then climbs to FF and falls back to 00
        // while both notices stay listed.
        Assert.Equal("<i><color=#FFFFFF0F><color=#FF6B6B0F>alice</color></color></i>", Labels()[0].text);
        StandIn.Engine.RunUntil(() => Labels()[0].text.Contains("FF>alice"), 100);
        StandIn.Engine.RunUntil(() => Labels()[0].text.Contains("00>alice"), 300);
        Assert.Equal(2, Labels().Count);
        NoLabels();
        fx.Mod.ConfigShowEffectHud.Value = true;
    }

    [Fact]
    public void LabelsTakeTheFirstFreeOfEightRowsAndANinthWaits()
    {
        NoLabels();
        for (int i = 0; i < 9; i++) Patches.ShowMsg("v", "{viewer} " + i);
        StandIn.Engine.RunFrame();
        // Eight rows fill y 40 to 390; the ninth notice waits unshown in the list.
        Assert.Equal(Enumerable.Range(0, 8).Select(i => (40f + 50 * i, $"<i><color=#FFFFFF00>v {i}</color></i>")), Labels().Select(l => (l.position.y, l.text)));
        StandIn.Engine.RunUntil(() => Patches.labels.Count < 9, 400);
        StandIn.Engine.RunFrame();
        // When the first notice expires, the waiting one takes the freed top row at y 40.
        Assert.Contains((40f, "<i><color=#FFFFFF00>v 8</color></i>"), Labels().Select(l => (l.position.y, l.text)));
        NoLabels();
    }

    [Fact]
    public void PickTopAppliesTheNameThenTheColourThenTheSlotLock() => Restoring(() =>
    {
        Draft.StartDraft();
        // Starting a draft sets the drafting flag that the overrides are applied under.
        Assert.True(Patches.drafting);
        Patches.roomover = "Chapel";
        Draft.StartDraft();
        Assert.Equal(["Chapel", "Chapel", "Chapel"], Drawn());
        Patches.roomcolor = "gear";
        // A colour set while the name is still set wins, because it is applied after the name.
        Draft.StartDraft();
        Assert.All(Drawn(), room => Assert.StartsWith("GearRooms ", room));
        Patches.roomcolor = "";
        Patches.slotlock = 2;
        Draft.StartDraft();
        // With slot index 2 locked and the colour cleared, that slot shows the named room while
        // the other two are still gear rooms.
        Assert.Equal(["GearRooms", "GearRooms", "Chapel"], Drawn().Select(r => r.Split(' ')[0]));

        // A new round, or adding zero rooms, leaves the overrides in place; only a real room added
        // clears the name, colour, lock and drafting flag.
        new IntAdd { intVariable = new FsmInt { Name = "Round" }, add = new FsmInt { Value = 1 } }.OnEnter();
        new IntAdd { intVariable = new FsmInt { Name = "Rooms in House" }, add = new FsmInt { Value = 0 } }.OnEnter();
        Assert.Equal(("Chapel", 2), (Patches.roomover, Patches.slotlock));
        RoomAdded();
        Assert.Equal(("", "", -1, false), (Patches.roomover, Patches.roomcolor, Patches.slotlock, Patches.drafting));

        // Adding a StatsLogger component is enough for the mod to use it as its StatsLogger.
        var logger = new GameObject("StatsLogger").AddComponent<StatsLogger>();
        Assert.Same(logger, PriroTiaMod.StatsLogger);
    });
}

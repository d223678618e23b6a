/*
 * Checks a control mod's effect jobs by sending codes over a socket that stands in for the app,
 * waiting for each answer's status, then running engine frames until the game shows the effect.
 * ControlJobs holds the jobs shared by both starts. CCModTests and MainTests inherit it, so every
 * job runs once through each fixture. ControlClientFaultTests restarts the app and sends requests
 * together. The local player, the characters and the world are static and shared, so tests put
 * back what they change, often in finally blocks.
 */
using BepinControl;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Tests;

/// <summary>The jobs every ControlClient start answers, driven through the app's socket.</summary>
public abstract class ControlJobs(ControlFixture fx)
{
    /// <summary>
    /// Comes from the collection fixture, so every test in a class shares one connection and one
    /// game world.
    /// </summary>
    protected readonly AppSocket App = fx.App;
    protected static Player Me => Player.m_localPlayer;

    /// <summary>
    /// The final assert turns a timeout into a failure, because the bounded run alone would just
    /// stop.
    /// </summary>
    protected static void Until(Func<bool> done)
    {
        StandIn.Engine.RunUntil(done, 300, realTime: true);
        Assert.True(done());
    }

    /// <summary>
    /// Send returns the request id, so the wait matches only this request's answer, and only with
    /// the given status.
    /// </summary>
    protected void Answer(string code, string status, long? ms = null) => App.WaitForEffect(App.Send(code, ms), status);

    [Fact]
    public void StateOnRequestRetryWhileNotReadyUnavailableForUnknownCodes()
    {
        // The state is asked for outright here, and the later waits catch the reports sent when
        // the pause starts and ends.
        App.Write(new SimpleJSONRequest { type = RequestType.GameUpdate });
        App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Ready");
        // While paused, a code that would otherwise run answers Retry. Finally unpauses even on
        // failure so later tests start from Ready.
        Game.m_paused = true;
        try
        {
            App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Paused");
            Answer("lowhealth", "Retry");
        }
        finally { Game.m_paused = false; }
        App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Ready");
        // Both the empty code and an unknown code answer Unavailable, not Retry.
        Answer("", "Unavailable");
        Answer("no_such_effect", "Unavailable");
    }

    [Fact]
    public void HealthCodesChangeThePlayersHealth()
    {
        // At full health fullhealth has nothing to do and answers Retry.
        Me.SetHealth(100);
        Answer("fullhealth", "Retry");
        Answer("lowhealth", "Success");
        // lowhealth leaves 1 health, not 0.
        Until(() => Me.GetHealth() == 1);
        Answer("fullhealth", "Success");
        Until(() => Me.GetHealth() == 100);
        Answer("hitplayer", "Success");
        // From 100, hitplayer takes between 25 and 34.
        Until(() => Me.GetHealth() is >= 66 and <= 75);
        Answer("killplayer", "Success");
        Until(() => Me.GetHealth() == 0);
        // killplayer left 0, so full health is put back for the tests that follow.
        Me.SetHealth(100);
    }

    [Fact]
    public void TimedPlayerEffectsApplyRefuseASecondAndUndo()
    {
        Me.SetHealth(100);
        // timeRemaining echoes the 1000 ms duration that was asked for.
        Assert.Equal(1000, (long)App.WaitForEffect(App.Send("giantplayer", 1000), "Success")["timeRemaining"]);
        uint stamina = App.Send("nostamina", 1000);
        App.WaitForEffect(stamina, "Success");
        // giantplayer doubles the scale and nostamina empties stamina; both timed effects run at
        // once.
        Until(() => Me.transform.localScale == Vector3.one * 2 && Me.m_stamina == 0);
        // While these run, their opposites answer Retry.
        Answer("tinyplayer", "Retry");
        Answer("infinitestamina", "Retry");
        // When nostamina's timer finishes, both the scale and the stamina are back to their
        // starting values.
        App.WaitForEffect(stamina, "Finished", 120);
        Until(() => Me.transform.localScale == Vector3.one && Me.m_stamina == 100);

        App.WaitForEffect(App.Send("invincibility", 1000), "Success");
        Until(() => TimedThread.isRunning(TimedType.INVINCIBILITY) && Me.m_health == 100);
        // While invincibility runs, health dropped to 10 goes back to 100.
        Me.SetHealth(10);
        Until(() => Me.GetHealth() == 100);
        Until(() => !TimedThread.isRunning(TimedType.INVINCIBILITY));
    }

    [Fact]
    public void EnemyCodesKillAndChangeOnlyEnemies()
    {
        Character[] monsters = Character.GetAllCharacters().Where(c => c.m_faction == Character.Faction.ForestMonsters).ToArray();
        // The animal is a bystander that the kill codes must not touch.
        Character deer = Character.GetAllCharacters().First(c => c.m_faction == Character.Faction.AnimalsVeg);
        foreach (Character c in monsters) c.SetHealth(100);

        uint fast = App.Send("fastenemies", 1000);
        App.WaitForEffect(fast, "Success");
        Answer("slowenemies", "Retry");
        // fastenemies doubles monster run speed from 6 to 12 and leaves the player at 6.
        Until(() => monsters.All(c => c.m_runSpeed == 12) && Me.m_runSpeed == 6);
        App.WaitForEffect(fast, "Finished", 120);
        Until(() => monsters.All(c => c.m_runSpeed == 6));

        Answer("killenemy", "Success");
        // killenemy kills exactly one monster.
        Until(() => monsters.Count(c => c.GetHealth() == 0) == 1);
        Answer("killallenemies", "Success");
        Until(() => monsters.All(c => c.GetHealth() == 0));
        Assert.Equal(100, deer.GetHealth());
        Assert.Equal(100, Me.GetHealth());

        // With every wild character tamed, killenemy has no target and answers Retry. Finally
        // untames them again.
        Character[] wild = Character.GetAllCharacters().Where(c => !c.IsTamed()).ToArray();
        foreach (Character c in wild) c.m_tamed = true;
        try { Answer("killenemy", "Retry"); }
        finally { foreach (Character c in wild) c.m_tamed = false; }
    }

    [Fact]
    public void WorldCodesSkipTimeSpawnAndTeleport()
    {
        EnvMan.instance.DayFraction = 0.5f;
        // At day fraction 0.5, skiptoday answers Retry and skiptonight targets 1100. At 0.9,
        // skiptoday targets 1700.
        Answer("skiptoday", "Retry");
        Answer("skiptonight", "Success");
        Until(() => EnvMan.instance.SkipTime && EnvMan.instance.SkipToTime == 1100);
        EnvMan.instance.DayFraction = 0.9f;
        // This answer is not awaited; only the time target is checked.
        App.Send("skiptoday_proxy");
        Until(() => EnvMan.instance.SkipToTime == 1700);

        Answer("spawn_Troll", "Success");
        Until(() => GameObject.Find("Troll(Clone)") != null);

        // With no other player, the teleport answers Retry.
        Answer("tpplayertorandom", "Retry");
        // A second Player and a ZNet entry give the teleport a target at (10, 0, 0).
        var friend = new GameObject("Friend").AddComponent<Player>();
        friend.transform.position = new Vector3(10, 0, 0);
        ZNet.instance.m_players.Add(new ZNet.PlayerInfo { m_name = "Friend" });
        try
        {
            // The target is picked at random, so this tries up to five times, running up to 20
            // frames after each answer.
            for (int i = 0; i < 5 && Me.transform.position != friend.transform.position; i++)
            {
                uint id = App.Send("tpplayertorandom");
                App.WaitFor(m => (uint?)m["id"] == id);
                StandIn.Engine.RunUntil(() => Me.transform.position == friend.transform.position, 20, realTime: true);
            }
            Assert.Equal(friend.transform.position, Me.transform.position);
        }
        finally
        {
            Player.s_players.Remove(friend);
            Character.s_characters.Remove(friend);
            // Index 1 is the entry added above, after the one already there.
            ZNet.instance.m_players.RemoveAt(1);
        }
    }

    [Fact]
    public void ItemAndSkillCodesChangeInventoryFoodsStatusAndSkills()
    {
        Answer("give_wood", "Success");
        Until(() => Me.GetInventory().CountItems("Wood") >= 20);
        Answer("givefoodeffect", "Success");
        Until(() => Me.GetFoods().Count == 1);
        Answer("removefoodeffect", "Success");
        Until(() => Me.GetFoods().Count == 0);
        // Once the only food is removed, removeallfoodeffects has nothing to remove and answers
        // Retry.
        Answer("removeallfoodeffects", "Retry");
        Answer("addstatus_wet", "Success");
        Until(() => Me.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet));
        Answer("removestatus_wet", "Success");
        Until(() => !Me.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet));
        float total = Me.GetSkills().GetTotalSkill();
        Answer("raiseskills", "Success");
        // raiseskills adds 4 to the total skill level, and lowerskills takes some of it back.
        Until(() => Me.GetSkills().GetTotalSkill() == total + 4);
        Answer("lowerskills", "Success");
        Until(() => Me.GetSkills().GetTotalSkill() < total + 4);
        // Makes sure a current weapon exists and is in the inventory, so there is something to
        // drop.
        Me.m_currentWeapon ??= new ItemDrop.ItemData();
        if (!Me.GetInventory().ContainsItem(Me.m_currentWeapon)) Me.GetInventory().m_inventory.Add(Me.m_currentWeapon);
        Answer("dropcurrentweapon", "Success");
        Until(() => Me.GetCurrentWeapon() == null);
    }
}

[Collection("ccmod")]
public class CCModTests(CCModFixture fx) : ControlJobs(fx)
{
    [Fact]
    public void TerminalCommandsShowStateAndReenableEffects()
    {
        StandIn.Engine.RunFrame();
        Terminal.instance.ExecuteCommand("prirotia", []);
        Assert.Contains(Terminal.Lines, l => l.text == "PriroTia 1.0.2.0");
        Assert.Contains(Terminal.Lines, l => l.text == "Connected:True");
        Terminal.instance.ExecuteCommand("prirotia-reset", []);
        Assert.Contains(Terminal.Lines, l => l.text == "State Reset!");
        // Reset announces the effects as Selectable again, with fullhealth first.
        App.WaitFor(m => (string)m["type"] == "EffectUpdate" && (string)m["status"] == "Selectable" && (string)m["ids"][0] == "fullhealth");
    }
}

/// <summary>
/// Shares the CCMod fixture but not the jobs, since these tests are about the connection itself.
/// </summary>
[Collection("ccmod")]
public class ControlClientFaultTests(CCModFixture fx)
{
    [Fact]
    public void ClosedAppIsNoticedAndTheModConnectsAgainWithItsState()
    {
        // After the app restarts, the mod connects again, reports Ready and takes effects again.
        fx.RestartApp();
        fx.App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Ready");
        fx.App.WaitForEffect(fx.App.Send("lowhealth"), "Success");
    }

    [Fact]
    public void RequestsArrivingTogetherAreEachAnswered()
    {
        // Both requests are written in one call. The wait passes only once two different ids have
        // come back.
        fx.App.Write(new EffectRequest { type = RequestType.Start, id = 1, code = "no_such_effect" },
            new EffectRequest { type = RequestType.Start, id = 2, code = "no_such_effect" });
        var answered = new HashSet<uint>();
        fx.App.WaitFor(m => (uint?)m["id"] is uint id && answered.Add(id) && answered.Count == 2);
    }
}

[Collection("main")]
public class MainTests(MainFixture fx) : ControlJobs(fx)
{
    [Fact]
    public void PrefixesCaptureTheGameObjects()
    {
        // After one frame, the patched hooks have stored the game objects.
        StandIn.Engine.RunFrame();
        Assert.NotNull(Main.playerStats);
        Assert.NotNull(Main.firstPersonCharacter);
        Assert.NotNull(Main.hudGui);
    }

    [Fact]
    public void CcIsRegisteredByTheLoadersPatchAll()
    {
        // cc is registered by the PatchAll call in MainFixture.
        Terminal.instance.ExecuteCommand("cc", ["status"]);
        Assert.Contains(Terminal.Lines, l => l.text == "PriroTia: only available on a server running the PriroTia mod.");
    }
}

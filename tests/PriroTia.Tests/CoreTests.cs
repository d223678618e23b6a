/*
 * Checks a mod for another game through ModFixture by sending codes and waiting for their answers.
 * The tests set the game's state tracker directly to check pausing, Retry and the GameUpdate
 * reports. Each test that changes the state puts it back to Field in finally.
 */
using ConnectorLib.JSON;
using Last.Management;

namespace PriroTia.Tests;

[Collection("mod")]
public class CoreTests(ModFixture fx)
{
    /// <summary>
    /// The mod reads the game state from this singleton, so setting CurrentState is how the tests
    /// simulate the game.
    /// </summary>
    private static GameStateTracker Tracker => Il2CppSystem.SingletonMonoBehaviour<GameStateTracker>.instance;

    [Fact]
    public void TestEffect2AnswersSuccess()
    {
        uint id = fx.App.Send("testeffect2");
        fx.App.WaitForEffect(id, "Success");
    }

    [Fact]
    public void TimedEffectRunsPausesResumesAndFinishes()
    {
        uint id = fx.App.Send("testeffecttimed", durationMs: 1000);
        var started = fx.App.WaitForEffect(id, "Success");
        // The 1000 ms duration comes back as timeRemaining. GameOver pauses the effect and Field
        // resumes it.
        Assert.Equal(1000, (long)started["timeRemaining"]);

        Tracker.CurrentState = GameStates.GameOver;
        fx.App.WaitForEffect(id, "Paused");
        Tracker.CurrentState = GameStates.Field;
        fx.App.WaitForEffect(id, "Resumed");
        fx.App.WaitForEffect(id, "Finished", maxFrames: 120);
    }

    [Fact]
    public void StopRequestEndsATimedEffect()
    {
        uint id = fx.App.Send("testeffecttimed");
        // With no duration given, the default is 30000 ms. A Stop request with the same id ends
        // the effect early.
        Assert.Equal(30000, (long)fx.App.WaitForEffect(id, "Success")["timeRemaining"]);
        fx.App.Send(null, type: RequestType.Stop, id: id);
        fx.App.WaitForEffect(id, "Finished", maxFrames: 60);
    }

    [Fact]
    public void UnknownCodeIsUnavailableAndNotReadyIsRetry()
    {
        uint unknown = fx.App.Send("no_such_effect");
        fx.App.WaitForEffect(unknown, "Unavailable");

        // BootStartup counts as not ready, so a valid code answers Retry.
        Tracker.CurrentState = GameStates.BootStartup;
        try
        {
            uint early = fx.App.Send("testeffect2");
            fx.App.WaitForEffect(early, "Retry");
        }
        finally { Tracker.CurrentState = GameStates.Field; }
    }

    [Fact]
    public void GameStateIsReportedWhenItChanges()
    {
        // Tutorial is reported as Menu.
        Tracker.CurrentState = GameStates.Tutorial;
        try
        {
            fx.App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Menu");
        }
        finally { Tracker.CurrentState = GameStates.Field; }
        fx.App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Ready");

        // Battle with a BattleUIManager present is reported as SafeArea. The manager is destroyed
        // afterwards.
        var battleUi = new UnityEngine.GameObject("BattleUIManager").AddComponent<Last.UI.BattleUIManager>();
        Tracker.CurrentState = GameStates.Battle;
        try
        {
            fx.App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "SafeArea");
        }
        finally { Tracker.CurrentState = GameStates.Field; UnityEngine.Object.Destroy(battleUi.gameObject); }
        fx.App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Ready");
    }

    [Fact]
    public void ModReconnectsAfterTheAppRestartsAndReportsState()
    {
        fx.RestartApp();
        fx.App.WaitFor(m => (string)m["type"] == "GameUpdate" && (string)m["state"] == "Ready");
        uint id = fx.App.Send("testeffect2");
        fx.App.WaitForEffect(id, "Success");
    }
}

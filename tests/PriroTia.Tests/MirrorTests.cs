using System.Reflection;
using ConnectorLib.JSON;
using Last.Management;
using Mirror;
using StandIn;
using UnityEngine;

namespace PriroTia.Tests;

using World = StandIn.World;

/// <summary>
/// The Mirror family (casino game) through the running mod, as the host and as a client of a
/// stand-in host: money, the day timer and payout, tables, buffs and upgrades, items, the local
/// player, the relay of host-only codes, the HUD and the network lifecycle; then the rules they
/// rest on.
/// </summary>
[Collection("mod")]
public class MirrorTests
{
    private readonly ModFixture fx;

    /// <summary>Each test starts from the loaded casino game, hosting a session.</summary>
    public MirrorTests(ModFixture fx)
    {
        // xUnit builds a new instance for every test, so this reload runs before each one; the
        // frame lets the loaded game update once before the test acts.
        this.fx = fx;
        World.LoadMirror();
        Engine.RunFrame();
    }

    /// <summary>
    /// After AsClient this is the client's own player, so client tests check the same components.
    /// </summary>
    private static GameObject Me => Mirror.NetworkClient.localPlayer.gameObject;
    private static MoneyManager Money => MoneyManager.Instance;
    private static GameManager Day => GameManager.Instance;

    private static GameStateTracker Tracker => Il2CppSystem.SingletonMonoBehaviour<GameStateTracker>.instance;

    /// <summary>
    /// The hosted session is stopped before the client starts; calling this again restarts the
    /// client, which one relay test uses to get its handlers back.
    /// </summary>
    private static void AsClient()
    {
        World.StopMirrorSession();
        World.StartMirrorClient();
    }

    /// <summary>
    /// Ok discards the message; Failed returns its text, which for several codes is a status word
    /// such as InsufficientCurrency.
    /// </summary>
    private void Ok(string code, long? durationMs = null) => fx.App.WaitForEffect(fx.App.Send(code, durationMs), "Success");

    private string Failed(string code, long? durationMs = null) => (string)fx.App.WaitForEffect(fx.App.Send(code, durationMs), "Failure")["message"];

    private static float Estimated(GameBase table) =>
        (float)typeof(GameBase).GetField("estimatedValue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(table);

    /// <summary>
    /// Mod types are looked up by full name in the PriroTia namespace; Assembly.GetType gives null
    /// for a name it does not find.
    /// </summary>
    private static Type ModType(string name) => typeof(PriroTiaMod).Assembly.GetType("PriroTia." + name);

    /// <summary>
    /// Closes the generic HasHandler over a mod message type found at run time and calls it as a
    /// static method with no arguments.
    /// </summary>
    private static bool HasServerHandler(string message) =>
        (bool)typeof(NetworkServer).GetMethod(nameof(NetworkServer.HasHandler)).MakeGenericMethod(ModType(message)).Invoke(null, null);

    private static bool HasClientHandler(string message) =>
        (bool)typeof(Mirror.NetworkClient).GetMethod(nameof(Mirror.NetworkClient.HasHandler)).MakeGenericMethod(ModType(message)).Invoke(null, null);

    private static IEnumerable<string> HudLines() => GUI.Labels.Select(l => l.text);

    // --- 1 money ---

    [Fact]
    public void CashAndTicketsChangeTheSharedBalancesAndReset()
    {
        Ok("add_cash_500");
        Ok("remove_cash_50");
        // The asserts imply a start of 1000 cash and 5 tickets: 1000 + 500 - 50 = 1450 and 5 + 2 -
        // 5 = 2; removing more than is held fails with InsufficientCurrency and leaves the balance
        // untouched.
        Assert.Equal(1450, Money.balance.ToLong());
        Ok("add_tickets_2");
        Ok("remove_tickets_5");
        Assert.Equal(2, Money.ticketBalance);
        Assert.Equal("InsufficientCurrency", Failed("remove_tickets_5"));
        Money.balance = (BigNumber)999;
        Assert.Equal("InsufficientCurrency", Failed("remove_cash_1000"));
        Assert.Equal(999, Money.balance.ToLong());
        // Resetting sets 250 cash and 3 tickets, not the starting balances.
        Ok("reset_balances");
        Assert.Equal(250, Money.balance.ToLong());
        Assert.Equal(3, Money.ticketBalance);
    }

    // --- 2 day timer, payout ---

    [Fact]
    public void DayTimeMovesTheTimerAndThePayoutIsGranted()
    {
        // Network_timer counts up: adding day time lowers it by 30, from the loaded 400 to 370,
        // and each removal raises it by 30, so 370 + 60 = 430.
        Ok("add_day_time");
        Assert.Equal(370f, Day.Network_timer);
        Ok("remove_day_time");
        Ok("remove_day_time");
        Assert.Equal(430f, Day.Network_timer);
        Ok("grant_auxiliary_money");
        Assert.Equal(1, Day.auxiliaryMoneyGrants);
    }

    [Fact]
    public void DayTimerKeepsItsCapAndItsLastSeconds()
    {
        // 600 s days: at most 300 s may remain, and a removal must leave 5 s.
        Day.Network_timer = 330f;
        // From 330 the first add reaches 300, leaving 300 s, so a second add would pass the cap
        // and fails without change.
        Ok("add_day_time");
        Assert.Contains("Cannot add time", Failed("add_day_time"));
        Assert.Equal(300f, Day.Network_timer);
        // At 566 a removal of 30 would reach 596 and leave 4 s, so it fails; from 565 it reaches
        // 595 and leaves exactly 5 s.
        Day.Network_timer = 566f;
        Assert.Contains("Cannot remove time", Failed("remove_day_time"));
        Day.Network_timer = 565f;
        Ok("remove_day_time");
        Assert.Equal(595f, Day.Network_timer);
    }

    // --- 3 tables ---

    [Fact]
    public void TimedTableEffectsSetEveryTableThenRestoreIt()
    {
        GameBase[] tables = World.Tables;
        uint hot = fx.App.Send("casino_hot_table", 300);
        fx.App.WaitForEffect(hot, "Success");
        // Hot table multiplies each base value by 2.15: 0.4, 0.8 and 0.5 become 0.86, 1.72 and
        // 1.075, with rounding to three places absorbing float error; a second hot table while one
        // runs gets Retry.
        Assert.Equal([0.86f, 1.72f, 1.075f], tables.Select(t => MathF.Round(Estimated(t), 3)));
        fx.App.WaitForEffect(fx.App.Send("casino_hot_table", 300), "Retry");
        fx.App.WaitForEffect(hot, "Finished");
        Assert.Equal([0.4f, 0.8f, 0.5f], tables.Select(Estimated));

        // House crush and max-bet surge run together: while both are active every table shows 0.04
        // and a doubled max-bet multiplier, and after surge finishes the multiplier is 1 and the
        // base values are back.
        uint crush = fx.App.Send("casino_house_crush", 300);
        uint surge = fx.App.Send("casino_maxbet_surge", 300);
        fx.App.WaitForEffect(surge, "Success");
        Assert.All(tables, t => Assert.Equal(0.04f, Estimated(t)));
        Assert.All(tables, t => Assert.Equal(2d, t.MaxBetOverrideMultiplier));
        fx.App.WaitForEffect(surge, "Finished");
        Assert.All(tables, t => Assert.Equal(1d, t.MaxBetOverrideMultiplier));
        Assert.Equal([0.4f, 0.8f, 0.5f], tables.Select(Estimated));
    }

    [Fact]
    public void OopsMaxBetsPushesAffordableMaxBetsAlsoAfterABetIsSet()
    {
        GameBase[] tables = World.Tables;
        Money.balance = (BigNumber)300;
        uint oops = fx.App.Send("casino_oops_max_bets", 500);
        fx.App.WaitForEffect(oops, "Success");
        // With 300 in hand, tables 0 and 2 bet the full balance and table 1 stops at 200; the
        // roulette's total text and its Red button follow the new bet.
        Assert.Equal([300, 200, 300], tables.Select(t => t.currentBet.ToLong()));
        var roulette = (Roulette)tables[2];
        Assert.Equal("$300", roulette.totalBetText);
        Assert.Equal(300, GameObject.Find("Red").GetComponent<RouletteButton>().bet.ToLong());

        // While the effect runs, a bet of 20 is pushed back to the affordable maximum; after
        // Finished the same call keeps 20.
        tables[0].ServerSetBet((BigNumber)20);
        Assert.Equal(300, tables[0].currentBet.ToLong());
        fx.App.WaitForEffect(oops, "Finished");
        tables[0].ServerSetBet((BigNumber)20);
        Assert.Equal(20, tables[0].currentBet.ToLong());
    }

    [Fact]
    public void AffordableMaxKeepsToTheTableLimitsAndLeavesPlayingTables()
    {
        GameBase[] tables = World.Tables;
        // Table 1 is marked as playing and table 2 as holding a golden chip before the effect
        // starts, so each case of the assert below has its own table.
        tables[1].isPlaying = true;
        tables[2].isGoldenChipApplied = true;
        Money.balance = (BigNumber)5;
        uint oops = fx.App.Send("casino_oops_max_bets", 300);
        fx.App.WaitForEffect(oops, "Success");
        // Below the minimum the minimum is bet; a playing table keeps its bet; a golden chip takes the maximum.
        Assert.Equal([10, 0, 1000], tables.Select(t => t.currentBet.ToLong()));
        fx.App.WaitForEffect(oops, "Finished");
    }

    // --- 4 buffs, upgrades ---

    [Fact]
    public void BuffsAndUpgradesApplyToTheStreamersPlayer()
    {
        var buff = Me.GetComponent<PlayerBuff>();
        Ok("buff_immunity", 300);
        Ok("luck_tipsy_surge", 300);
        // applied holds (type, value, seconds) tuples; the 15 s and 30 s recorded differ from the
        // 300 ms sent with the codes.
        Assert.Equal([(PlayerBuffType.Immunity, 1f, 15f), (PlayerBuffType.Luck, 0.65f, 30f)], buff.applied);
        Ok("buff_drink_tipsy", 300);
        Assert.Equal(VoipManipulationManager.VoipFX.ChipmunkVoice, Me.GetComponent<PlayerVoiceFX>().current);

        UpgradeManager upgrades = UpgradeManager.Instance;
        // Insurance rises to 0.1, and the run reset brings it back to 0.
        Ok("upgrade_insurance_boost");
        Assert.Equal(0.1f, upgrades.GetUpgradeData(World.MirrorSteamId, PlayerUpgradeType.Insurance));
        Ok("upgrade_reset_run");
        Assert.Equal(0f, upgrades.GetUpgradeData(World.MirrorSteamId, PlayerUpgradeType.Insurance));
    }

    [Fact]
    public void ConfidenceNerfStopsAtItsFloorAndResetFailsAtDefaults()
    {
        UpgradeManager upgrades = UpgradeManager.Instance;
        Ok("upgrade_gamblers_confidence_nerf");
        // The nerf brings GamblersConfidence to 0.4, compared to four decimal places; a further
        // nerf fails with "Failed" and leaves 0.4, and a reset at defaults fails with its own
        // message.
        Assert.Equal(0.4f, upgrades.GetUpgradeData(World.MirrorSteamId, PlayerUpgradeType.GamblersConfidence), 4);
        Assert.Equal("Failed", Failed("upgrade_gamblers_confidence_nerf"));
        Assert.Equal(0.4f, upgrades.GetUpgradeData(World.MirrorSteamId, PlayerUpgradeType.GamblersConfidence), 4);
        Ok("upgrade_reset_run");
        Assert.Equal("Run upgrades are already at default values.", Failed("upgrade_reset_run"));
    }

    [Fact]
    public void AClientsBuffIsAppliedByTheHost()
    {
        // As a client, the buff and the upgrade are applied by the host yet land on the local
        // player and on World.MirrorSteamId.
        AsClient();
        Ok("buff_inspiring_melody", 300);
        Ok("upgrade_bonus_draw_boost");
        Assert.Equal([(PlayerBuffType.Boring, 0.4f, 15f)], Me.GetComponent<PlayerBuff>().applied);
        Assert.Equal(0.06f, UpgradeManager.Instance.GetUpgradeData(World.MirrorSteamId, PlayerUpgradeType.BonusDraw));
    }

    // --- 5 items ---

    [Fact]
    public void ItemsSpawnInFrontOfThePlayer()
    {
        Me.transform.position = new Vector3(502, 0, 503);
        Ok("spawn_bat");
        Ok("spawn_holy_statue");
        Ok("spawn_dice");
        Ok("spawn_debt_bag");
        Ok("spawn_bingbong");
        // The last five spawned objects are these items in send order; each must sit 1.35 ahead on
        // z and 0.08 up from (502, 0, 503) and start at rest.
        GameObject[] spawned = NetworkServer.Spawned.TakeLast(5).ToArray();
        Assert.NotNull(spawned[0].GetComponent<Bat>());
        Assert.NotNull(spawned[1].GetComponent<ImmunityCross>());
        Assert.NotNull(spawned[2].GetComponent<Dice>());
        Assert.NotNull(spawned[3].GetComponent<DebtBag>());
        Assert.Equal("BingBong Plush(Clone)", spawned[4].name);
        // 1.35 ahead, just above the floor.
        Assert.All(spawned, s => Assert.Equal(new Vector3(502, 0.08f, 504.35f), s.transform.position));
        Assert.All(spawned, s => Assert.Equal(Vector3.zero, s.GetComponent<Rigidbody>().linearVelocity));
    }

    [Fact]
    public void AClientsItemIsSpawnedByTheHost()
    {
        AsClient();
        // Counting Spawned first lets the two host-spawned objects be found at before and before +
        // 1, in send order.
        int before = NetworkServer.Spawned.Count;
        Ok("spawn_microphone");
        Ok("spawn_sledding_frog");
        Assert.NotNull(NetworkServer.Spawned[before].GetComponent<Microphone>());
        Assert.NotNull(NetworkServer.Spawned[before + 1].GetComponent<SleddingFrog>());
    }

    // --- 6 local player ---

    [Fact]
    public void MovementSpeedScalesTheLocalPlayerOnlyAndIsOffWhilePaused()
    {
        var controller = Me.GetComponent<PlayerController>();
        uint id = fx.App.Send("player_movement_fast", 600);
        fx.App.WaitForEffect(id, "Success");
        // Fast movement scales the current max speed by 1.5, from 5 to 7.5, and leaves the base
        // settings at 5; GameOver pauses the effect and restores 5 until play resumes.
        Assert.Equal(7.5f, controller.CurrentSettings.maxSpeed);
        Assert.Equal(5f, controller.settings.maxSpeed);
        GameStates playing = Tracker.CurrentState;
        Tracker.CurrentState = GameStates.GameOver;
        fx.App.WaitForEffect(id, "Paused");
        Assert.Equal(5f, controller.CurrentSettings.maxSpeed);
        Tracker.CurrentState = playing;
        fx.App.WaitForEffect(id, "Resumed");
        Assert.Equal(7.5f, controller.CurrentSettings.maxSpeed);
        fx.App.WaitForEffect(id, "Finished");
        Assert.Equal(5f, controller.CurrentSettings.maxSpeed);
        // After Finished both max speed and acceleration are at their base values.
        Assert.Equal(20f, controller.CurrentSettings.acceleration);
    }

    [Fact]
    public void VoiceAndCosmeticsChangeTheLocalPlayer()
    {
        var voice = Me.GetComponent<PlayerVoiceFX>();
        uint low = fx.App.Send("voice_low", 300);
        fx.App.WaitForEffect(low, "Success");
        // The 300 ms duration becomes 0.3 s of voice effect; voice_radio without a duration runs
        // 20 s.
        Assert.Equal((VoipManipulationManager.VoipFX.LowPitch, 0.3f), (voice.current, voice.seconds));
        fx.App.WaitForEffect(low, "Finished");
        Assert.Equal(VoipManipulationManager.VoipFX.None, voice.current);
        Ok("voice_radio");
        Assert.Equal((VoipManipulationManager.VoipFX.Radio, 20f), (voice.current, voice.seconds));
        Ok("voice_reset");
        Assert.Equal(VoipManipulationManager.VoipFX.None, voice.current);

        var wearing = Me.GetComponent<PlayerCustomization>();
        Ok("cosmetic_clear_hats");
        // Clearing hats leaves one worn item, 3; resetting the outfit empties it, and a random
        // piece adds exactly one.
        Assert.Equal([3], wearing.worn);
        Ok("cosmetic_reset_outfit");
        Assert.Empty(wearing.worn);
        Ok("cosmetic_random_piece");
        Assert.Single(wearing.worn);
    }

    // --- 7 relay ---

    [Fact]
    public void AClientsHostOnlyCodesRunOnTheHost()
    {
        AsClient();
        // As a client the host-only codes still change host state: the same -30 on the timer and
        // one auxiliary grant; at 570 a removal would reach 600 and leave nothing, so it fails.
        Ok("add_day_time");
        Assert.Equal(370f, Day.Network_timer);
        Ok("grant_auxiliary_money");
        Assert.Equal(1, Day.auxiliaryMoneyGrants);
        Day.Network_timer = 570f;
        Assert.Contains("Cannot remove time", Failed("remove_day_time"));

        GameBase[] tables = World.Tables;
        uint hot = fx.App.Send("casino_hot_table", 300);
        fx.App.WaitForEffect(hot, "Success");
        Assert.Equal(0.86f, Estimated(tables[0]), 3);
        // The host's timed effect is broadcast to the other player, and a crush while hot table
        // runs fails with BadGameState; once hot table finishes the crush succeeds.
        Assert.Contains(World.OtherPlayer.Received, m => m.GetType().Name == "PriroTiaGlobalTimedHudMsg");
        Assert.Equal("BadGameState", Failed("casino_house_crush"));
        fx.App.WaitForEffect(hot, "Finished");
        Assert.Equal(0.4f, Estimated(tables[0]));
        Ok("casino_house_crush", 300);
        Assert.Equal(0.04f, Estimated(tables[0]));
    }

    [Fact]
    public void ARelayedCodeWaitsForTheHostsReplyAndTheHostGatesCasinoPlay()
    {
        AsClient();
        // With the host's handler removed the relayed code gets no reply: it answers Retry, the
        // timer stays at the loaded 400, and resending under the same id gives Retry again.
        typeof(NetworkServer).GetMethod(nameof(NetworkServer.UnregisterHandler)).MakeGenericMethod(ModType("PriroTiaHostCcFromClient")).Invoke(null, null);
        uint id = fx.App.Send("add_day_time");
        fx.App.WaitForEffect(id, "Retry");
        Assert.Equal(400f, Day.Network_timer);

        fx.App.Send("add_day_time", id: id);
        fx.App.WaitForEffect(id, "Retry");

        // Starting the client again registers the handler anew, so the relay succeeds.
        AsClient();
        Ok("add_day_time");
        Assert.Equal(370f, Day.Network_timer);

        // At 600 the day is over, so table effects fail and the table keeps its 0.4.
        Day.Network_timer = 600f;
        Assert.Contains("active casino day", Failed("casino_hot_table", 300));
        Assert.Equal(0.4f, Estimated(World.Tables[0]));
    }

    /// <summary>The other player's game sends the mod's message (named, with its fields) to this host.</summary>
    private static void OtherPlayerSends(string message, params (string Field, object Value)[] fields)
    {
        // Builds the message by type name, sets public fields by name, and calls the generic
        // SendToServer, closed over the message type, on the other player's connection.
        object sent = Activator.CreateInstance(ModType(message));
        foreach (var (field, value) in fields) sent.GetType().GetField(field).SetValue(sent, value);
        typeof(NetworkConnectionToClient).GetMethod(nameof(NetworkConnectionToClient.SendToServer)).MakeGenericMethod(sent.GetType()).Invoke(World.OtherPlayer, [sent]);
    }

    /// <summary>The other player's game asks this host for a host-only code; the host replies to it.</summary>
    private static void FromOtherPlayer(byte kind, ushort effectCode, uint requestId, float seconds) =>
        OtherPlayerSends("PriroTiaHostCcFromClient", ("Kind", kind), ("EffectCode", effectCode), ("RequestId", requestId), ("DurationSeconds", seconds));

    private static byte LastReplyStatus()
    {
        // Takes the newest reply the other player received; Last throws if none has arrived.
        object reply = World.OtherPlayer.Received.Last(m => m.GetType().Name == "PriroTiaHostCcToClient");
        return (byte)reply.GetType().GetField("Status").GetValue(reply);
    }

    [Fact]
    public void HostedRelaySessionsConflictAndEndWithTheirTime()
    {
        const byte timedStart = 1, ok = 0, conflict = 2;
        const ushort houseCrush = 4, hotTable = 5;
        // A crush accepted for 0.3 s sets 0.04; a hot table sent while it runs is answered with
        // conflict, and after the crush ends the table returns to 0.4.
        FromOtherPlayer(timedStart, houseCrush, 501, 0.3f);
        Assert.Equal(ok, LastReplyStatus());
        Assert.Equal(0.04f, Estimated(World.Tables[0]));
        FromOtherPlayer(timedStart, hotTable, 502, 0.3f);
        Assert.Equal(conflict, LastReplyStatus());
        Engine.RunUntil(() => Estimated(World.Tables[0]) != 0.04f, 60);
        Assert.Equal(0.4f, Estimated(World.Tables[0]));
    }

    // --- 8 HUD ---

    [Fact]
    public void HudShowsToastsCountdownsPausedAndMirroredLines()
    {
        Ok("add_cash_100");
        uint id = fx.App.Send("buff_immunity", 3000);
        fx.App.WaitForEffect(id, "Success");
        Engine.RunFrame();
        // A cash toast and a colored countdown line both appear a frame after the effects start.
        Assert.Contains(HudLines(), l => l.Contains("+$100"));
        Assert.Contains(HudLines(), l => l.Contains("IMMUNITY AURA</color> - <color=#7CFFB2>3S"));
        // The host's broadcast reaches the other player, not the host: one start toast, drawn with its two shadows.
        Assert.Contains(World.OtherPlayer.Received, m => m.GetType().Name == "PriroTiaGlobalTimedHudCodeMsg");
        Assert.Equal(3, HudLines().Count(l => l == "Immunity aura"));
        GameStates playing = Tracker.CurrentState;
        Tracker.CurrentState = GameStates.GameOver;
        fx.App.WaitForEffect(id, "Paused");
        Engine.RunFrame();
        // GameOver pauses the effect, and its HUD line is marked as paused.
        Assert.Contains(HudLines(), l => l.Contains("IMMUNITY AURA") && l.Contains("(PAUSED)"));
        Tracker.CurrentState = playing;
        fx.App.WaitForEffect(id, "Resumed");

        // The other player's timed effect shows here as a mirrored line, and goes with its end.
        OtherPlayerSends("PriroTiaGlobalHudMirrorAnnounceFromClient", ("RequestId", 77u), ("Code", "voice_radio"), ("DurationSeconds", 9f));
        Engine.RunFrame();
        Assert.Contains(HudLines(), l => l.Contains("RADIO") && l.Contains("9S"));
        OtherPlayerSends("PriroTiaGlobalHudMirrorRemoveFromClient", ("RequestId", 77u));
        Engine.RunFrame();
        Assert.DoesNotContain(HudLines(), l => l.Contains("RADIO"));
        fx.App.WaitForEffect(id, "Finished", 240);
    }

    // --- 9 lifecycle ---

    [Fact]
    public void HandlersComeWithTheSessionAndGoWithIt()
    {
        // While hosting, the server and client handlers for the mod's messages are registered and
        // Mirror's static writer for the item request is set.
        Assert.True(HasServerHandler("PriroTiaHostCcFromClient"));
        Assert.True(HasServerHandler("PriroTiaItemGiveRequest"));
        Assert.True(HasServerHandler("PriroTiaStreamerEffectRequest"));
        Assert.True(HasServerHandler("PriroTiaGlobalHudMirrorAnnounceFromClient"));
        Assert.True(HasClientHandler("PriroTiaHostCcToClient"));
        Assert.True(HasClientHandler("PriroTiaGlobalTimedHudCodeMsg"));
        Assert.NotNull(typeof(Writer<>).MakeGenericType(ModType("PriroTiaItemGiveRequest")).GetField("write").GetValue(null));

        // Stopping the session unregisters them, and a code that needs the session then fails with
        // ImplementationError.
        World.StopMirrorSession();
        Assert.False(HasServerHandler("PriroTiaHostCcFromClient"));
        Assert.False(HasServerHandler("PriroTiaItemGiveRequest"));
        Assert.False(HasClientHandler("PriroTiaHostCcToClient"));
        Assert.False(HasClientHandler("PriroTiaGlobalTimedHudCodeMsg"));
        Assert.Equal("ImplementationError", Failed("spawn_bat"));
    }
}

/*
 * Exercises the mod's effects for the Il2CppScheduleOne game by sending codes through the
 * fixture's app connection and checking the local player, its health, movement and camera, crime
 * data, cash, NPCs, vehicles, banners and the phone app panel. Each test sends one or more codes,
 * waits for the app to report Success, Failure, Retry, Paused, Resumed or Finished for them, and
 * then checks the world. The whole "mod" collection shares one fixture and scene, so tests that
 * change player or game state put it back in finally blocks. This leaves later tests with an
 * alive, free, unwanted host at full health. Pausing is driven by switching the game state tracker
 * to GameOver and back to Field.
 */
namespace PriroTia.Tests;

using BepinControl;
using Il2CppFishNet;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Audio;
using Il2CppScheduleOne.Console;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.UI.Phone.ProductManagerApp;
using Il2CppScheduleOne.Vehicles;
using GameStateTracker = Last.Management.GameStateTracker;
using GameStates = Last.Management.GameStates;
using Newtonsoft.Json.Linq;
using PriroTia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Player = Il2CppScheduleOne.PlayerScripts.Player;
using PlayerMovement = Il2CppScheduleOne.PlayerScripts.PlayerMovement;

/// <summary>The effects of the game under Il2CppScheduleOne, through the main start.</summary>
[Collection("mod")]
public class Il2CppScheduleOneTests(ModFixture fx)
{
    /// <summary>
    /// Read on every access, so each test uses the current local player and its components.
    /// </summary>
    private static Player Me => Player.Local;
    private static PlayerHealth Health => Me.GetComponent<PlayerHealth>();
    private static PlayerMovement Movement => PlayerSingleton<PlayerMovement>.Instance;
    private static PlayerCamera View => PlayerSingleton<PlayerCamera>.Instance;
    /// <summary>
    /// The cash item in the inventory's cash slot; its Quantity is the balance that giveCash and
    /// takeCash change.
    /// </summary>
    private static CashInstance Cash => Me.GetComponent<PlayerInventory>().cashSlot.ItemInstance;
    private static GameStateTracker Tracker => Il2CppSystem.SingletonMonoBehaviour<GameStateTracker>.instance;

    /// <summary>Several effects run at once: waits until each has answered with the status.</summary>
    private void WaitForAll(uint[] ids, string status)
    {
        var seen = new HashSet<uint>();
        // Each matching id counts once, because seen.Add rejects repeats. The wait ends only when
        // every id in the array has reported the status, in any order.
        fx.App.WaitFor(m => (string)m["status"] == status && ids.Contains((uint)m["id"]) && seen.Add((uint)m["id"]) && seen.Count == ids.Length);
    }

    /// <summary>
    /// Every code is sent before any wait, so the effects run together with the same duration.
    /// </summary>
    private uint[] SendAll(long durationMs, params string[] codes) => codes.Select(c => fx.App.Send(c, durationMs: durationMs)).ToArray();

    /// <summary>
    /// Waits for that id's status and returns its message, which tests compare to the exact
    /// wording.
    /// </summary>
    private string Message(uint id, string status) => (string)fx.App.WaitForEffect(id, status)["message"];

    /// <summary>The banners the status-effect UI shows now.</summary>
    private static string[] Banners() =>
        GameObject.Find("EffectsContainer")?.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray() ?? [];

    [Fact]
    public void HealHurtAndKillChangeHealthAndRefuseWhereTheyCant()
    {
        try
        {
            // From 50, heal restores health to 100 and hurt takes 10; at 10 health hurt is refused
            // instead of killing.
            Health.CurrentHealth = 50;
            fx.App.WaitForEffect(fx.App.Send("playerHeal"), "Success");
            Assert.Equal(100, Health.CurrentHealth);
            Assert.Equal("Player is already at full health.", Message(fx.App.Send("playerHeal"), "Failure"));
            fx.App.WaitForEffect(fx.App.Send("playerHurt"), "Success");
            Assert.Equal(90, Health.CurrentHealth);
            Health.CurrentHealth = 10;
            Assert.Equal("Player too low on health to take damage.", Message(fx.App.Send("playerHurt"), "Failure"));
            // Once the player is dead, kill and heal both fail, each with its own message.
            fx.App.WaitForEffect(fx.App.Send("playerKill"), "Success");
            Assert.False(Health.IsAlive);
            Assert.Equal("Unable to kill the dead.", Message(fx.App.Send("playerKill"), "Failure"));
            Assert.Equal("Player is dead unable to be healed.", Message(fx.App.Send("playerHeal"), "Failure"));
        }
        finally
        {
            // Brings the player back to life at full health for later tests.
            Health.IsAlive = true;
            Health.CurrentHealth = 100;
        }
    }

    [Fact]
    public void MovementEffectsApplyAndAreUndoneOnPauseAndEnd()
    {
        // Five 600 ms effects at once; while they are active there is one named sprint blocker,
        // one 2x speed entry, gravity 0.2 and a jump multiplier of 1.6.
        uint[] first = SendAll(600, "noSprint", "freezePlayer", "noJump", "speedUp", "moonJump");
        WaitForAll(first, "Success");
        Assert.Contains("PriroTia_NoSprint", Movement.SprintBlockers);
        Assert.False(Movement.CanMove);
        Assert.False(Movement.CanJump);
        Assert.Equal(2f, Movement.MoveSpeedMultiplierStack.Entries.Single().Value);
        Assert.Equal(0.2f, Me.GravityMultiplier);
        Assert.Equal(1.6f, PlayerMovement.JumpMultiplier, 3);

        // GameOver pauses all five and removes their changes, Field resumes and reapplies them,
        // and Finished removes them for good.
        Tracker.CurrentState = GameStates.GameOver;
        WaitForAll(first, "Paused");
        Assert.Empty(Movement.SprintBlockers);
        Assert.True(Movement.CanMove && Movement.CanJump);
        Assert.Empty(Movement.MoveSpeedMultiplierStack.Entries);
        Assert.Equal(1f, Me.GravityMultiplier);
        Tracker.CurrentState = GameStates.Field;
        WaitForAll(first, "Resumed");
        Assert.False(Movement.CanMove);
        WaitForAll(first, "Finished");
        Assert.True(Movement.CanMove && Movement.CanJump);
        Assert.Equal(1f, PlayerMovement.JumpMultiplier);

        // The second set forces sprinting without stamina and adds one 0.4 speed entry and gravity
        // 3; all of it is cleared when the set finishes.
        uint[] second = SendAll(300, "forceSprint", "speedDown", "heavyGravity");
        WaitForAll(second, "Success");
        Assert.True(Movement.ForceSprint);
        Assert.False(PlayerMovement.SprintingRequiresStamina);
        Assert.Equal(0.4f, Movement.MoveSpeedMultiplierStack.Entries.Single().Value);
        Assert.Equal(3f, Me.GravityMultiplier);
        WaitForAll(second, "Finished");
        Assert.False(Movement.ForceSprint);
        Assert.True(PlayerMovement.SprintingRequiresStamina);
        Assert.Empty(Movement.MoveSpeedMultiplierStack.Entries);
        Assert.Equal(1f, Me.GravityMultiplier);
    }

    [Fact]
    public void BodyAndViewEffectsScaleHideAndTurnTheCamera()
    {
        // Tiny scales the player to 0.4 while running.
        uint tiny = fx.App.Send("playerTiny", durationMs: 300);
        fx.App.WaitForEffect(tiny, "Success");
        Assert.Equal(Vector3.one * 0.4f, Me.transform.localScale);
        fx.App.WaitForEffect(tiny, "Finished");

        // A roof 100 units up is out of reach; moving it to 4 units while giant (2.2) runs brings
        // the scale down to 1.45, and the test waits up to 60 real-time frames for that.
        var roof = new GameObject("Roof").AddComponent<Collider>();
        roof.transform.position = new Vector3(0, 100, 0);
        roof.size = new Vector3(10, 1, 10);
        try
        {
            uint giant = fx.App.Send("playerGiant", durationMs: 1500);
            fx.App.WaitForEffect(giant, "Success");
            Assert.Equal(Vector3.one * 2.2f, Me.transform.localScale);
            roof.transform.position = new Vector3(0, 4, 0);
            StandIn.Engine.RunUntil(() => Me.transform.localScale == Vector3.one * 1.45f, 60, realTime: true);
            Assert.Equal(Vector3.one * 1.45f, Me.transform.localScale);
            fx.App.WaitForEffect(giant, "Finished");
            Assert.Equal(Vector3.one, Me.transform.localScale);
        }
        finally { UnityEngine.Object.Destroy(roof.gameObject); }

        // Tunnel vision narrows the field of view from 60 to 25, invisible hides the player and
        // flip turns the camera 180° about z; the test runs one frame after Success and after
        // Finished before checking the camera.
        uint[] view = SendAll(300, "tunnelVision", "playerInvisible", "flipScreen");
        WaitForAll(view, "Success");
        StandIn.Engine.RunFrame();
        Assert.Equal(25f, View.Camera.fieldOfView);
        Assert.False(Me.Visible);
        Assert.True(View.Camera.transform.rotation == Quaternion.Euler(0, 0, 180));
        WaitForAll(view, "Finished");
        StandIn.Engine.RunFrame();
        Assert.Equal(60f, View.Camera.fieldOfView);
        Assert.True(Me.Visible);
        Assert.True(View.Camera.transform.rotation == Quaternion.identity);

        // fishEye widens the field of view to 120 and puts it back to 60.
        uint fishEye = fx.App.Send("fishEye", durationMs: 300);
        fx.App.WaitForEffect(fishEye, "Success");
        Assert.Equal(120f, View.Camera.fieldOfView);
        fx.App.WaitForEffect(fishEye, "Finished");
        Assert.Equal(60f, View.Camera.fieldOfView);
    }

    [Fact]
    public void EachPlayerStatusIsAppliedThenCleared()
    {
        // 35 statuses, each sent as "player_" plus its name for 500 ms. While they run, the
        // player's statuses sorted must equal this list sorted, so each appears once, and all are
        // gone afterwards.
        string[] statuses = ["Spicy", "AntiGravity", "Athletic", "Balding", "BrightEyed", "Calming", "CalorieDense", "Cyclopean",
            "Disorienting", "Electrifying", "Energizing", "Euphoric", "Explosive", "Focused", "Foggy", "Gingeritis", "Glowie",
            "Jennerising", "Laxative", "Lethal", "LongFaced", "Munchies", "Paranoia", "Refreshing", "Schizophrenic", "Sedating",
            "Seizure", "Shrinking", "Slippery", "Smelly", "Sneaky", "ThoughtProvoking", "Toxic", "TropicThunder", "Zombifying"];
        uint[] ids = SendAll(500, statuses.Select(s => "player_" + s).ToArray());
        WaitForAll(ids, "Success");
        Assert.Equal(statuses.Order(), Me.Statuses.Order());
        WaitForAll(ids, "Finished");
        Assert.Empty(Me.Statuses);
    }

    [Fact]
    public void AStatusThePlayerIsUnderIsRefusedAndSchizophrenicClearsItsFlagsAndSound()
    {
        try
        {
            // A second Paranoia while the first runs fails and leaves a single entry.
            uint first = fx.App.Send("player_Paranoia", durationMs: 300);
            fx.App.WaitForEffect(first, "Success");
            Assert.Equal("Player is already under the influence of Paranoia effect.", Message(fx.App.Send("player_Paranoia", durationMs: 300), "Failure"));
            Assert.Equal(["Paranoia"], Me.Statuses);
            fx.App.WaitForEffect(first, "Finished");

            uint id = fx.App.Send("player_Schizophrenic", durationMs: 300);
            fx.App.WaitForEffect(id, "Success");
            // The test sets disorientation and audio distortion while Schizophrenic runs; when it
            // finishes, these flags and its own are all off.
            Me.Disoriented = true;
            Singleton<AudioManager>.Instance.SetDistorted(true, 0f);
            fx.App.WaitForEffect(id, "Finished");
            Assert.False(Me.Disoriented || Me.Schizophrenic || Singleton<AudioManager>.Instance.Distorted);
        }
        finally { Me.Paranoid = false; }
    }

    [Fact]
    public void CrimeEffectsArrestChangeTheWantedLevelAndLawAndSendPolice()
    {
        try
        {
            // A second arrest while the player is arrested fails.
            fx.App.WaitForEffect(fx.App.Send("playerArrest"), "Success");
            Assert.True(Me.IsArrested);
            Assert.Equal("Unable to arrest player while they are arrested.", Message(fx.App.Send("playerArrest"), "Failure"));

            // Two raises from None reach Medium, one lower goes back to Low and clear goes to
            // None.
            fx.App.WaitForEffect(fx.App.Send("raiseWanted"), "Success");
            fx.App.WaitForEffect(fx.App.Send("raiseWanted"), "Success");
            Assert.Equal(EPursuitLevel.Medium, Me.CrimeData.CurrentPursuitLevel);
            fx.App.WaitForEffect(fx.App.Send("lowerWanted"), "Success");
            Assert.Equal(EPursuitLevel.Low, Me.CrimeData.CurrentPursuitLevel);
            fx.App.WaitForEffect(fx.App.Send("clearWanted"), "Success");
            Assert.Equal(EPursuitLevel.None, Me.CrimeData.CurrentPursuitLevel);

            // setLawIntensity_N sets the law intensity to N.
            fx.App.WaitForEffect(fx.App.Send("setLawIntensity_10"), "Success");
            Assert.Equal(10f, NetworkSingleton<LawManager>.Instance.Intensity);
            fx.App.WaitForEffect(fx.App.Send("setLawIntensity_0"), "Success");
            Assert.Equal(0f, NetworkSingleton<LawManager>.Instance.Intensity);

            // The officers in the first station's pool leave it, become active, pursue the player
            // and stand within 8 units; up to 30 frames run until every officer is pursuing.
            PoliceStation station = PoliceStation.PoliceStations[0];
            var officers = station.OfficerPool.ToArray();
            fx.App.WaitForEffect(fx.App.Send("spawnPolice"), "Success");
            StandIn.Engine.RunUntil(() => officers.All(o => o.PursuitTarget == Me), 30);
            Assert.Empty(station.OfficerPool);
            Assert.All(officers, o => Assert.True(o.gameObject.activeSelf && o.Activated && o.PursuitTarget == Me));
            Assert.All(officers, o => Assert.True(Vector3.Distance(o.transform.position, Me.transform.position) < 8f));
        }
        finally
        {
            Me.IsArrested = false;
            Me.CrimeData.CurrentPursuitLevel = EPursuitLevel.None;
        }
    }

    [Fact]
    public void WantedLevelsAreRefusedAtTheirEnds()
    {
        try
        {
            // With no wanted level, both clear and lower fail; at Lethal, the top level, raise
            // fails and the level stays.
            Assert.Equal("Player is not currently wanted.", Message(fx.App.Send("clearWanted"), "Failure"));
            Assert.Equal("Player is not currently wanted.", Message(fx.App.Send("lowerWanted"), "Failure"));
            Me.CrimeData.CurrentPursuitLevel = EPursuitLevel.Lethal;
            Assert.Equal("Player is at highest wanted level.", Message(fx.App.Send("raiseWanted"), "Failure"));
            Assert.Equal(EPursuitLevel.Lethal, Me.CrimeData.CurrentPursuitLevel);
        }
        finally { Me.CrimeData.CurrentPursuitLevel = EPursuitLevel.None; }
    }

    [Fact]
    public void WorldEffectsSetTheTimeSpawnVehiclesOnARoadTeleportAndDrugTheNearestNpc()
    {
        try
        {
            // The code suffix is the time as HHMM, read back as an integer (0700 gives 700).
            foreach ((string code, int time) in new[] { ("setTime_0700", 700), ("setTime_1200", 1200), ("setTime_2000", 2000) })
            {
                fx.App.WaitForEffect(fx.App.Send(code), "Success");
                Assert.Equal(time, NetworkSingleton<TimeManager>.Instance.CurrentTime);
            }

            // Six models are spawned in turn, and the vehicles found must carry the same codes as
            // an ordered sequence.
            string[] models = ["shitbox", "veeper", "bruiser", "dinkler", "hounddog", "cheetah"];
            foreach (string model in models) fx.App.WaitForEffect(fx.App.Send("spawnVehicle_" + model), "Success");
            Assert.Equal(models, UnityEngine.Object.FindObjectsOfType<LandVehicle>().Select(v => v.VehicleCode));
            // Off the road at z = 90, the spawn answers Retry.
            Me.transform.position = new Vector3(0, 0, 90);
            Assert.Equal("Can only spawn while the player is on the road/sidewalk.", Message(fx.App.Send("spawnVehicle_veeper"), "Retry"));

            // Each named place teleports the player to its exact position; sitting in a vehicle
            // blocks teleport with a Failure.
            foreach ((string place, Vector3 at) in Teleport.Places.ToArray())
            {
                fx.App.WaitForEffect(fx.App.Send("teleport_" + place), "Success");
                Assert.Equal(at, Me.transform.position);
            }
            Me.CurrentVehicle = UnityEngine.Object.FindObjectOfType<LandVehicle>();
            Assert.Equal("Unable to teleport while player is in a vehicle.", Message(fx.App.Send("teleport_rv"), "Failure"));
            Me.CurrentVehicle = null;

            // From the origin, the Neighbour is the nearest NPC; drugging gives it at least one
            // status with no repeats, and a banner names it.
            Me.transform.position = Vector3.zero;
            NPC neighbour = NPCManager.NPCRegistry.Single(n => n.name == "Neighbour");
            fx.App.WaitForEffect(fx.App.Send("drugNPC"), "Success");
            Assert.NotEmpty(neighbour.Statuses);
            Assert.Equal(neighbour.Statuses.Distinct(), neighbour.Statuses);
            Assert.Contains("Drugged Neighbour!", Banners());
            // At 3 units it counts as too far, while at 1 unit it was in range.
            neighbour.transform.position = new Vector3(3, 0, 0);
            Assert.Equal("The closest NPC is too far away.", Message(fx.App.Send("drugNPC"), "Failure"));
        }
        finally
        {
            // Puts the player and the Neighbour back where the other tests place them, and removes
            // every spawned vehicle.
            Me.transform.position = Vector3.zero;
            NPCManager.NPCRegistry.Single(n => n.name == "Neighbour").transform.position = new Vector3(1, 0, 0);
            foreach (LandVehicle vehicle in UnityEngine.Object.FindObjectsOfType<LandVehicle>()) UnityEngine.Object.Destroy(vehicle.gameObject);
        }
    }

    [Fact]
    public void CashIsGivenAndTakenAndATakeBeyondTheBalanceIsRefused()
    {
        float before = Cash.Quantity;
        // Gives 100 + 1000 + 10000 = 11100 and then takes the same amounts back, ending at the
        // starting balance.
        foreach (string amount in new[] { "100", "1000", "10000" }) fx.App.WaitForEffect(fx.App.Send("giveCash_" + amount), "Success");
        Assert.Equal(before + 11100, Cash.Quantity);
        foreach (string amount in new[] { "100", "1000", "10000" }) fx.App.WaitForEffect(fx.App.Send("takeCash_" + amount), "Success");
        Assert.Equal(before, Cash.Quantity);
        // With 600, taking 1000 fails and the balance is unchanged.
        Cash.Quantity = 600;
        try
        {
            Assert.Equal("Not enough cash to take.", Message(fx.App.Send("takeCash_1000"), "Failure"));
            Assert.Equal(600, Cash.Quantity);
        }
        finally { Cash.Quantity = before; }
    }

    [Fact]
    public void LevelRestartSucceedsAndTextsThroughTheNpcItNames()
    {
        // Restart succeeds with no NPC of that name; once YourNPCName exists, a restart sends it
        // exactly one text.
        fx.App.WaitForEffect(fx.App.Send("level_restart"), "Success");
        NPC npc = StandIn.World.AddScheduleNpc("YourNPCName", new Vector3(500, 0, 500));
        try
        {
            fx.App.WaitForEffect(fx.App.Send("level_restart"), "Success");
            Assert.Equal(["Hello Customer!"], npc.Texts);
        }
        finally
        {
            NPCManager.NPCRegistry.Remove(npc);
            UnityEngine.Object.Destroy(npc.gameObject);
        }
    }

    [Fact]
    public void OnAClientTimeAndVehicleCodesFailAndTheAppIsToldAndPoliceNeedTheServer()
    {
        // Making the player a client that is not the server causes setTime to fail and the app to
        // be told that host-only codes are not selectable.
        Me.IsHost = false;
        InstanceFinder.IsServer = false;
        try
        {
            uint id = fx.App.Send("setTime_0700");
            JObject update = null, failure = null;
            // The conditional stores every EffectUpdate in update and this id's reply in failure;
            // the wait ends once both are set, in either order.
            fx.App.WaitFor(m => ((string)m["type"] == "EffectUpdate" ? update = m : (uint?)m["id"] == id ? failure = m : null) != null && update != null && failure != null);
            Assert.Equal("NotSelectable", (string)update["status"]);
            Assert.Contains("setTime_1200", update["ids"].Values<string>());
            Assert.Contains("spawnVehicle_cheetah", update["ids"].Values<string>());
            Assert.Equal("Failure", (string)failure["status"]);
            Assert.Equal("Can only adjust time on the host.", (string)failure["message"]);
            // Vehicle spawns fail and leave no vehicle, and police need the server.
            Assert.Equal("Can only spawn cars on the host player.", Message(fx.App.Send("spawnVehicle_shitbox"), "Failure"));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<LandVehicle>());
            Assert.Equal("Only the host can spawn police.", Message(fx.App.Send("spawnPolice"), "Failure"));
        }
        finally
        {
            Me.IsHost = true;
            InstanceFinder.IsServer = true;
        }
    }

    [Fact]
    public void EffectBannersShowOnTheStatusEffectUiAndGo()
    {
        // A 300 ms noJump shows its banner while running and removes it when finished.
        uint id = fx.App.Send("noJump", durationMs: 300);
        fx.App.WaitForEffect(id, "Success");
        Assert.Contains("You can't jump!", Banners());
        fx.App.WaitForEffect(id, "Finished");
        Assert.Empty(Banners());

        // Message time drops to 0.2 s, so the setTime_1200 banner is gone within 30 frames; the
        // earlier clearWanted Failure adds no banner, so only one is shown.
        float seconds = ModSettings.MessageSeconds;
        ModSettings.MessageSeconds = 0.2f;
        try
        {
            fx.App.WaitForEffect(fx.App.Send("clearWanted"), "Failure");
            fx.App.WaitForEffect(fx.App.Send("setTime_1200"), "Success");
            Assert.Equal(["Set time to Noon"], Banners());
            StandIn.Engine.RunUntil(() => Banners().Length == 0, 30);
            Assert.Empty(Banners());

            // With messages off, a successful effect shows no banner.
            ModSettings.ShowMessages = false;
            fx.App.WaitForEffect(fx.App.Send("setTime_2000"), "Success");
            Assert.Empty(Banners());
        }
        finally
        {
            ModSettings.ShowMessages = true;
            ModSettings.MessageSeconds = seconds;
        }
    }

    [Fact]
    public void FreezingInAVehicleRetriesAndLeavesTheMovementFree()
    {
        // Freezing while driving answers Retry, and CanMove, set false just before, is true
        // afterwards.
        Me.CurrentVehicle = new GameObject("car").AddComponent<LandVehicle>();
        Movement.CanMove = false;
        try
        {
            Assert.Equal("Unable to freeze the player while they are driving.", Message(fx.App.Send("freezePlayer", durationMs: 300), "Retry"));
            Assert.True(Movement.CanMove);
        }
        finally
        {
            UnityEngine.Object.Destroy(Me.CurrentVehicle.gameObject);
            Me.CurrentVehicle = null;
        }
    }

    [Fact]
    public void ThePhoneAppShowsTheModItsTogglesAndTheRunningEffects()
    {
        // The panel is named PriroTiaApp, and both its app name and icon label read PriroTia.
        GameObject panel = GameObject.Find("PriroTiaApp");
        ProductManagerApp app = panel.GetComponent<ProductManagerApp>();
        Assert.Equal("PriroTia", app.AppName);
        Assert.Equal("PriroTia", app.appIconButton.transform.Find("Label").GetComponent<Text>().text);
        app.isOpen = true;
        // Local helpers read every text on the panel, find a button's Value text by its Label
        // text, and click a button through its onClick.
        string[] Texts() => panel.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        Text Value(string label) => panel.GetComponentsInChildren<Button>()
            .Single(b => b.transform.Find("Label").GetComponent<Text>().text == label).transform.Find("Value").GetComponent<Text>();
        void Click(string label) => Value(label).transform.parent.GetComponent<Button>().onClick.Invoke();
        try
        {
            // Waits up to 900 real-time frames for timed effects from earlier tests to end and for
            // the panel to show Nothing running.
            StandIn.Engine.RunUntil(() => Scheduler.ActiveTimedEffects().Length == 0 && Texts().Contains("Nothing running"), 900, realTime: true);
            Assert.Contains("Connected", Texts());
            Assert.Contains("v1.3.0.0", Texts());
            Assert.Contains("Game state: Ready", Texts());
            Assert.Contains("Nothing running", Texts());
            // Effect messages toggles ShowMessages between ON and OFF; Message time cycles 5s,
            // 10s, 3s.
            Assert.Equal("ON", Value("Effect messages").text);
            Click("Effect messages");
            Assert.False(ModSettings.ShowMessages);
            Assert.Equal("OFF", Value("Effect messages").text);
            Click("Effect messages");
            Assert.Equal("5s", Value("Message time").text);
            Click("Message time");
            Assert.Equal("10s", Value("Message time").text);
            Click("Message time");
            Assert.Equal("3s", Value("Message time").text);

            // Five running effects show as three rows plus "+2 more", with a 5s time shown.
            uint[] ids = SendAll(5000, "noJump", "speedUp", "tunnelVision", "playerInvisible", "moonJump");
            WaitForAll(ids, "Success");
            StandIn.Engine.RunUntil(() => Texts().Contains("+2 more"), 60, realTime: true);
            Assert.Contains("5s", Texts());
            // GameOver makes every effect report Paused, and the panel then shows "paused".
            Tracker.CurrentState = GameStates.GameOver;
            WaitForAll(ids, "Paused");
            StandIn.Engine.RunUntil(() => Texts().Contains("paused"), 60, realTime: true);
            Assert.Contains("paused", Texts());
            Tracker.CurrentState = GameStates.Field;
            // A Stop request for each id ends the effects early, and each reports Finished.
            foreach (uint id in ids) fx.App.Send(null, type: ConnectorLib.JSON.RequestType.Stop, id: id);
            WaitForAll(ids, "Finished");

            // Reconnect shows a banner, and the Reconnecting... text is still there after 30
            // frames, until the app accepts the mod again.
            Click("Reconnect");
            Assert.Contains("Reconnecting to PriroTia...", Banners());
            StandIn.Engine.RunUntil(() => !Texts().Contains("Reconnecting..."), 30, realTime: true);
            Assert.Contains("Reconnecting...", Texts());
            fx.App.AcceptMod();
            Assert.True(fx.App.IsConnected);
        }
        finally
        {
            // Restores the game state, message settings and closed app for later tests.
            Tracker.CurrentState = GameStates.Field;
            ModSettings.ShowMessages = true;
            ModSettings.MessageSeconds = 5f;
            app.isOpen = false;
        }
    }
}

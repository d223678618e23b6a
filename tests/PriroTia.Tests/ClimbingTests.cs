using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using PriroTia.Delegates.Effects.Implementations;
using UnityEngine;
using static BepinControl.RPCCommands;
namespace PriroTia.Tests;

using World = StandIn.World;

/// <summary>
/// The Character/CharacterAfflictions family through the running mod: the local player's status,
/// revives, emotes, falls and balloons; movement and size undone in time; items spawned, dropped
/// and removed; the host's spawns and storms; a client's requests to the host and the host's
/// answers; the host's handlers following the master client.
/// </summary>
[Collection("mod")]
public class ClimbingTests
{
    /// <summary>
    /// The fixture is kept rather than its App, because RestartApp replaces App; each call reads
    /// fx.App afresh.
    /// </summary>
    private readonly ModFixture fx;

    /// <summary>The objects there were before the test.</summary>
    private readonly HashSet<UnityEngine.Object> before;

    /// <summary>
    /// The local climber that player effects act on.
    /// </summary>
    private static Character Me => World.Climber;

    /// <summary>Each test starts from the loaded climbing world, in its room, with no storm.</summary>
    public ClimbingTests(ModFixture fx)
    {
        this.fx = fx;
        // The room, the bus and the custom events come up over frames after the load, so the wait
        // must finish before any request.
        World.LoadClimbing();
        Until(() => PhotonNetwork.InRoom && MessageHandler.instance != null && CustomEventSystem.Instance.GetRegisteredEvents().Count > 0);
        // Storm state lives on StormEffect itself and outlasts a test, so it is cleared here; a
        // storm would otherwise make the next storm request fail.
        StormEffect.SetStormActive(false);
        // The snapshot follows the load, so the world's own objects are excluded from Spawned.
        before = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => (UnityEngine.Object)t.gameObject).ToHashSet();
    }

    /// <summary>
    /// Same as the bus tests' wait, but with an adjustable frame limit.
    /// </summary>
    private static void Until(Func<bool> done, int frames = 300)
    {
        StandIn.Engine.RunUntil(done, frames, realTime: true);
        Assert.True(done());
    }

    /// <summary>
    /// Send returns the request id, and WaitForEffect fails the test unless that id reports Success
    /// within 600 frames. Durations are in milliseconds.
    /// </summary>
    private void Ok(string code, long? durationMs = null) => fx.App.WaitForEffect(fx.App.Send(code, durationMs), "Success");

    /// <summary>
    /// As Ok, but expects the Failure status for the request.
    /// </summary>
    private void Fails(string code) => fx.App.WaitForEffect(fx.App.Send(code), "Failure");

    /// <summary>The copies of the prefab made during the test.</summary>
    private GameObject[] Spawned(string prefab) =>
        UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == prefab + "(Clone)" && !before.Contains(g)).ToArray();

    /// <summary>Runs body in a Photon session of actors 1 (local) and 2 whose host is actor 1 or 2; ends it afterwards.</summary>
    private void InSession(int master, Action body)
    {
        // The session ends in finally even if body throws.
        World.StartSession(master);
        try { body(); }
        finally { World.EndSession(); }
    }

    /// <summary>The bus messages sent to actor 2 so far.</summary>
    private static JObject[] SentToOther() =>
        PhotonNetwork.Sent.ToArray().Where(s => s.To.ActorNumber == 2 && s.Method == "OnNetworkMessageRPC").Select(s => JObject.Parse((string)s.Args[0])).ToArray();

    /// <summary>
    /// Takes any object, so a test can shape a message freely, for example with the status at the
    /// top level of a response.
    /// </summary>
    private static void FromOther(object message) =>
        MessageHandler.networkView.DeliverRPC(PhotonNetwork.CurrentRoom.GetPlayer(2), "OnNetworkMessageRPC", JsonConvert.SerializeObject(message));

    /// <summary>
    /// Statuses rise in steps and stop at 1; a request at the cap fails.
    /// </summary>
    [Fact]
    public void StatusesRiseToTheirCapAndTimedAfflictionsAreAdded()
    {
        CharacterAfflictions afflictions = Me.refs.afflictions;
        Ok("player_status_poison");
        // Poison goes from 0 to 0.2; the 4 is the decimal places compared.
        Assert.Equal(0.2f, afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Poison), 4);
        // Cold is set to 0.9 directly, so the request lifts it to the cap of 1 and the next cold
        // request fails.
        afflictions.currentStatuses[(int)CharacterAfflictions.STATUSTYPE.Cold] = 0.9f;
        Ok("player_status_cold");
        Assert.Equal(1f, afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Cold), 4);
        Fails("player_status_cold");
        Ok("player_status_die");
        Assert.Equal(1f, afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury), 4);
        Ok("player_status_glow");
        Assert.Equal(Peak.Afflictions.Affliction.AfflictionType.Glowing, Assert.Single(afflictions.afflictionList).afflictionType);
        // Four requests succeeded and one failed; pushedTo holds four entries.
        Assert.Equal(4, afflictions.pushedTo.Count);
    }

    [Fact]
    public void RevivesBringTheDeadBackAboveAHead()
    {
        // A revive fails while the player is not passed out.
        Fails("player_revive");
        Me.data.fullyPassedOut = true;
        Me.refs.afflictions.currentStatuses[0] = 1f;
        Ok("player_revive");
        Assert.False(Me.data.fullyPassedOut);
        Assert.Equal(0f, Me.refs.afflictions.currentStatuses[0]);
        // The revived climber is placed at (0, 15.6, 0).
        Assert.Equal(new Vector3(0, 15.6f, 0), Me.transform.position);

        // The dead teammate is revived and placed 4 units above the local climber's head. A second
        // request finds no one left to revive and fails.
        Ok("revive_random_player");
        Assert.False(World.Teammate.data.dead);
        Assert.Equal(Me.Head + Vector3.up * 4f, World.Teammate.transform.position);
        Fails("revive_random_player");
    }

    [Fact]
    public void EmoteSlipAndBalloons()
    {
        Ok("force_emote");
        // The emote is one of two, so the test accepts either.
        Assert.Contains(Assert.Single(Me.refs.animations.emotes), new[] { "A_Scout_Emote_BackFlip", "A_Scout_Emote_PlayDead" });
        Me.data.isRopeClimbing = true;
        // Rope climbing blocks an emote.
        Fails("force_emote");

        Ok("bananaSlip");
        // A slip makes the player fall for 2 seconds and adds fixed forces: 1500 up at the hip,
        // 200 up and 200 forward at the left arm.
        Assert.Equal(2f, Me.fallSeconds);
        Assert.Equal(new Vector3(0, 1500, 0), Me.bodyparts[BodypartType.Hip].addedForce);
        Assert.Equal(new Vector3(0, 200, 200), Me.bodyparts[BodypartType.Arm_L].addedForce);

        CharacterBalloons balloons = Me.GetComponent<CharacterBalloons>();
        Ok("add_balloon");
        Ok("add_balloon");
        Assert.Equal(2, balloons.tiedBalloons.Count);
        Ok("remove_balloon");
        Ok("remove_balloon");
        Assert.Empty(balloons.tiedBalloons);
        // A remove with no balloons left fails.
        Fails("remove_balloon");
    }

    [Fact]
    public void MovementAndSizeAreUndoneAfterTheRequestsTime()
    {
        CharacterMovement movement = Me.GetComponent<CharacterMovement>();
        // Each effect first runs without a duration, then again with a 300 ms duration.
        foreach (string code in new[] { "player_speed_fast", "player_gravity_floaty", "big_player", "giant_player" }) Ok(code);
        Ok("player_speed_fast", 300);
        Ok("player_gravity_floaty", 300);
        Ok("big_player", 300);
        Ok("giant_player", 300);
        // Fast speed doubles both multipliers, floaty gravity zeroes both gravities, big scales
        // the player to 1.4 and giant scales the Body child to 4.
        Assert.Equal((2f, 2f), (movement.movementModifier, movement.sprintMultiplier));
        Assert.Equal((0f, 0f), (movement.jumpGravity, movement.maxGravity));
        Assert.Equal(Vector3.one * 1.4f, Me.transform.localScale);
        Assert.Equal(Vector3.one * 4f, Me.transform.Find("Body").localScale);
        // A slow request while fast is active answers Retry rather than Success or Failure.
        fx.App.WaitForEffect(fx.App.Send("player_speed_slow", 300), "Retry");
        // Within 300 frames every change is back at its base value.
        Until(() => movement.movementModifier == 1f && movement.jumpGravity == 1f && Me.transform.localScale == Vector3.one && Me.transform.Find("Body").localScale == Vector3.one);
        Ok("player_gravity_heavy", 300);
        // Heavy gravity sets a jump impulse of 25 and a maximum gravity of −50, then goes back to
        // 1.
        Assert.Equal((25f, -50f), (movement.jumpImpulse, movement.maxGravity));
        Until(() => movement.jumpImpulse == 1f);

        // A timed effect reports twice for the same id: Success when it starts, Finished when it
        // ends.
        uint id = fx.App.Send("reverse_controls", 300);
        fx.App.WaitForEffect(id, "Success");
        Assert.Equal("Controls inverted!", GameNotifications.shown.Last());
        fx.App.WaitForEffect(id, "Finished");
        Assert.Equal("Controls restored.", GameNotifications.shown.Last());
    }

    [Fact]
    public void ItemsAreSpawnedDroppedAndRemoved()
    {
        // The codes come from SpawnItemEffect's own Effect attribute, so every code it declares is
        // requested.
        string[] codes = typeof(SpawnItemEffect).GetCustomAttributes(typeof(Delegates.Effects.EffectAttribute), false)
            .Cast<Delegates.Effects.EffectAttribute>().Single().IDs;
        var ids = codes.Select(code => fx.App.Send(code)).ToHashSet();
        // Each Success removes its id from the set. The match only succeeds when the set becomes
        // empty, so every spawn must report within 1200 frames.
        fx.App.WaitFor(m => m["id"] != null && (string)m["status"] == "Success" && ids.Remove((uint)m["id"]) && ids.Count == 0, 1200);
        Assert.Equal(new Vector3(0, 11, 1.5f), Assert.Single(Spawned("Lantern")).transform.position);
        Assert.Equal(15f, Assert.Single(Spawned("BeeSwarm")).GetComponent<global::BeeSwarm>().angrySeconds);
        Ok("spawn_food");

        Player player = Me.player;
        // Berry copies are counted before the drop, so the drop must add exactly one more.
        int berries = Spawned("Apple Berry Red").Length;
        Ok("drop_item");
        Assert.True(player.itemSlots[0].IsEmpty());
        Assert.Null(Me.data.currentItem);
        Assert.Equal(berries + 1, Spawned("Apple Berry Red").Length);
        Ok("remove_item_rope");
        Assert.True(player.itemSlots[1].IsEmpty());
        // Once the rope slot is empty, removing the rope fails.
        Fails("remove_item_rope");
        // At this point drop_all_items fails; the next test shows it succeeding on a freshly
        // loaded world.
        Fails("drop_all_items");
        Ok("remove_item_backpack");
        Assert.True(player.backpackSlot.IsEmpty());
        // After the backpack is removed, two Backpack copies made during this test exist.
        Assert.Equal(2, Spawned("Backpack").Length);
    }

    [Fact]
    public void DropAllTakesTheBackpackOnlyWhenAsked()
    {
        // Without the backpack suffix, every item slot is emptied but the backpack stays.
        Ok("drop_all_items");
        Assert.All(Me.player.itemSlots, s => Assert.True(s.IsEmpty()));
        Assert.False(Me.player.backpackSlot.IsEmpty());
        Ok("drop_all_items_backpack");
        Assert.True(Me.player.backpackSlot.IsEmpty());
    }

    [Fact]
    public void TheHostSpawnsCreaturesAndHazards()
    {
        Ok("beeSwarm");
        Assert.Equal(15f, Assert.Single(Spawned("BeeSwarm")).GetComponent<global::BeeSwarm>().angrySeconds);
        foreach (string code in new[] { "spawn_vine_plane", "spawn_shaky_rock", "spawn_scorpion", "spawn_tumbleweed", "spawn_zombie" }) Ok(code);
        // The filter keeps each name with exactly one copy, so the lists are equal only when each
        // hazard was spawned once.
        Assert.Equal(["VinePlane", "ShakyRock", "Scorpion", "TumbleWeed", "MushroomZombie"],
            new[] { "VinePlane", "ShakyRock", "Scorpion", "TumbleWeed", "MushroomZombie" }.Where(p => Spawned(p).Length == 1));
        Assert.Equal(PhotonNetwork.LocalPlayer, Spawned("MushroomZombie")[0].GetComponent<PhotonView>().Owner);
        VinePlane vine = Spawned("VinePlane")[0].GetComponent<VinePlane>();
        Assert.Equal((false, 1), (vine.liveEdit, vine.blasts));
        Assert.Equal(1, Spawned("ShakyRock")[0].GetComponent<ShakyRock>().shakes);
        Scorpion scorpion = Spawned("Scorpion")[0].GetComponent<Scorpion>();
        Assert.Equal((Me, false, false, 25f, 1), (scorpion.forcedTarget, scorpion.sleeping, scorpion.forceNoMovement, scorpion.aggroDistance, scorpion.sleepingUpdates));
        // The scorpion's mob state is private, so it is read by reflection and compared as text.
        Assert.Equal("Walking", typeof(Scorpion).GetField("_mobState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(scorpion).ToString());

        Ok("spawn_ticks");
        Assert.Equal(Me.photonView.ViewID, Spawned("BugfixOnYou")[0].GetComponent<BugfixOnYou>().attachedViewID);

        Ok("spawn_scoutmaster");
        Scoutmaster scoutmaster = Spawned("Character_Scoutmaster")[0].GetComponent<Scoutmaster>();
        // The scoutmaster picks its target over frames, hence the wait.
        Until(() => scoutmaster.currentTarget == Me);
        Assert.Equal(15f, scoutmaster.forcedChaseSeconds);

        Ok("spawn_tornado");
        GameObject tornado = Spawned("Tornado")[0];
        Assert.NotEqual(0, tornado.GetComponent<Tornado>().spawnerViewID);
        // Runs up to 40 one-second frames, stopping once the tornado is gone.
        for (int i = 0; i < 40 && tornado != null; i++) StandIn.Engine.RunFrame(1f);
        // Uses == rather than Assert.Null, so a destroyed object still compares as null.
        Assert.True(tornado == null);
    }

    [Fact]
    public void OneStormAtATimeForThirtySecondsAndOtherClientsSeeIt() => InSession(1, () =>
    {
        // The zone is found among inactive objects too (the true argument), since it must exist
        // before the storm turns it on.
        WindChillZone zone = UnityEngine.Object.FindObjectsOfType<WindChillZone>(true).Single(z => z.name == "RainStorm");
        Ok("storm_rain", 300);
        Assert.True(zone.windActive);
        Assert.True(zone.gameObject.activeSelf);
        Assert.Equal(1.5f, DayNightManager.instance.rainstormWindFactor);
        Assert.Equal("Rain storm started!", GameNotifications.shown.Last());
        // Only one storm runs at a time, so a second request fails while the rain is active.
        Fails("storm_snow");
        Until(() => SentToOther().Any(m => (string)m["type"] == "storm_visual"));
        Assert.Equal("Rain", (string)SentToOther().Last(m => (string)m["type"] == "storm_visual")["payload"]["stormType"]);

        // Runs one-second frames until the storm stops, up to 35, then checks that wind, wind
        // factor and notice are all reset.
        for (int i = 0; i < 35 && StormEffect.IsStormActive; i++) StandIn.Engine.RunFrame(1f);
        Assert.False(StormEffect.IsStormActive);
        Assert.False(zone.windActive);
        Assert.Equal(0f, DayNightManager.instance.rainstormWindFactor);
        Assert.Equal("Rain storm ended.", GameNotifications.shown.Last());
    });

    /// <summary>
    /// With actor 2 as master, each request succeeds locally but is only forwarded to the host as a
    /// custom_event, so nothing spawns here.
    /// </summary>
    [Fact]
    public void AClientAsksTheHostAndTheAnswerReachesItsCallback() => InSession(2, () =>
    {
        string[] codes = ["spawn_item_rope", "spawn_vine_plane", "spawn_ticks", "spawn_zombie", "spawn_scoutmaster", "spawn_tornado", "storm_wind", "test_custom_event"];
        foreach (string code in codes) Ok(code, 300);
        Until(() => SentToOther().Count(m => (string)m["type"] == "custom_event") == codes.Length);
        JObject[] requests = SentToOther().Where(m => (string)m["type"] == "custom_event").ToArray();
        // Shows how codes map to host events: every spawn_item_* code becomes spawn_item, and
        // hazards such as the vine plane become spawn_hazard.
        Assert.Equal(["spawn_item", "spawn_hazard", "spawn_ticks", "spawn_zombie", "spawn_scoutmaster", "spawn_tornado", "create_storm", "custom_effect"],
            requests.Select(m => (string)m["payload"]["eventName"]));
        Assert.Equal("RopeSpool", (string)requests[0]["payload"]["data"]["prefabPath"]);
        Assert.Empty(Spawned("RopeSpool"));

        var log = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured so the callbacks' log lines can be checked; the previous
        // writer is restored in finally.
        Console.SetOut(log);
        try
        {
            // A host answer names the request in payload.requestId as a string and sets
            // custom_event_response; the first request gets success and the last one failure.
            FromOther(new { type = "response", id = (int)requests[0]["id"], senderID = 1, status = "STATUS_SUCCESS",
                payload = new { custom_event_response = true, requestId = (string)requests[0]["id"], message = "ok", data = new { } } });
            FromOther(new { type = "response", id = (int)requests[^1]["id"], senderID = 1, status = "STATUS_FAILURE",
                payload = new { custom_event_response = true, requestId = (string)requests[^1]["id"], message = "Unknown effect type: test_effect", data = new { } } });
            Until(() => log.ToString().Contains("Host failed to execute effect"));
        }
        finally { Console.SetOut(console); }
        Assert.Contains("[SpawnItemEffect] Host spawned 'RopeSpool' successfully", log.ToString());
        Assert.Contains("Host failed to execute effect: Unknown effect type: test_effect", log.ToString());
    });

    [Fact]
    public void TheHostRunsAClientsEventAndAnswersItById() => InSession(1, () =>
    {
        // The teammate must be alive to be a target.
        World.Teammate.data.dead = false;
        // The event's data names the position and the target actor; the ticks attach to that
        // player's view and stand at the given position.
        FromOther(new MessageHandler.NetworkMessage("custom_event", 7000001, 2, 0, new()
        {
            ["eventName"] = "spawn_ticks",
            ["data"] = new Dictionary<string, object> { ["spawnPosition"] = new { x = 1f, y = 2f, z = 3f }, ["targetPlayerId"] = 2 },
        }));
        FromOther(new MessageHandler.NetworkMessage("custom_event", 7000002, 2, 0, new() { ["eventName"] = "no_such_event" }));
        JObject answer = null;
        // 7000002's answer is awaited first, then 7000001's must already be there exactly once.
        Until(() => (answer = SentToOther().FirstOrDefault(m => (int)m["id"] == 7000002)) != null);
        JObject first = SentToOther().Single(m => (int)m["id"] == 7000001);
        Assert.Equal(("STATUS_SUCCESS", "7000001"), ((string)first["status"], (string)first["payload"]["requestId"]));
        Assert.Equal(World.Teammate.photonView.ViewID, Assert.Single(Spawned("BugfixOnYou")).GetComponent<BugfixOnYou>().attachedViewID);
        Assert.Equal(new Vector3(1, 2, 3), Spawned("BugfixOnYou")[0].transform.position);
        // An unknown event name is answered with failure and a not-found message.
        Assert.Equal(("STATUS_FAILURE", "Event 'no_such_event' not found"), ((string)answer["status"], (string)answer["payload"]["message"]));
    });

    [Fact]
    public void TheHostMakesAClientsStormAroundItAndSendsTheVisual() => InSession(1, () =>
    {
        // The host turns on its own SnowStorm zone, sets it to cold and moves it to the requesting
        // player's center.
        WindChillZone zone = UnityEngine.Object.FindObjectsOfType<WindChillZone>(true).Single(z => z.name == "SnowStorm");
        FromOther(new MessageHandler.NetworkMessage("custom_event", 7000003, 2, 0, new()
        {
            ["eventName"] = "create_storm",
            ["data"] = new Dictionary<string, object> { ["stormType"] = "Snow", ["targetPlayerId"] = 2 },
        }));
        JObject answer = null;
        Until(() => (answer = SentToOther().FirstOrDefault(m => (int)m["id"] == 7000003)) != null);
        Assert.Equal("STATUS_SUCCESS", (string)answer["status"]);
        Assert.True(zone.windActive);
        Assert.Equal(CharacterAfflictions.STATUSTYPE.Cold, zone.statusType);
        Assert.Equal(World.Teammate.Center, zone.transform.position);
        Until(() => SentToOther().Any(m => (string)m["type"] == "storm_visual"));
        // The visual sent to actor 2 names actor 2 as its target.
        Assert.Equal(2, (int)SentToOther().Last(m => (string)m["type"] == "storm_visual")["payload"]["targetActor"]);
        // Up to 35 one-second frames, until the storm ends and the zone's wind stops.
        for (int i = 0; i < 35 && StormEffect.IsStormActive; i++) StandIn.Engine.RunFrame(1f);
        Assert.False(zone.windActive);
    });

    [Fact]
    public void AClientShowsTheHostsStormForItsTime() => InSession(2, () =>
    {
        // A visual from the host marks a storm as active locally and creates a local wind zone at
        // the player's center.
        FromOther(new MessageHandler.NetworkMessage("storm_visual", 0, 2, 0, new() { ["stormType"] = "Wind", ["duration"] = 2f, ["targetActor"] = 1 }));
        Assert.True(StormEffect.IsStormActive);
        WindChillZone local = UnityEngine.Object.FindObjectsOfType<WindChillZone>().Single(z => z.name.StartsWith("StormVisual_Wind_"));
        Assert.True(local.windActive);
        Assert.Equal(Me.Center, local.transform.position);
        Assert.Equal("Wind storm started!", GameNotifications.shown.Last());
        // The visual storm counts as active, so a local storm request fails.
        Fails("storm_rain");
        // A duration of 2 ends the visual within 5 one-second frames and destroys its zone.
        for (int i = 0; i < 5 && StormEffect.IsStormActive; i++) StandIn.Engine.RunFrame(1f);
        Assert.False(StormEffect.IsStormActive);
        Assert.True(local == null);
        Assert.Equal("Wind storm ended.", GameNotifications.shown.Last());
    });

    [Fact]
    public void HandlersFollowTheMasterClient()
    {
        Assert.Contains("create_storm", CustomEventSystem.Instance.GetRegisteredEvents());
        // Making actor 2 master clears every registered event, so no handler runs on a game that
        // is not host.
        PhotonNetwork.CurrentRoom.MasterClientId = 2;
        try
        {
            CustomEventSystem.Instance.OnMasterClientSwitched(PhotonNetwork.CurrentRoom.GetPlayer(2));
            Assert.Empty(CustomEventSystem.Instance.GetRegisteredEvents());
        }
        finally { PhotonNetwork.CurrentRoom.MasterClientId = 1; }
        // When the local player is master again, all ten events are registered anew.
        CustomEventSystem.Instance.OnMasterClientSwitched(PhotonNetwork.LocalPlayer);
        Assert.Equal(10, CustomEventSystem.Instance.GetRegisteredEvents().Count);
    }
}

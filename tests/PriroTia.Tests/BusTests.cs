using BepinControl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using static BepinControl.RPCCommands;
namespace PriroTia.Tests;

using World = StandIn.World;

/// <summary>
/// BepinControl's message bus under the main start: made when the game's networking starts, run
/// locally in single player and over the Photon stand-in in a session, where the local game is the
/// host answering another player's requests or that player's client.
/// </summary>
[Collection("mod")]
public class BusTests
{
    /// <summary>The game's networking has started (the bus is made on the first frame).</summary>
    public BusTests(ModFixture fx) => Until(() => MessageHandler.instance != null);

    /// <summary>
    /// Actor 2's avatar: requests that target actor 2 change this avatar's health and position.
    /// </summary>
    private static PlayerAvatar Other => World.Avatars[1];
    /// <summary>
    /// The local player's avatar, the one that single-player and targetActor 1 requests act on.
    /// </summary>
    private static PlayerAvatar Me => World.Avatars[0];

    /// <summary>
    /// Reads and writes PlayerHealth's health by name, so tests can set a starting value and check
    /// the exact result.
    /// </summary>
    private static int Health(PlayerAvatar avatar) => avatar.GetComponent<PlayerHealth>().GetProperty<int>("health");
    private static void SetHealth(PlayerAvatar avatar, int health) => avatar.GetComponent<PlayerHealth>().SetProperty("health", health);

    /// <summary>
    /// Stops early once done is true. The assertion after the loop turns a 300-frame timeout into a
    /// test failure instead of letting the test go on with stale state.
    /// </summary>
    private static void Until(Func<bool> done)
    {
        StandIn.Engine.RunUntil(done, 300, realTime: true);
        Assert.True(done());
    }

    /// <summary>Runs body in a Photon session whose host is actor 1 (the local game) or 2; ends it afterwards.</summary>
    private static void InSession(int master, Action body)
    {
        // The session ends in finally, so a failing assertion in body does not leave the next test
        // running inside it.
        World.StartSession(master);
        try { body(); }
        finally { World.EndSession(); }
    }

    /// <summary>A message from actor 2 arrives over the network.</summary>
    private static void FromOther(string type, int id, int senderID, int targetActor, Dictionary<string, object> payload = null) =>
        MessageHandler.networkView.DeliverRPC(PhotonNetwork.CurrentRoom.GetPlayer(2), "OnNetworkMessageRPC",
            JsonConvert.SerializeObject(new MessageHandler.NetworkMessage(type, id, senderID, targetActor, payload)));

    /// <summary>The bus messages sent to actor 2 so far.</summary>
    private static JObject[] SentToOther() =>
        PhotonNetwork.Sent.ToArray().Where(s => s.To.ActorNumber == 2 && s.Method == "OnNetworkMessageRPC").Select(s => JObject.Parse((string)s.Args[0])).ToArray();

    /// <summary>Waits for the answer to request id sent to actor 2: its status and message.</summary>
    private static (string status, string message) AnswerToOther(int id)
    {
        // An answer is a bus message of type "response" carrying the request's id; its payload
        // holds the status and message.
        JObject answer = null;
        Until(() => (answer = SentToOther().FirstOrDefault(m => (string)m["type"] == "response" && (int)m["id"] == id)) != null);
        return ((string)answer["payload"]["status"], (string)answer["payload"]["message"]);
    }

    /// <summary>
    /// With no session the request never reaches Photon: the bus runs it locally and hands the
    /// status to the responder registered under the same id.
    /// </summary>
    [Fact]
    public void BusIsMadeAtNetworkStartAndSinglePlayerDispatchesLocally()
    {
        // The bus's PhotonView uses the fixed view id 6767.
        Assert.Equal(6767, MessageHandler.networkView.ViewID);
        SetHealth(Me, 50);
        CrowdResponse.Status? status = null;
        MessageHandler.AddResponder(501, s => status = s);
        MessageHandler.SendMessageToHost("player_heal", 501, 1, 1, new() { ["amount"] = 25 });
        Until(() => status != null);
        Assert.Equal(CrowdResponse.Status.STATUS_SUCCESS, status);
        // 50 + 25 = 75, so the heal added its full amount.
        Assert.Equal(75, Health(Me));
        // The bus outlives this test, so the responder is removed before another test reuses it.
        MessageHandler.RemoveResponder(501);
    }

    /// <summary>
    /// With actor 2 as master the local game is a client, so each request is queued for the host.
    /// </summary>
    [Fact]
    public void AClientSendsOneQueuedMessageAFrame() => InSession(2, () =>
    {
        for (int id = 511; id <= 513; id++) MessageHandler.SendMessageToHost("player_hurt", id, 1, 1, new() { ["amount"] = 25 });
        // After one frame only 511 has gone out; two more frames send 512 and 513, in the order
        // they were queued.
        StandIn.Engine.RunFrame();
        Assert.Single(SentToOther());
        StandIn.Engine.RunFrame();
        StandIn.Engine.RunFrame();
        Assert.Equal([511, 512, 513], SentToOther().Select(m => (int)m["id"]));
    });

    /// <summary>
    /// 521 names sender 3 but arrives from actor 2, so it must be dropped without an answer.
    /// </summary>
    [Fact]
    public void HostDropsMessagesNotFromTheSenderTheyName() => InSession(1, () =>
    {
        SetHealth(Other, 80);
        FromOther("player_hurt", 521, 3, 2, new() { ["amount"] = 25 });
        // The voice override from actor 2 must not change the local pitch either; the last
        // assertion checks it stayed 1.
        FromOther("override_voice", 0, 2, 1, new() { ["pitch"] = "low", ["duration"] = 5 });
        FromOther("player_hurt", 522, 2, 2, new() { ["amount"] = 25 });
        // Waiting for 522's answer gives the earlier messages frames to be handled before the
        // checks below.
        AnswerToOther(522);
        Assert.DoesNotContain(SentToOther(), m => (int)m["id"] == 521);
        // 80 − 25 = 55: only 522 hurt the player; 521 did not.
        Assert.Equal(55, Health(Other));
        Assert.Equal(1f, Me.GetProperty<PlayerVoiceChat>("voiceChat").overridePitch);
    });

    /// <summary>
    /// Heals stop at 100 and hurts are refused when they would go too low; each case answers actor
    /// 2 with its status.
    /// </summary>
    [Fact]
    public void HostHealsAndHurtsWithinHealthAndAnswersTheSender() => InSession(1, () =>
    {
        SetHealth(Other, 50);
        // 50 + 100 would be 150, so health stops at 100.
        FromOther("player_heal", 531, 2, 2, new() { ["amount"] = 100 });
        Assert.Equal("STATUS_SUCCESS", AnswerToOther(531).status);
        Assert.Equal(100, Health(Other));
        FromOther("player_heal", 532, 2, 2, new() { ["amount"] = 100 });
        Assert.Equal(("STATUS_FAILURE", "Player is already at full health."), AnswerToOther(532));

        // 30 − 25 = 5 succeeds. The next hurt would give −20, so it fails and health stays 5.
        SetHealth(Other, 30);
        FromOther("player_hurt", 533, 2, 2, new() { ["amount"] = 25 });
        Assert.Equal("STATUS_SUCCESS", AnswerToOther(533).status);
        Assert.Equal(5, Health(Other));
        FromOther("player_hurt", 534, 2, 2, new() { ["amount"] = 25 });
        Assert.Equal("STATUS_FAILURE", AnswerToOther(534).status);
        Assert.Equal(5, Health(Other));
    });

    [Fact]
    public void HostRevivesAndTeleportsThePlayer() => InSession(1, () =>
    {
        // A dead player: disabled with health 0.
        Other.SetProperty("isDisabled", true);
        SetHealth(Other, 0);
        FromOther("player_revive", 541, 2, 2);
        Assert.Equal("STATUS_SUCCESS", AnswerToOther(541).status);
        // Health reaches 100 over later frames rather than at the answer, hence the wait.
        Until(() => Health(Other) == 100);
        Assert.False(Other.GetProperty<bool>("isDisabled"));

        // The position goes in the payload as an object with x, y and z fields.
        FromOther("player_teleport", 542, 2, 2, new() { ["position"] = new { x = 5f, y = 1f, z = -3f } });
        Assert.Equal("STATUS_SUCCESS", AnswerToOther(542).status);
        Assert.Equal(new UnityEngine.Vector3(5, 1, -3), Other.transform.position);
    });

    [Fact]
    public void HostBreaksOnlyAValuableWithinFiveUnits() => InSession(1, () =>
    {
        // The valuables are read before the requests so that each one's heavy breaks can be
        // checked in the same order afterwards.
        PhysGrabObjectImpactDetector[] valuables = UnityEngine.Object.FindObjectsOfType<PhysGrabObjectImpactDetector>();
        FromOther("destroy_random_item", 551, 2, 1);
        Assert.Equal("STATUS_SUCCESS", AnswerToOther(551).status);
        // Aimed at actor 1, only the first valuable takes one heavy break.
        Assert.Equal([1, 0], valuables.Select(v => v.heavyBreaks.Count));
        FromOther("destroy_random_item", 552, 2, 2);
        Assert.Equal(("STATUS_FAILURE", "Unable to find valuable to damage."), AnswerToOther(552));
    });

    /// <summary>
    /// The goal moves by a tenth of its current value: 1000 + 100 = 1100, then 1100 − 110 = 990.
    /// </summary>
    [Fact]
    public void HostMovesTheHaulGoalByTenPercentAndUpgradesThePlayer() => InSession(1, () =>
    {
        ExtractionPoint point = UnityEngine.Object.FindObjectOfType<ExtractionPoint>();
        point.haulGoal = 1000;
        FromOther("update_haul", 561, 2, 2, new() { ["decrease"] = false });
        Assert.Equal("STATUS_SUCCESS", AnswerToOther(561).status);
        Assert.Equal(1100, point.haulGoal);
        FromOther("update_haul", 562, 2, 2, new() { ["decrease"] = true });
        Assert.Equal("STATUS_SUCCESS", AnswerToOther(562).status);
        Assert.Equal(990, point.haulGoal);
        // At a goal of 0 the update fails.
        point.haulGoal = 0;
        FromOther("update_haul", 564, 2, 2, new() { ["decrease"] = false });
        Assert.Equal("STATUS_FAILURE", AnswerToOther(564).status);
        // This waits up to 30 frames for a second answer to 564; Assert.Single then shows the
        // failure was answered exactly once.
        StandIn.Engine.RunUntil(() => SentToOther().Count(m => (int)m["id"] == 564) > 1, 30, realTime: true);
        Assert.Single(SentToOther(), m => (int)m["id"] == 564);

        FromOther("upgrade_player", 563, 2, 2, new() { ["upgrade"] = "Health" });
        Assert.Equal("STATUS_SUCCESS", AnswerToOther(563).status);
        // The payload's "Health" is recorded under the lower-case key "health", with the avatar's
        // steamID.
        Assert.Equal(1, UnityEngine.Object.FindObjectOfType<PunManager>().upgrades[(Other.steamID, "health")]);
    });

    /// <summary>spawn_collectable, spawn_custom and spawn_enemy share one path: the payload's resource at the target.</summary>
    [Fact]
    public void HostSpawnsThePayloadsResourceAtTheTarget() => InSession(1, () =>
    {
        // Registering the prefab under its path lets the spawn find it; the copy is named with
        // "(Clone)" and stands at actor 2's avatar.
        UnityEngine.Resources.prefabs["Enemies/Bus Enemy"] = new UnityEngine.GameObject("Bus Enemy");
        try
        {
            FromOther("spawn_enemy", 571, 2, 2, new() { ["path"] = "Enemies/Bus Enemy" });
            Assert.Equal("STATUS_SUCCESS", AnswerToOther(571).status);
            UnityEngine.GameObject enemy = UnityEngine.GameObject.Find("Bus Enemy(Clone)");
            Assert.Equal(Other.transform.position, enemy.transform.position);
            UnityEngine.Object.Destroy(enemy);
        }
        finally
        {
            // Removed and destroyed in finally so later tests can find neither the path nor the
            // object.
            UnityEngine.Resources.prefabs.Remove("Enemies/Bus Enemy", out UnityEngine.Object prefab);
            UnityEngine.Object.Destroy(prefab);
        }
    });

    /// <summary>
    /// With actor 2 as master, the local override is applied at once and also forwarded to actor 2
    /// with targetActor 1.
    /// </summary>
    [Fact]
    public void VoiceOverrideSetsThePitchHereAndIsSentToTheOthers() => InSession(2, () =>
    {
        MessageHandler.SendMessageToHost("override_voice", 0, 1, 1, new() { ["pitch"] = "high", ["duration"] = 5 });
        // "high" sets the pitch to 1.35, and the payload's duration of 5 sets the override time to
        // 5.
        Until(() => Me.GetProperty<PlayerVoiceChat>("voiceChat").overridePitch == 1.35f);
        Assert.Equal(5f, Me.GetProperty<PlayerVoiceChat>("voiceChat").overridePitchTime);
        Assert.Contains(SentToOther(), m => (string)m["type"] == "override_voice" && (int)m["targetActor"] == 1);
        // Resets the pitch; another test in this collection expects it at 1.
        Me.GetProperty<PlayerVoiceChat>("voiceChat").overridePitch = 1f;
    });

    [Fact]
    public void HostRecordsTheSendersVersionAndAnswersWithItsOwn() => InSession(1, () =>
    {
        // The host stores the version the client reports under that client's steamID.
        FromOther("CC_CONNECT", 0, 2, 2, new() { ["version"] = "1.6.0.0" });
        Until(() => PriroTiaMod.PlayerVersions.GetValueOrDefault(Other.steamID) == "1.6.0.0");
        Until(() => SentToOther().Any(m => (string)m["type"] == "response" && (string)m["payload"]["version"] == "1.7.0.0" && (int)m["senderID"] == 2));
    });

    /// <summary>
    /// Each check follows FromOther with no frames run, so a response is handled when it is
    /// delivered.
    /// </summary>
    [Fact]
    public void OnlyTheHostsMatchingVersionActivatesAClient() => InSession(2, () =>
    {
        Assert.False(PriroTiaMod.modActivated);
        FromOther("response", 0, 1, 2, new() { ["status"] = "STATUS_SUCCESS", ["version"] = "1.6.0.0" });
        Assert.False(PriroTiaMod.modActivated);
        FromOther("response", 0, 1, 2, new() { ["status"] = "STATUS_SUCCESS", ["version"] = "1.7.0.0" });
        Assert.True(PriroTiaMod.modActivated);
    });
}

/// <summary>The /cc terminal command under the CCMod start, which registers it when the terminal starts.</summary>
[Collection("ccmod")]
public class CCCommandTests(CCModFixture fx)
{
    /// <summary>
    /// The first frame starts the terminal, which registers cc. With no server peer the command
    /// only prints a notice and routes nothing.
    /// </summary>
    [Fact]
    public void CcGoesToTheServerPeerOnlyWhenThereIsOne()
    {
        StandIn.Engine.RunFrame();
        ZNet.instance.m_serverPeer = null;
        Terminal.instance.ExecuteCommand("cc", ["status"]);
        Assert.Contains(Terminal.Lines, l => l.text == "PriroTia: only available on a server running the PriroTia mod.");
        Assert.Empty(ZRoutedRpc.instance.m_sent);

        // With a peer, exactly one routed call goes to its uid 99: method CC_Command with the full
        // "/cc status" line. The peer is cleared in finally for later tests.
        ZNet.instance.m_serverPeer = new ZNetPeer { m_uid = 99 };
        try
        {
            Terminal.instance.ExecuteCommand("cc", ["status"]);
            Assert.Contains(Terminal.Lines, l => l.text == "PriroTia: sent 'status' to the server.");
            ZRoutedRpc.RoutedRPCData call = Assert.Single(ZRoutedRpc.instance.m_sent[99]);
            Assert.Equal(("CC_Command", "/cc status"), (call.m_method, (string)call.m_parameters[0]));
        }
        finally { ZNet.instance.m_serverPeer = null; }
    }
}

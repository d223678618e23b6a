/*
 * Runs the mod's Mimic effects end to end: each test sends an effect code through the fixture's
 * app link, waits for the status message carrying the returned id, then checks the avatar, room,
 * physics or UI state it should have changed. Timed effects answer twice under one id, "Success"
 * when applied and "Finished" when undone, so most tests assert both the changed and the restored
 * value. All tests act on the same local avatar and world, so they set known starting values and
 * put positions, lists, currency and flags back, often in finally. Some tests write raw
 * EffectRequest objects to drive relaying to a host, retries and target lookup.
 */
using Mimic.Actors;

namespace PriroTia.Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another and hands them the same ModFixture;
/// that ordering matters because every test here mutates the same avatar and world.
/// </summary>
[Collection("mod")]
public class MimicTests(ModFixture fx)
{
    private static ProtoActor Me => Hub.s.PData.main.MyAvatar;

    /// <summary>Several effects run at once: waits until each has answered with the status.</summary>
    private void WaitForAll(uint[] ids, string status)
    {
        // Each id counts at most once: the && chain only reaches seen.Add for a message with the
        // wanted status and a listed id, and Add is false for a repeat. The predicate becomes true
        // on the message that makes seen.Count equal ids.Length, e.g. the fifth distinct answer
        // when five ids were sent.
        var seen = new HashSet<uint>();
        fx.App.WaitFor(m => (string)m["status"] == status && ids.Contains((uint)m["id"]) && seen.Add((uint)m["id"]) && seen.Count == ids.Length);
    }

    [Fact]
    public void DamageHealAndStaminaChangeTheLocalPlayer()
    {
        // Starting from a known 100 lets the asserts pin the damage and the heal at 25 each: 100,
        // then 75, then 100 again.
        Me.netSyncActorData.hp = 100;
        fx.App.WaitForEffect(fx.App.Send("damagePlayer"), "Success");
        Assert.Equal(75, Me.netSyncActorData.hp);
        fx.App.WaitForEffect(fx.App.Send("healPlayer"), "Success");
        Assert.Equal(100, Me.netSyncActorData.hp);
        fx.App.WaitForEffect(fx.App.Send("drainStamina"), "Success");
        Assert.True(Me.netSyncActorData.stamina < 100);
    }

    [Fact]
    public void LowGravityAppliesAndUndoes()
    {
        var before = UnityEngine.Physics.gravity;
        // The same id answers twice: Success once gravity is lowered, and Finished after the 500
        // ms, when the original vector must be back.
        uint id = fx.App.Send("lowGravity", durationMs: 500);
        fx.App.WaitForEffect(id, "Success");
        Assert.True(UnityEngine.Physics.gravity.magnitude < before.magnitude);
        fx.App.WaitForEffect(id, "Finished");
        Assert.Equal(before, UnityEngine.Physics.gravity);
    }

    [Fact]
    public void SpeedBoostAndGiantApplyAndUndo()
    {
        long walk = Me.netSyncActorData.MoveSpeedWalk;
        uint speed = fx.App.Send("speedBoost", durationMs: 300);
        uint giant = fx.App.Send("giant", durationMs: 300);
        fx.App.WaitForEffect(giant, "Success");
        Assert.True(Me.netSyncActorData.MoveSpeedWalk > walk);
        Assert.True(Me.transform.localScale.y > 1f);
        // slowDown starts while speedBoost is active and outlasts it, so the final equality shows
        // that overlapping speed changes unwind to the walk speed read before either began.
        uint slow = fx.App.Send("slowDown", durationMs: 500);
        fx.App.WaitForEffect(giant, "Finished");
        fx.App.WaitForEffect(slow, "Finished");
        Assert.Equal(walk, Me.netSyncActorData.MoveSpeedWalk);
        Assert.Equal(UnityEngine.Vector3.one, Me.transform.localScale);
    }

    [Fact]
    public void AddPollutionRaisesTheActorsPollution()
    {
        long before = Me.netSyncActorData.conta;
        fx.App.WaitForEffect(fx.App.Send("addPollution"), "Success");
        Assert.True(Me.netSyncActorData.conta > before);
    }

    [Fact]
    public void DamageWithAnUnknownVoiceUidDropsThatPlayersStaleEffects()
    {
        fx.Mod.AddPlayerToTracking("departedplayer", 7, "Gone");
        // A player still tracked but absent from the game makes the targeted code fail with a
        // message about removing stale effects, and the last assert shows that player's effects
        // are gone afterwards.
        Assert.Contains("removed stale", (string)fx.App.WaitForEffect(fx.App.Send("damagePlayer_departedplayer"), "Failure")["message"]);
        // A suffix that was never tracked fails with a fixed message instead.
        Assert.Equal("Target player not found", (string)fx.App.WaitForEffect(fx.App.Send("healPlayer_nobody"), "Failure")["message"]);
        Assert.False(fx.Mod.HasCreatedEffectsForPlayer("departedplayer"));
    }

    [Fact]
    public void WorldEffectsChangeCurrencyMonstersItemsAndTheDungeonClock()
    {
        IVroom room = StandIn.World.Room;
        int money = Hub.s.PData.main.CurrentCurrency;
        fx.App.WaitForEffect(fx.App.Send("addCurrency"), "Success");
        fx.App.WaitForEffect(fx.App.Send("removeCurrency"), "Success");
        // Add and remove run back to back and leave a net gain of 50, which the last line of the
        // test takes back.
        Assert.Equal(money + 50, Hub.s.PData.main.CurrentCurrency);
        fx.App.WaitForEffect(fx.App.Send("spawnMonster_20001"), "Success");
        // [^1] is the newest entry, so the spawned monster and item are expected at the end of the
        // room's lists.
        Assert.Equal(20001, room.Monsters[^1].monsterID);
        fx.App.WaitForEffect(fx.App.Send("spawnItem_3005"), "Success");
        Assert.Equal(3005, room.Items[^1].item.ItemMasterID);
        uint freeze = fx.App.Send("freezeMonsterAI", durationMs: 300);
        fx.App.WaitForEffect(freeze, "Success");
        Assert.False(room.AIControlEnabled);
        fx.App.WaitForEffect(freeze, "Finished");
        Assert.True(room.AIControlEnabled);
        long end = room.EndTimeMs;
        // Nonzero starting values give resetDungeonElapsedTime and pollutionNaturalRecovery
        // something to bring to 0; adjustDungeonDuration is expected to push the end time out by
        // 60 000 ms.
        room.CurrentTime = 5000;
        Me.netSyncActorData.conta = 30;
        fx.App.WaitForEffect(fx.App.Send("adjustDungeonDuration"), "Success");
        fx.App.WaitForEffect(fx.App.Send("resetDungeonElapsedTime"), "Success");
        fx.App.WaitForEffect(fx.App.Send("pollutionNaturalRecovery"), "Success");
        Assert.Equal(end + 60_000, room.EndTimeMs);
        Assert.Equal(0, room.CurrentTime);
        Assert.Equal(0, Me.netSyncActorData.conta);
        // Undoes the spawns, the extended end time and the net currency gain so later tests in the
        // collection start from the same room.
        room.Monsters.Clear();
        room.Items.Clear();
        room.EndTimeMs = end;
        StandIn.World.MaintenanceRoom.AddCurrency(-50);
    }

    [Fact]
    public void ControlEffectsBindTeleportSwapBlinkAndReverseThePlayer()
    {
        // me is the room's actor matched by UID; it holds the crowd-control list and the
        // invincibility time, while Me holds the transform, flags and input.
        VActor me = StandIn.World.Room.FindPlayerByUID(Me.UID);
        ProtoActor other = StandIn.World.AddMimicPlayer(2, "Other");
        other.transform.position = new UnityEngine.Vector3(5, 0, 5);
        ProtoActor puppet = new UnityEngine.GameObject("puppet").AddComponent<ProtoActor>();
        puppet.ActorID = 50;
        // The puppet shares Me's playerMasterID of 3 while the generic one only has a puppet name,
        // and puppetSwap must pick the matching one: after teleportToPlayer puts Me at (5,0,5),
        // the swap moves Me to the puppet's (1,0,1) and the puppet to (5,0,5).
        puppet.playerMasterID = Me.playerMasterID = 3;
        puppet.transform.position = new UnityEngine.Vector3(1, 0, 1);
        ProtoActor generic = new UnityEngine.GameObject("generic puppet").AddComponent<ProtoActor>();
        generic.ActorID = 51;
        generic.puppetName = "prefab_MimicPuppet";
        generic.transform.position = new UnityEngine.Vector3(5, 0, 6);
        // A single outdoor teleporter makes randomTeleport's destination predictable at (40,0,40).
        Hub.s.PData.main.OutdoorTeleporters.Add(new UnityEngine.Vector3(40, 0, 40));
        try
        {
            uint bind = fx.App.Send("bind", durationMs: 300);
            fx.App.WaitForEffect(bind, "Success");
            Assert.Contains(me.AbnormalControlUnit.CCs, cc => cc.CCType == Bifrost.ConstEnum.CCType.Bind);
            Assert.True(Me.dontMoveFlag);
            fx.App.WaitForEffect(bind, "Finished");
            Assert.Empty(me.AbnormalControlUnit.CCs);
            Assert.False(Me.dontMoveFlag);

            fx.App.WaitForEffect(fx.App.Send("randomTeleport"), "Success");
            Assert.Equal(new UnityEngine.Vector3(40, 0, 40), Me.transform.position);
            fx.App.WaitForEffect(fx.App.Send("teleportToPlayer"), "Success");
            Assert.Equal(other.transform.position, Me.transform.position);
            fx.App.WaitForEffect(fx.App.Send("puppetSwap"), "Success");
            Assert.Equal(new UnityEngine.Vector3(1, 0, 1), Me.transform.position);
            Assert.Equal(new UnityEngine.Vector3(5, 0, 5), puppet.transform.position);

            fx.App.WaitForEffect(fx.App.Send("invincible", durationMs: 5000), "Success");
            Assert.Equal(5000, me.InvincibleMs);
            fx.App.WaitForEffect(fx.App.Send("blinkEffect"), "Success");
            Assert.True(Hub.s.UI.blinkAnimation.EyeClosed);

            // Reversal negates both axes, (1, 0.5) becoming (-1, -0.5); once Finished,
            // GetMovementInput must match the raw MoveInput again.
            Me.MoveInput = new UnityEngine.Vector2(1, 0.5f);
            uint reverse = fx.App.Send("reverseControls", durationMs: 300);
            fx.App.WaitForEffect(reverse, "Success");
            Assert.Equal(new UnityEngine.Vector2(-1, -0.5f), Me.GetMovementInput());
            fx.App.WaitForEffect(reverse, "Finished");
            Assert.Equal(Me.MoveInput, Me.GetMovementInput());
        }
        finally
        {
            StandIn.World.RemoveMimicPlayer(other);
            UnityEngine.Object.Destroy(puppet.gameObject);
            UnityEngine.Object.Destroy(generic.gameObject);
            Hub.s.PData.main.OutdoorTeleporters.Clear();
            Me.transform.position = UnityEngine.Vector3.zero;
            Me.playerMasterID = 0;
            Me.MoveInput = default;
            me.InvincibleMs = 0;
        }
    }

    [Fact]
    public void MovementStaminaAndSizeEffectsApplyAndUndo()
    {
        var data = Me.netSyncActorData;
        data.stamina = 10;
        fx.App.WaitForEffect(fx.App.Send("restoreStamina"), "Success");
        // restoreStamina adds half of maxStamina, e.g. 10 + 100 / 2 = 60 when the maximum is 100.
        Assert.Equal(10 + data.maxStamina / 2, data.stamina);
        long walk = data.MoveSpeedWalk;
        var gravity = UnityEngine.Physics.gravity;
        var turn = Me.transform.eulerAngles;
        int jumps = Me.Jumper.Jumps;
        // Five 600 ms effects start together, plus a 2500 ms randomJump that is only checked at
        // its end, so the applied and restored states of all five are asserted at once.
        uint[] ids = new[] { "noStamina", "slowDown", "small", "spin", "gravityFlip" }.Select(code => fx.App.Send(code, durationMs: 600)).ToArray();
        uint jump = fx.App.Send("randomJump", durationMs: 2500);
        WaitForAll(ids, "Success");
        // Stamina draining to 0 and the spin turning the avatar take frames to show, so the engine
        // runs until both have happened, within the given bound.
        StandIn.Engine.RunUntil(() => data.stamina == 0 && Me.transform.eulerAngles != turn, 30, realTime: true);
        Assert.Equal(0, data.stamina);
        Assert.NotEqual(turn, Me.transform.eulerAngles);
        Assert.True(data.MoveSpeedWalk < walk);
        Assert.True(Me.transform.localScale.y < 1f);
        Assert.True(UnityEngine.Physics.gravity.y > 0);
        // Rotation and stamina are not asserted back after Finished; the test puts both back by
        // hand on its last lines.
        WaitForAll(ids, "Finished");
        Assert.Equal(walk, data.MoveSpeedWalk);
        Assert.Equal(UnityEngine.Vector3.one, Me.transform.localScale);
        Assert.Equal(gravity, UnityEngine.Physics.gravity);
        fx.App.WaitForEffect(jump, "Finished", 300);
        Assert.True(Me.Jumper.Jumps > jumps);
        Me.transform.eulerAngles = turn;
        data.stamina = data.maxStamina;
    }

    [Fact]
    public void DamageToADeadPlayerFails()
    {
        // finally clears the dead flag even when the assert fails, since later tests damage the
        // same avatar.
        Me.dead = true;
        try { Assert.EndsWith("is dead", (string)fx.App.WaitForEffect(fx.App.Send("damagePlayer"), "Failure")["message"]); }
        finally { Me.dead = false; }
    }

    [Fact]
    public void APlayerJoiningAndLeavingAddsAndRemovesTheirEffectsInTheApp()
    {
        // The host's own join (voiceUID "host") must create no per-player effects, while a guest's
        // join makes the app receive addEffects with codes suffixed by that voiceUID, such as
        // damagePlayer_guest.
        Hub.s.PData.main.Receive(new ReluProtocol.C2S.JoinServerSig { playerUID = 1, steamID = 10, nickName = "Host", voiceUID = "host" });
        Assert.False(fx.Mod.HasCreatedEffectsForPlayer("host"));
        Hub.s.PData.main.Receive(new ReluProtocol.C2S.JoinServerSig { playerUID = 9, steamID = 90, nickName = "Guest", voiceUID = "guest" });
        Assert.Contains("damagePlayer_guest", fx.App.WaitFor(m => (string)m["method"] == "addEffects").ToString());
        Assert.True(fx.Mod.HasCreatedEffectsForPlayer("guest"));
        // The leave signal is matched by steamID and removes the guest's effects through a
        // removeEffect message.
        Hub.s.PData.main.Receive(new ReluProtocol.C2S.LeaveServerSig { steamID = 90, nickName = "Guest" });
        Assert.Contains("damagePlayer_guest", fx.App.WaitFor(m => (string)m["method"] == "removeEffect").ToString());
        Assert.False(fx.Mod.HasCreatedEffectsForPlayer("guest"));
    }

    [Fact]
    public void TheEffectPanelCountsDownAndGoesWhenTheEffectEnds()
    {
        static string Panel() => UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Select(t => t.text).FirstOrDefault(t => t.StartsWith("Reverse Controls"));
        // Reads the countdown from panel text such as "Reverse Controls: 1.4s", with one decimal;
        // InvariantCulture keeps the dot parsing the same under any system locale.
        static float SecondsLeft() => float.Parse(System.Text.RegularExpressions.Regex.Match(Panel(), @"^Reverse Controls: (\d+\.\d)s$").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        uint id = fx.App.Send("reverseControls", durationMs: 1500);
        fx.App.WaitForEffect(id, "Success");
        float first = SecondsLeft();
        // Waits until the shown seconds change, then requires a drop of at least a tenth while
        // still above 0.1, so the panel is counting down rather than showing the full or the zero
        // time.
        StandIn.Engine.RunUntil(() => SecondsLeft() != first, 60, realTime: true);
        Assert.InRange(SecondsLeft(), 0.1f, first - 0.1f);
        fx.App.WaitForEffect(id, "Finished");
        Assert.Null(Panel());
    }

    [Fact]
    public void AClientRelaysTheEffectToTheHostAndAnswersWithTheHostsResult()
    {
        // HostedBy gives the session another player as host, so damagePlayer is relayed rather
        // than run locally; EndHosting in finally ends that.
        ProtoActor host = StandIn.World.HostedBy(2, "Other", "other-voice");
        try
        {
            Me.netSyncActorData.hp = 100;
            var request = new ConnectorLib.JSON.EffectRequest { id = 501, code = "damagePlayer", requestID = "relay-501", viewer = "tester" };
            fx.App.Write(request);
            // The first write of a relayed request is answered Retry while the host's reply is
            // pending; writing the same request again yields the host's result, here Success with
            // the damage on Me.
            fx.App.WaitForEffect(501, "Retry");
            fx.App.Write(request);
            fx.App.WaitForEffect(501, "Success");
            Assert.Equal(75, Me.netSyncActorData.hp);
            // Without a requestID the relay follows the same Retry-then-Success path, and the
            // host's hp stays at 100 because the damage lands on the requesting player.
            var plain = new ConnectorLib.JSON.EffectRequest { id = 504, code = "damagePlayer", viewer = "tester" };
            fx.App.Write(plain);
            fx.App.WaitForEffect(504, "Retry");
            fx.App.Write(plain);
            fx.App.WaitForEffect(504, "Success");
            Assert.Equal(50, Me.netSyncActorData.hp);
            Assert.Equal(100, host.netSyncActorData.hp);
            var giant = new ConnectorLib.JSON.EffectRequest { id = 503, code = "giant", requestID = "relay-503", viewer = "tester", duration = 300 };
            fx.App.Write(giant);
            fx.App.WaitForEffect(503, "Retry");
            fx.App.Write(giant);
            fx.App.WaitForEffect(503, "Success");
            fx.App.WaitForEffect(503, "Finished");
            Assert.Equal(UnityEngine.Vector3.one, Me.transform.localScale);
        }
        finally
        {
            StandIn.World.EndHosting(host);
            Me.netSyncActorData.hp = 100;
            Me.transform.localScale = UnityEngine.Vector3.one;
        }
    }

    [Fact]
    public void ARelayedEffectRetriesWhileTheHostIsSilentThenFails()
    {
        Hub.s.PData.ClientMode = ReluNetwork.ConstEnum.NetworkClientMode.C;
        try
        {
            var request = new ConnectorLib.JSON.EffectRequest { id = 502, code = "damagePlayer", requestID = "relay-502", viewer = "tester" };
            fx.App.Write(request);
            fx.App.WaitForEffect(502, "Retry");
            fx.App.Write(request);
            fx.App.WaitForEffect(502, "Retry");
            // Writes keep being answered Retry until about five seconds pass; after 5.2 s of real
            // time the next write turns into Failure.
            float timeout = UnityEngine.Time.time + 5.2f;
            StandIn.Engine.RunUntil(() => UnityEngine.Time.time > timeout, 1000, realTime: true);
            fx.App.Write(request);
            fx.App.WaitForEffect(502, "Failure");
        }
        finally { Hub.s.PData.ClientMode = ReluNetwork.ConstEnum.NetworkClientMode.H; }
    }

    [Fact]
    public void ATargetIsFoundByVoiceUidElseByDisplayName()
    {
        ProtoActor other = StandIn.World.AddMimicPlayer(2, "Other", "other-voice-0123456789");
        Me.netSyncActorData.hp = 100;
        try
        {
            // The voiceUID argument picks the target: an exact voice UID finds the player, and a
            // value matching no voice UID falls back to the display name "Other"; Me's hp staying
            // at 100 shows neither hit the local player.
            fx.App.Write(new ConnectorLib.JSON.EffectRequest { id = 601, code = "damagePlayer_other", arguments = new Newtonsoft.Json.Linq.JObject { ["voiceUID"] = "other-voice-0123456789" } });
            fx.App.WaitForEffect(601, "Success");
            Assert.Equal(75, other.netSyncActorData.hp);
            fx.App.Write(new ConnectorLib.JSON.EffectRequest { id = 602, code = "damagePlayer_other", arguments = new Newtonsoft.Json.Linq.JObject { ["voiceUID"] = "Other" } });
            fx.App.WaitForEffect(602, "Success");
            Assert.Equal(50, other.netSyncActorData.hp);
            Assert.Equal(100, Me.netSyncActorData.hp);
        }
        finally { StandIn.World.RemoveMimicPlayer(other); }
    }

    [Fact]
    public void ASecondGiantForTheSameTargetWaits()
    {
        uint first = fx.App.Send("giant", durationMs: 2000);
        fx.App.WaitForEffect(first, "Success");
        uint second = fx.App.Send("giant", durationMs: 2000);
        // A second giant while the first is running is answered Retry; the nullable cast lets
        // messages without an id fail the match instead of throwing.
        Assert.Equal("Retry", (string)fx.App.WaitFor(m => (uint?)m["id"] == second)["status"]);
        fx.App.WaitForEffect(first, "Finished");
    }
}

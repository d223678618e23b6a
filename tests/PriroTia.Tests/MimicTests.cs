using Mimic.Actors;

namespace PriroTia.Tests;

[Collection("mod")]
public class MimicTests(ModFixture fx)
{
    private static ProtoActor Me => Hub.s.PData.main.MyAvatar;

    [Fact]
    public void DamageHealAndStaminaChangeTheLocalPlayer()
    {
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
        fx.App.WaitForEffect(giant, "Finished");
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
        fx.Mod.AddPlayerToTracking("gone", 7, "Gone");
        fx.App.Write(new ConnectorLib.JSON.EffectRequest { id = 77, code = "damagePlayer_gone", arguments = new Newtonsoft.Json.Linq.JObject { ["voiceUID"] = "gone" } });
        Assert.Contains("removed stale", (string)fx.App.WaitForEffect(77, "Failure")["message"]);
        Assert.False(fx.Mod.HasCreatedEffectsForPlayer("gone"));
    }
}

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
}

/*
 * Drives the running mod with effect codes through fx.App and checks the player, fist, points,
 * enemies, projectiles and camera that those codes change. Every test except the frame-hook one
 * runs inside Restoring, so the shared singletons start at the same baseline in each test of the
 * "mod" collection. Ok waits for a Success reply and Retried for a Retry reply, whose message it
 * returns. Timed codes are sent with durationMs; the test waits first for their Success, asserts
 * the rule while it runs, then waits for Finished and asserts the undo.
 */
using UnityEngine;

namespace PriroTia.Tests;

/// <summary>The NewMovement family's effects through the running mod: health, timed player rules, movement, fists, points, enemies, the camera and the player's per-frame hook.</summary>
[Collection("mod")]
public class NewMovementTests(ModFixture fx)
{
    private static NewMovement Me => MonoSingleton<NewMovement>.Instance;
    private static CameraController Cam => MonoSingleton<CameraController>.Instance;
    private static Punch Fist => MonoSingleton<FistControl>.Instance.currentPunch;
    /// <summary>
    /// Each access searches the scene again, so enemies added or destroyed during a test show up in
    /// the next lookup.
    /// </summary>
    private static EnemyIdentifier[] Enemies => UnityEngine.Object.FindObjectsOfType<EnemyIdentifier>();
    /// <summary>
    /// First throws if no enemy has the name, so a missing fixture fails the test at once.
    /// </summary>
    private static EnemyIdentifier Enemy(string name) => Enemies.First(e => e.name == name);
    private static Projectile Shot(string name) => UnityEngine.Object.FindObjectsOfType<Projectile>().First(p => p.name == name);

    /// <summary>Runs body with the family's world put back afterwards (player, points, HUD, fist, enemies, projectiles, camera).</summary>
    private static void Restoring(Action body)
    {
        // The reset sits in finally so a failing assertion cannot leave changed hp, flags or
        // enemies for the next test in the collection.
        try { body(); }
        finally
        {
            (Me.hp, Me.dead, Me.antiHp, Me.difficulty, Me.sameCheckpointRestarts, Me.jumpPower) = (100, false, 0f, 2, 0, 90f);
            (Me.modNoJump, Me.modNoDashSlide, Me.groundProperties.canJump) = (false, false, true);
            GameProgressSaver.money = 0;
            MonoSingleton<HudMessageReceiver>.Instance.messages.Clear();
            Fist.parries.Clear();
            // Deletes every enemy except the three named fixtures, such as the "Newcomer" that the
            // blessing test creates.
            foreach (EnemyIdentifier e in Enemies.Where(e => e.name is not ("Enemy" or "Boss" or "Dead Enemy"))) UnityEngine.Object.Destroy(e.gameObject);
            // Only "Dead Enemy" gets dead set back to true; the other fixtures return to living
            // and unbuffed with a speed modifier of 1.
            foreach (EnemyIdentifier e in Enemies)
                (e.dead, e.healthBuff, e.speedBuff, e.blessed, e.exploded, e.totalSpeedModifier) = (e.name == "Dead Enemy", false, false, false, false, 1f);
            foreach (Projectile p in UnityEngine.Object.FindObjectsOfType<Projectile>()) (p.parried, p.exploded) = (false, false);
            // Puts the camera reference back after the field-of-view test sets it to null; ??=
            // leaves an existing reference alone.
            Cam.cam ??= Cam.GetComponent<Camera>();
        }
    }

    private void Ok(string code) => fx.App.WaitForEffect(fx.App.Send(code), "Success");

    /// <summary>
    /// The message can be null; several refusals below are asserted to carry no message at all.
    /// </summary>
    private string Retried(string code) => (string)fx.App.WaitForEffect(fx.App.Send(code), "Retry")["message"];

    [Fact]
    public void HealthCodesDamageAndHealFromTheMaxHealthAndLeaveAtLeastOneHp() => Restoring(() =>
    {
        // At full health 100, damage20 takes 20 and damage50 takes 50, so 100 → 80 → 30.
        Ok("damage20");
        Assert.Equal(80, Me.hp);
        Ok("damage50");
        Assert.Equal(30, Me.hp);
        Ok("heal20");
        Assert.Equal(50, Me.hp);
        // Healing stops at the maximum: 50 + 50 reaches exactly 100, and any further heal is
        // refused.
        Ok("heal50");
        Assert.Equal(100, Me.hp);
        Assert.Equal("Already at full health", Retried("heal20"));
        Assert.Equal("Already at full health", Retried("heal50"));
        // From 51, damage50 would reach 1 and stops there; at 1 hp damage is refused and hp does
        // not change.
        Me.hp = 51;
        Ok("damage50");
        Assert.Equal(1, Me.hp);
        Assert.Equal("Health Too Low", Retried("damage20"));
        Assert.Equal(1, Me.hp);
    });

    [Fact]
    public void MaxHealthIsDoubledOnDifficultyZeroOrOnOneAfterThreeRestartsLessTheAntiHp() => Restoring(() =>
    {
        // At difficulty 0 the maximum is 200, so damage20 removes a fifth of it, 40: 100 → 60.
        Me.difficulty = 0;
        Ok("damage20");
        Assert.Equal(60, Me.hp);
        (Me.hp, Me.difficulty, Me.sameCheckpointRestarts) = (100, 1, 2);
        Ok("damage20");
        Assert.Equal(80, Me.hp);
        (Me.hp, Me.sameCheckpointRestarts, Me.antiHp) = (100, 3, 30f);
        Ok("damage20");
        Assert.Equal(66, Me.hp);
    });

    [Fact]
    public void TimedPlayerRulesHoldWhileTheyRunAndUndoAtTheEnd() => Restoring(() =>
    {
        // nodash and highjump run together; nodash is sent first with the same duration, so it is
        // expected to have ended by the time highjump finishes.
        fx.App.Send("nodash", durationMs: 500);
        uint high = fx.App.Send("highjump", durationMs: 500);
        fx.App.WaitForEffect(high, "Success");
        Assert.True(Me.modNoDashSlide);
        Assert.Equal(180f, Me.jumpPower);
        // nojump is refused without a message while another timed player rule is running.
        Assert.Null(Retried("nojump"));
        fx.App.WaitForEffect(high, "Finished");
        Assert.False(Me.modNoDashSlide);
        Assert.Equal(90f, Me.jumpPower);

        fx.App.Send("invul", durationMs: 500);
        uint nojump = fx.App.Send("nojump", durationMs: 500);
        fx.App.WaitForEffect(nojump, "Success");
        (Me.hp, Me.antiHp) = (10, 30f);
        Ok("testeffect2");
        Assert.Equal(70, Me.hp);
        Assert.True(Me.modNoJump);
        (Me.hp, Me.dead) = (0, true);
        fx.App.WaitForEffect(nojump, "Finished");
        Assert.Equal(0, Me.hp);
        Assert.False(Me.modNoJump);
    });

    [Fact]
    public void MovementCodesJumpLaunchSlideAndDash() => Restoring(() =>
    {
        int jumps = Me.jumps, slides = Me.slides, dashes = Me.dashes;
        // Clears the recorded launches so the assertion below sees only this test's three
        // launches, in order.
        Me.launches.Clear();
        Ok("jump");
        Assert.Equal(jumps + 1, Me.jumps);
        // With canJump off, jump is refused with "Not on Ground" and the jump counter stays put.
        Me.groundProperties.canJump = false;
        Assert.Equal("Not on Ground", Retried("jump"));
        Assert.Equal(jumps + 1, Me.jumps);
        foreach (string code in new[] { "megalaunch", "forward", "backward" }) Ok(code);
        // megalaunch pushes 600 up; forward and backward push 300 along forward and its negative.
        Assert.Equal([Vector3.up * 600, Vector3.forward * 300, Vector3.forward * -300], Me.launches);
        Ok("slide");
        Ok("dash");
        Assert.Equal(slides + 1, Me.slides);
        Assert.Equal(dashes + 1, Me.dashes);
    });

    [Fact]
    public void PunchIsSkippedWhileNoPunchRunsAndAutoParryParriesNearHostileShots() => Restoring(() =>
    {
        int punches = Fist.punches;
        Ok("punch");
        Assert.Equal(punches + 1, Fist.punches);
        uint nopunch = fx.App.Send("nopunch", durationMs: 300);
        fx.App.WaitForEffect(nopunch, "Success");
        // While nopunch runs, punch still reports Success but the punch counter does not move.
        Ok("punch");
        Assert.Equal(punches + 1, Fist.punches);
        fx.App.WaitForEffect(nopunch, "Finished");
        Ok("punch");
        Assert.Equal(punches + 2, Fist.punches);

        uint parry = fx.App.Send("autoparry", durationMs: 300);
        fx.App.WaitForEffect(parry, "Success");
        fx.App.WaitForEffect(parry, "Finished");
        // Over its run autoparry parries exactly the one hostile shot in range; the friendly shot
        // and the far shot stay unparried.
        Assert.Equal([Shot("Projectile")], Fist.parries);
        Assert.False(Shot("Friendly Projectile").parried);
        Assert.False(Shot("Far Projectile").parried);
    });

    [Fact]
    public void PointsAreAddedAndTakenWithAHudMessageAndTheMoneyTextRefreshed() => Restoring(() =>
    {
        var text = UnityEngine.Object.FindObjectOfType<MoneyText>();
        // money5 adds 5000 points, refreshes the shown amount on MoneyText and posts a HUD message
        // naming the amount.
        Ok("money5");
        Assert.Equal(5000, GameProgressSaver.money);
        Assert.Equal(5000, text.shown);
        Assert.Equal("PriroTia Gave 5000 Points", MonoSingleton<HudMessageReceiver>.Instance.messages[^1]);
        // money25 and money-25 cancel out, so money-5 brings the total back to 0 with a "Took"
        // message.
        Ok("money25");
        Ok("money-25");
        Ok("money-5");
        Assert.Equal(0, GameProgressSaver.money);
        Assert.Equal(0, text.shown);
        Assert.Equal("PriroTia Took 5000 Points", MonoSingleton<HudMessageReceiver>.Instance.messages[^1]);
        // With 99 points money-100 is refused; with exactly 100 it succeeds and leaves 0.
        GameProgressSaver.money = 99;
        Assert.Equal("Not Enough Money", Retried("money-100"));
        GameProgressSaver.money = 100;
        Ok("money-100");
        Assert.Equal(0, GameProgressSaver.money);
    });

    [Fact]
    public void EnemyCodesExplodeAndBuffTheirTargets() => Restoring(() =>
    {
        Ok("explodeproj");
        // Both hostile shots explode, the far one included; the friendly shot does not.
        Assert.True(Shot("Projectile").exploded && Shot("Far Projectile").exploded);
        Assert.False(Shot("Friendly Projectile").exploded);
        // Once every shot is parried, explodeproj finds nothing to explode and is refused.
        foreach (Projectile p in UnityEngine.Object.FindObjectsOfType<Projectile>()) p.parried = true;
        Assert.Equal("No projectiles", Retried("explodeproj"));

        Ok("explodeenemy");
        Assert.True(Enemy("Enemy").exploded);
        // explodeenemy hits only the living non-boss enemy.
        Assert.False(Enemy("Boss").exploded || Enemy("Dead Enemy").exploded);
        Ok("buffenemy");
        // buffenemy buffs exactly one enemy; buffenemies then buffs every living enemy, the boss
        // included.
        Assert.Single(Enemies, e => e.healthBuff);
        Ok("buffenemies");
        Assert.True(Enemy("Enemy").healthBuff && Enemy("Boss").healthBuff);
        Assert.False(Enemy("Dead Enemy").healthBuff);
        // With every living enemy already buffed, buffenemy has no target left.
        Assert.Equal("No available target", Retried("buffenemy"));
        // With "Enemy" dead, only the boss remains, and explodeenemy does not target it.
        Enemy("Enemy").dead = true;
        Assert.Equal("No available target", Retried("explodeenemy"));
    });

    [Fact]
    public void BlessingReachesNewcomersAndEndsUnblessed() => Restoring(() =>
    {
        Assert.Equal("No blessed enemies", Retried("unblessenemies"));
        uint bless = fx.App.Send("blessenemies", durationMs: 500);
        fx.App.WaitForEffect(bless, "Success");
        Assert.True(Enemy("Enemy").blessed && Enemy("Boss").blessed);
        Assert.False(Enemy("Dead Enemy").blessed);
        // An enemy created while the blessing runs is blessed after one frame, so the effect
        // rechecks enemies each frame.
        var newcomer = new GameObject("Newcomer").AddComponent<EnemyIdentifier>();
        StandIn.Engine.RunFrame();
        Assert.True(newcomer.blessed);
        fx.App.WaitForEffect(bless, "Finished");
        Assert.DoesNotContain(Enemies, e => e.blessed);

        // unblessenemies also clears a blessing set outside the timed effect.
        Enemy("Boss").blessed = true;
        Ok("unblessenemies");
        Assert.False(Enemy("Boss").blessed);
    });

    [Fact]
    public void EnemySpeedIsScaledOnceAndSetBackToOne() => Restoring(() =>
    {
        uint fast = fx.App.Send("enemiesfast", durationMs: 300);
        fx.App.WaitForEffect(fast, "Success");
        // One frame is run so the doubled speed is applied before it is read; the dead enemy keeps
        // 1.
        StandIn.Engine.RunFrame();
        Assert.Equal(2f, Enemy("Enemy").totalSpeedModifier);
        Assert.Equal(1f, Enemy("Dead Enemy").totalSpeedModifier);
        // enemiesslow is refused without a message while enemiesfast is running.
        Assert.Null(Retried("enemiesslow"));
        fx.App.WaitForEffect(fast, "Finished");
        Assert.Equal(1f, Enemy("Enemy").totalSpeedModifier);
        Assert.False(Enemy("Enemy").speedBuff);
    });

    [Fact]
    public void InvertAndDrunkCamerasExcludeEachOtherSurviveTheRotationPassAndReset() => Restoring(() =>
    {
        uint invert = fx.App.Send("invertcam", durationMs: 300);
        fx.App.WaitForEffect(invert, "Success");
        Assert.Equal(180f, Cam.transitionRotationZ);
        Assert.Null(Retried("drunkcam"));
        // After the roll is zeroed and the camera's rotation pass runs, the 180 roll comes back,
        // so the effect reasserts it on each pass.
        Cam.transitionRotationZ = 0f;
        Cam.ApplyRotations();
        Assert.Equal(180f, Cam.transitionRotationZ);
        fx.App.WaitForEffect(invert, "Finished");
        Assert.Equal(0f, Cam.transitionRotationZ);

        uint drunk = fx.App.Send("drunkcam", durationMs: 300);
        fx.App.WaitForEffect(drunk, "Success");
        // The drunk camera must have moved both tilt and offset away from neutral before its end
        // resets them.
        Assert.NotEqual(0f, Cam.tiltRotationZ);
        Assert.NotEqual(Quaternion.identity, Cam.rotationOffset);
        fx.App.WaitForEffect(drunk, "Finished");
        Assert.Equal(0f, Cam.tiltRotationZ);
        Assert.Equal(Quaternion.identity, Cam.rotationOffset);
    });

    [Fact]
    public void FieldOfViewAndShakeApplyAndResetAndNeedACamera() => Restoring(() =>
    {
        fx.App.Send("widecam", durationMs: 300);
        uint shake = fx.App.Send("screenshake", durationMs: 300);
        fx.App.WaitForEffect(shake, "Success");
        // widecam sets the field of view to 1.5 times the default, and screenshake holds the shake
        // at 12 until both end.
        Assert.Equal(Cam.defaultFov * 1.5f, Cam.cam.fieldOfView);
        Assert.Equal(12f, Cam.cameraShaking);
        fx.App.WaitForEffect(shake, "Finished");
        Assert.Equal(Cam.defaultFov, Cam.cam.fieldOfView);
        Assert.Equal(0f, Cam.cameraShaking);

        // With no camera, invertcam is refused with "Camera not found" and screenshake is refused
        // with no message.
        Cam.cam = null;
        Assert.Equal("Camera not found", Retried("invertcam"));
        Assert.Null(Retried("screenshake"));
    });

    [Fact]
    public void PlayerUpdateHookTicksTheModOncePerFrame()
    {
        uint id = fx.App.Send("nodash", durationMs: 500);
        fx.App.WaitForEffect(id, "Success");
        int started = Time.frameCount;
        fx.App.WaitForEffect(id, "Finished");
        // The 500 ms run must last at least 25 frames, which ties the effect timer to frames
        // driven by the player's per-frame hook.
        Assert.True(Time.frameCount - started >= 25, $"ended after {Time.frameCount - started} frames");

        // Turning off the behaviour named FrameDriver checks that an instant effect still
        // completes; finally turns it back on even if the wait fails.
        MonoBehaviour driver = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().First(b => b.GetType().Name == "FrameDriver");
        driver.enabled = false;
        try { Ok("testeffect2"); }
        finally { driver.enabled = true; }
    }
}

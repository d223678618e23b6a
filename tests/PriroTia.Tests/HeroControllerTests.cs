/*
 * Drives the mod's hero effect codes through the fixture's app connection and checks what they
 * change on the hero, its player data, the camera, the on-screen labels and spawned objects. Each
 * test sends one or more codes, waits until the app reports a status for each id, and then asserts
 * on the game state. The constructor resets scene leftovers, labels and running currency totals
 * before every test, because all tests in the "mod" collection share one fixture and the same
 * static scene. Answer, Ok, Failed and Refused wrap one send-and-wait, All and Await do the same
 * for several codes sent together, and Frames advances the engine so timed effects get their
 * per-frame updates.
 */
using GlobalEnums;
using Last.Management;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace PriroTia.Tests;

/// <summary>The HeroController family through the running mod: health, currencies, abilities and the nail, the patched hero, spawns and sights, pause, messages and the preload; then the bounds and one-at-a-time rules they rest on.</summary>
[Collection("mod")]
public class HeroControllerTests
{
    /// <summary>
    /// Fixture shared by the whole "mod" collection; its App sends effect requests and waits on the
    /// replies the mod sends back.
    /// </summary>
    private readonly ModFixture fx;

    /// <summary>
    /// Read on every access rather than cached, so each test sees the hero instance present after
    /// the constructor's reload.
    /// </summary>
    private static HeroController Hero => HeroController.instance;

    private static PlayerData Data => Hero.playerData;

    /// <summary>
    /// Tracker whose CurrentState the pause test switches to GameOver and back to Field, which
    /// makes running timed effects report Paused and then Resumed.
    /// </summary>
    private static GameStateTracker Tracker => Il2CppSystem.SingletonMonoBehaviour<GameStateTracker>.instance;

    /// <summary>
    /// Label texts in on-screen order; tests compare either the whole sequence or only the last
    /// entry.
    /// </summary>
    private static IEnumerable<string> Labels => Harmony.Patches.labels.Select(l => l.text);

    /// <summary>Each test starts from the loaded scene with no label on screen and no running totals.</summary>
    public HeroControllerTests(ModFixture fx)
    {
        this.fx = fx;
        // Removes enemy clones and burst geo left by earlier spawn tests; it matches only these
        // two names, so the scene's own Crawler template stays in place.
        foreach (GameObject made in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name is "Crawler(Clone)" or "ExplodedGeo"))
            UnityEngine.Object.Destroy(made);
        // Reloads the hero controller before each test; the tests below rely on starting values
        // such as full health of 5, Dash owned and no nail upgrades.
        StandIn.World.LoadHeroController();
        // Cleared so that Labels and labels[^1] only show messages produced by this test.
        Harmony.Patches.labels.Clear();
        // These running totals feed the viewer's total in currency labels (100 then 500 shows
        // 600); the ?. skips the clear when a collection is null.
        PriroTiaMod.geoCumulativeAmounts?.Clear();
        PriroTiaMod.shellShardCumulativeAmounts?.Clear();
        PriroTiaMod.silkCumulativeAmounts?.Clear();
    }

    /// <summary>
    /// Sends one code with an optional duration in milliseconds, blocks until the app reports the
    /// given status for the returned id, and returns that reply.
    /// </summary>
    private JObject Answer(string code, string status, long? durationMs = null) => fx.App.WaitForEffect(fx.App.Send(code, durationMs), status);

    private void Ok(string code, long? durationMs = null) => Answer(code, "Success", durationMs);

    /// <summary>
    /// Returns the message of the Failure reply, which tests compare to the exact wording.
    /// </summary>
    private string Failed(string code) => (string)Answer(code, "Failure")["message"];

    /// <summary>
    /// Retry is the status for a code that cannot run now but may later, such as a second equipany
    /// while one is already running.
    /// </summary>
    private void Refused(string code) => Answer(code, "Retry");

    /// <summary>Sends the codes at once and waits until each has answered with the status.</summary>
    private uint[] All(string status, long? durationMs, params string[] codes)
    {
        // Every code is sent before any wait, so they run at the same time with the same duration.
        uint[] ids = codes.Select(code => fx.App.Send(code, durationMs)).ToArray();
        Await(status, ids);
        return ids;
    }

    private void Await(string status, uint[] ids)
    {
        var seen = new HashSet<uint>();
        // Each id counts once: the status and id tests run first, then seen.Add rejects a repeated
        // id. The wait ends only when every id has replied, so 4 ids need 4 distinct matching
        // messages in any order.
        fx.App.WaitFor(m => (string)m["status"] == status && ids.Contains((uint)m["id"]) && seen.Add((uint)m["id"]) && seen.Count == ids.Length);
    }

    /// <summary>
    /// The condition never holds, so this runs exactly count frames.
    /// </summary>
    private static void Frames(int count) => StandIn.Engine.RunUntil(() => false, count);

    [Fact]
    public void HealthCodesChangeTheHerosHealth()
    {
        // Starting from 5 of 5, one hit takes a single unit.
        Ok("damage_player");
        Assert.Equal(4, Data.health);
        Ok("heal_player");
        Assert.Equal(5, Data.health);
        Ok("increase_max_health");
        // Raising max health raises both the max and its base value.
        Assert.Equal((6, 6), (Data.maxHealth, Data.maxHealthBase));
        Ok("decrease_max_health");
        // Lowering max from 6 back to 5 leaves health, max and base all at 5.
        Assert.Equal((5, 5, 5), (Data.health, Data.maxHealth, Data.maxHealthBase));
        Ok("ohko");
        Assert.Equal(1, Data.health);
        Ok("full_heal_player");
        Assert.Equal(5, Data.health);
        Ok("reduce_health_to_one");
        Assert.Equal(1, Data.health);
        // A kill shows in health, the dead flag and the deaths list only after two frames have
        // run.
        Ok("kill_player");
        Frames(2);
        Assert.Equal(0, Data.health);
        Assert.True(Hero.cState.dead);
        Assert.Single(Hero.deaths);
        // Both events only have to have been sent at some point during the test.
        Assert.Contains(EventRegister.Sent, e => e == EventRegisterEvents.HealthUpdate);
        Assert.Contains(EventRegister.Sent, e => e == EventRegisterEvents.HeroHealed);
    }

    [Fact]
    public void HealthStaysWithinItsBounds()
    {
        // At full health both heal codes fail, each with its own wording.
        Assert.Equal("Player is at max health.", Failed("heal_player"));
        Assert.Equal("Player is already at max health.", Failed("full_heal_player"));
        // 10 is the ceiling: at 10 the increase fails, and from 9 it succeeds to 10.
        Data.maxHealth = Data.maxHealthBase = 10;
        Assert.Equal("Player is at maximum health.", Failed("increase_max_health"));
        (Data.maxHealth, Data.maxHealthBase) = (9, 9);
        Ok("increase_max_health");
        Assert.Equal((10, 10), (Data.maxHealth, Data.maxHealthBase));

        // Health 1 is the floor for damage and ohko, while reduce_health_to_one still succeeds and
        // leaves health at 1.
        Data.health = 1;
        Assert.Equal("Player is at minimum health.", Failed("damage_player"));
        Assert.Equal("Player is already at minimum health.", Failed("ohko"));
        Ok("reduce_health_to_one");
        Assert.Equal(1, Data.health);
        (Data.health, Data.maxHealth) = (2, 2);
        Ok("decrease_max_health");
        Assert.Equal((1, 1), (Data.health, Data.maxHealth));
        Assert.Equal("Player is at minimum max health.", Failed("decrease_max_health"));

        // Kill refuses a hero that is already dead and records no death.
        Hero.cState.dead = true;
        Assert.Equal("Player is already dead.", Failed("kill_player"));
        Assert.Empty(Hero.deaths);
    }

    [Fact]
    public void CurrenciesChangeAndShowTheViewersTotal()
    {
        Ok("add_geo_100");
        Ok("add_geo_500");
        Assert.Equal(600, Data.geo);
        // The label shows the viewer's cumulative total rather than the single amount: 100 + 500 =
        // 600.
        Assert.Contains("<color=#FFD93D>600 Rosary</color>", Harmony.Patches.labels[^1].text);
        Ok("remove_geo_100");
        Assert.Equal(500, Data.geo);
        Ok("add_shell_50");
        Ok("remove_shell_10");
        Assert.Equal(40, Data.ShellShards);
        // The shell total adds both codes' amounts, 50 + 10 = 60, while the balance is 50 − 10 =
        // 40.
        Assert.Contains("<color=#FFD93D>60 shell shards</color>", Harmony.Patches.labels[^1].text);
        Ok("add_silk_5");
        Ok("remove_silk_5");
        Assert.Equal(0, Data.silk);
        // Silk works the same way: 5 + 5 = 10 is shown, and the balance is back at 0.
        Assert.Contains("<color=#FFD93D>10 silk</color>", Harmony.Patches.labels[^1].text);
        Assert.Contains(EventRegister.Sent, e => e == EventRegisterEvents.ItemCollected);
        Assert.Contains(EventRegister.Sent, e => e == EventRegisterEvents.SilkCursedUpdate);
    }

    [Fact]
    public void CurrenciesAreCappedAndRemovalsAreAllOrNothing()
    {
        Data.geo = 9950;
        // Adds are clipped to the cap: 9950 + 1000 stops at 9999, and the label reports only the
        // 49 actually added.
        Ok("add_geo_1000");
        Assert.Equal(9999, Data.geo);
        Assert.Contains("<color=#FFD93D>49 Rosary</color>", Harmony.Patches.labels[^1].text);
        Assert.Equal("Already at maximum geo.", Failed("add_geo_100"));
        // Shell shards cap at 400 (390 + 100 gives 400) and silk caps at 9 (5 + 20 gives 9); once
        // a currency is at its cap, the next add fails.
        Data.ShellShards = 390;
        Ok("add_shell_100");
        Assert.Equal(400, Data.ShellShards);
        Assert.Equal("Already at maximum shell shards.", Failed("add_shell_10"));
        Data.silk = 5;
        Ok("add_silk_20");
        Assert.Equal(9, Data.silk);
        Assert.Equal("Already at maximum silk.", Failed("add_silk_5"));

        // A removal larger than the balance fails and leaves the balance untouched (999 < 1000);
        // zero silk fails with its own message.
        Data.geo = 999;
        Assert.Equal("Not enough geo to remove.", Failed("remove_geo_1000"));
        Assert.Equal(999, Data.geo);
        Data.ShellShards = 49;
        Assert.Equal("Not enough shell shards to remove.", Failed("remove_shell_50"));
        Assert.Equal(49, Data.ShellShards);
        Data.silk = 3;
        Assert.Equal("Not enough silk to remove.", Failed("remove_silk_5"));
        Assert.Equal(3, Data.silk);
        Data.silk = 0;
        Assert.Equal("No silk to remove.", Failed("remove_silk_10"));
        Assert.Equal(0, Data.silk);
    }

    [Fact]
    public void AbilitiesAndTheNailChangeAndTimedOnesAreUndone()
    {
        // Four timed codes run together for 300 ms; two frames let their changes show.
        uint[] timed = All("Success", 300, "give_walljump", "disable_dash", "infinite_air_jump", "equipany");
        Frames(2);
        Assert.True(Data.hasWalljump);
        Assert.False(Data.hasDash);
        Assert.True(Data.infiniteAirJump);
        Assert.True(CheatManager.CanChangeEquipsAnywhere);
        // A second equipany while the first is running answers Retry, not Failure.
        Refused("equipany");
        // Giving an ability the hero already has, or disabling one it lacks, fails at once; the
        // scene starts with Double Jump but no Brolly.
        Assert.Equal("Player already has Double Jump ability!", Failed("give_doublejump"));
        Assert.Equal("Player needs to have Brolly ability first!", Failed("disable_brolly"));
        // When each timed code finishes, its change is reverted.
        Await("Finished", timed);
        Assert.False(Data.hasWalljump);
        Assert.True(Data.hasDash);
        Assert.False(Data.infiniteAirJump);
        Assert.False(CheatManager.CanChangeEquipsAnywhere);

        // Sent by id so the test can wait for Success and later for Finished on the same effect;
        // triplejump drives the same infinite air jump flag.
        uint triple = fx.App.Send("triplejump", 300);
        fx.App.WaitForEffect(triple, "Success");
        Assert.True(Data.infiniteAirJump);
        fx.App.WaitForEffect(triple, "Finished");
        Assert.False(Data.infiniteAirJump);

        Ok("unlock_all_abilities");
        // Every public PlayerData field whose name starts with "has" must be true; the field name
        // serves as the assertion message.
        Assert.All(typeof(PlayerData).GetFields().Where(f => f.Name.StartsWith("has")), f => Assert.True((bool)f.GetValue(Data), f.Name));
        // Two upgrades from level 0 followed by one downgrade leave level 1.
        Ok("upgrade_nail");
        Ok("upgrade_nail");
        Assert.Equal(2, Data.nailUpgrades);
        Ok("downgrade_nail");
        Assert.Equal(1, Data.nailUpgrades);
    }

    [Fact]
    public void AbilitiesAndTheNailRefuseWhatIsAlreadySo()
    {
        Assert.Equal("Player already has Dash ability!", Failed("give_dash"));
        Assert.Equal("Player needs to have Wall Jump ability first!", Failed("disable_walljump"));
        // Level 0 is the floor and level 4 the ceiling; refused codes leave every value as it was.
        Assert.Equal("Nail is already at minimum level!", Failed("downgrade_nail"));
        Data.nailUpgrades = 4;
        Assert.Equal("Nail is already at maximum level!", Failed("upgrade_nail"));
        Assert.True(Data.hasDash);
        Assert.False(Data.hasWalljump);
        Assert.Equal(4, Data.nailUpgrades);
    }

    [Fact]
    public void PatchedHeroFollowsTheEffectsAndIsPutBackAfter()
    {
        (Hero.heldHorizontal, Hero.heldVertical) = (1f, 1f);
        // Seven timed effects run together for 400 ms.
        uint[] timed = All("Success", 400, "low_gravity", "walkspeed_0.5", "inverted_controls", "high_damage", "conveyor", "noclip", "invincibility");
        Frames(2);
        // Compared with the values after the effects end (walk 6, dash 20), walking is halved and
        // reversed, −(6 × 0.5) = −3, and dashing is halved to 10.
        Assert.Equal(0.5f, Hero.Body.gravityScale);
        Assert.Equal((-1f, -1f), (Hero.move_input, Hero.vertical_input));
        Assert.Equal(-3f, Hero.Body.velocity.x);
        Hero.heldRun = true;
        Frames(1);
        Assert.Equal(-5f, Hero.Body.velocity.x);
        Hero.heldDash = true;
        Frames(1);
        Assert.Equal(10f, Hero.Body.velocity.x);
        Hero.heldDash = Hero.heldRun = false;
        // Damage is tripled: nail 6 becomes 18 and beam 10 becomes 30, the normal values checked
        // at the end.
        Assert.Equal(18, Data.nailDamage);
        Assert.Equal(30, Data.beamDamage);
        Assert.True(Hero.cState.onConveyor && Hero.cState.inConveyorZone);
        // Only the range of the conveyor speed is fixed, within ±6; it returns to 0 afterwards.
        Assert.InRange(Hero.conveyorSpeed, -6f, 6f);
        Assert.True(Hero.noClip);
        Assert.True(Data.isInvincible);

        // One frame after all effects finish, the hero is back to normal values.
        Await("Finished", timed);
        Frames(1);
        Assert.Equal(1f, Hero.Body.gravityScale);
        Assert.Equal((1f, 1f), (Hero.move_input, Hero.vertical_input));
        Assert.Equal(6f, Hero.Body.velocity.x);
        Hero.heldDash = true;
        Frames(1);
        Assert.Equal(20f, Hero.Body.velocity.x);
        Assert.Equal((6, 10), (Data.nailDamage, Data.beamDamage));
        Assert.False(Hero.cState.onConveyor || Hero.cState.inConveyorZone);
        Assert.Equal(0f, Hero.conveyorSpeed);
        Assert.False(Hero.noClip);
        Assert.False(Data.isInvincible);
    }

    [Fact]
    public void OneGravityAndOneDamageOverrideAtATime()
    {
        // Zero gravity and one-hit kill hold their slots, so a code of the same kind sent
        // meanwhile answers Retry and changes nothing.
        uint[] first = All("Success", 400, "zero_gravity", "one_hit_kill");
        Frames(1);
        Assert.Equal(0.1f, Hero.Body.gravityScale);
        Assert.Equal(600, Data.nailDamage);
        Refused("high_gravity");
        Refused("weak_damage");
        Assert.Equal(0.1f, Hero.Body.gravityScale);
        Assert.Equal(600, Data.nailDamage);
        Await("Finished", first);
        // Once the first pair has finished, the other pair can run, giving gravity 1.3 and damage
        // 1.
        uint[] second = All("Success", 300, "high_gravity", "weak_damage");
        Frames(1);
        Assert.Equal(1.3f, Hero.Body.gravityScale);
        Assert.Equal((1, 1), (Data.nailDamage, Data.beamDamage));
        Await("Finished", second);
    }

    [Fact]
    public void KnockbackAndQuickeningReachTheHero()
    {
        // Each knockback adds one recoil entry with its side, and quickening sets a flag.
        Ok("knockback_left");
        Ok("knockback_up");
        Ok("quickening");
        Frames(2);
        Assert.Equal(new[] { (CollisionSide.left, 0), (CollisionSide.top, 0) }, Hero.recoils);
        Assert.True(Hero.quickening);
        // When the hero cannot take a custom recoil, knockback is refused with Retry and no entry
        // is added.
        Hero.canCustomRecoil = false;
        Refused("knockback_down");
        Assert.Equal(2, Hero.recoils.Count);
    }

    [Fact]
    public void SpawnsCloneAnEnemyNearTheHeroAndBurstGeo()
    {
        GameObject crawler = GameObject.Find("Crawler");
        // The template's hp is set to 3, so a clone with 8 hp shows the clone's health does not
        // come from the template's current value.
        crawler.GetComponent<HealthManager>().hp = 3;
        Ok("spawn_random_enemy");
        GameObject clone = UnityEngine.Object.FindObjectsOfType<GameObject>().Single(g => g.name == "Crawler(Clone)");
        // The clone goes on layer 11, 2 to 8 units from the hero, with its state machine in Patrol
        // while the template stays in Init.
        Assert.Equal(11, clone.layer);
        Assert.InRange(Vector3.Distance(clone.transform.position, Hero.transform.position), 2f, 8f);
        Assert.Equal(8, clone.GetComponent<HealthManager>().hp);
        Assert.Equal("Patrol", clone.GetComponent<PlayMakerFSM>().Fsm.ActiveStateName);
        Assert.Equal("Init", crawler.GetComponent<PlayMakerFSM>().Fsm.ActiveStateName);
        Assert.Contains("<color=#FFD93D>Crawler</color>!", Labels.Last());

        // Runs up to 60 frames until game time reaches 0.5 s, and only then sends the geo burst.
        StandIn.Engine.RunUntil(() => Time.time >= 0.5f, 60);
        uint burst = fx.App.Send("geo_explode", 700);
        fx.App.WaitForEffect(burst, "Finished");
        GameObject[] geo = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == "ExplodedGeo").ToArray();
        // The 700 ms burst leaves 16 to 28 pieces, each moving upward at 3 to 8 units per second.
        Assert.InRange(geo.Length, 16, 28);
        Assert.All(geo, g => Assert.InRange(g.GetComponent<Rigidbody2D>().velocity.y, 3f, 8f));
        // Within 600 further frames every piece has been removed.
        Frames(600);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "ExplodedGeo");
    }

    [Fact]
    public void SpawnRandomEnemyFailsWithoutALivingEnemy()
    {
        // With the only enemy at 0 hp there is nothing to clone.
        GameObject.Find("Crawler").GetComponent<HealthManager>().hp = 0;
        Assert.Equal("No enemies found to spawn.", Failed("spawn_random_enemy"));
        // checkenemy still succeeds, and no clone appears.
        Ok("checkenemy");
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "Crawler(Clone)");
    }

    [Fact]
    public void SightsFlipAndDarkenTheViewAndPutItBack()
    {
        CameraController controller = GameCameras.instance.cameraController;
        // Upside-down flips both the controller and the camera on y and turns the camera half a
        // turn; |rotation.z| = 1 is a 180° turn about z.
        uint[] timed = All("Success", 300, "cameffect_upsidedown", "darkness");
        Frames(1);
        Assert.Equal(-1f, controller.transform.localScale.y);
        Assert.Equal(-1f, controller.cam.transform.localScale.y);
        Assert.Equal(1f, Math.Abs(controller.cam.transform.rotation.z), 4);
        // Darkness builds an overlay canvas holding a full-screen image (anchors 0,0 to 1,1) at
        // alpha 0.7.
        Canvas canvas = GameObject.Find("DarknessCanvas").GetComponent<Canvas>();
        Assert.Equal(RenderMode.ScreenSpaceOverlay, canvas.renderMode);
        var overlay = GameObject.Find("DarknessOverlay").GetComponent<UnityEngine.UI.Image>();
        Assert.Equal(0.7f, overlay.color.a);
        Assert.Equal((0f, 0f, 1f, 1f), (overlay.GetComponent<RectTransform>().anchorMin.x, overlay.GetComponent<RectTransform>().anchorMin.y, overlay.GetComponent<RectTransform>().anchorMax.x, overlay.GetComponent<RectTransform>().anchorMax.y));

        // After both finish, scales return to one, the rotation returns to identity and both
        // darkness objects are destroyed.
        Await("Finished", timed);
        Assert.Equal(Vector3.one, controller.transform.localScale);
        Assert.Equal(Vector3.one, controller.cam.transform.localScale);
        Assert.Equal(Quaternion.identity.w, controller.cam.transform.rotation.w);
        Assert.Null(GameObject.Find("DarknessCanvas"));
        Assert.Null(GameObject.Find("DarknessOverlay"));
    }

    [Fact]
    public void NotReadyRestoresTheNormalStateAndResumeReappliesIt()
    {
        CameraController controller = GameCameras.instance.cameraController;
        // Holding right makes the sign of the inverted input visible in move_input.
        Hero.heldHorizontal = 1f;
        // 2000 ms leaves time to pause and resume before the effects end.
        uint[] timed = All("Success", 2000, "conveyor", "disable_dash", "give_walljump", "inverted_controls", "cameffect_upsidedown");
        Frames(1);
        // Saved so the test can check that resuming restores the same conveyor speed.
        float speed = Hero.conveyorSpeed;
        try
        {
            // GameOver makes the running effects report Paused and puts back the normal values;
            // the finally returns the shared tracker to Field even if an assertion fails.
            Tracker.CurrentState = GameStates.GameOver;
            Await("Paused", timed);
            Frames(1);
            Assert.False(Hero.cState.onConveyor);
            Assert.Equal(0f, Hero.conveyorSpeed);
            Assert.True(Data.hasDash);
            Assert.False(Data.hasWalljump);
            Assert.Equal(1f, Hero.move_input);
            Assert.Equal(1f, controller.transform.localScale.y);
        }
        finally { Tracker.CurrentState = GameStates.Field; }
        // Back in Field, each effect reports Resumed and reapplies its change, including the saved
        // conveyor speed.
        Await("Resumed", timed);
        Frames(1);
        Assert.True(Hero.cState.onConveyor);
        Assert.Equal(speed, Hero.conveyorSpeed);
        Assert.False(Data.hasDash);
        Assert.True(Data.hasWalljump);
        Assert.Equal(-1f, Hero.move_input);
        Assert.Equal(-1f, controller.transform.localScale.y);
        Await("Finished", timed);
    }

    [Fact]
    public void EffectsTextsShowAsLabelsWithTheViewersName()
    {
        // Each label colours the viewer name (tester), the verb and the rest of the text, and the
        // labels appear in the order the codes were sent.
        Ok("damage_player");
        Ok("upgrade_nail");
        Assert.Equal(new[]
        {
            "<color=#FF6B6B>tester</color> <color=#FF4500>damaged</color> <color=#FFFFFF>you!</color>",
            "<color=#90EE90>tester</color> <color=#32CD32>upgraded</color> <color=#FFFFFF>your nail to level</color> <color=#FFD93D>1</color>!",
        }, Labels);
    }

    [Fact]
    public void EnteringTheHeroStartsThePreloadOnceAndSpawnCrawlerThenFails()
    {
        // With Preload at 0, reloading the hero counts one hero entry and starts the preload,
        // which reaches 2 two frames later.
        PriroTiaMod.Preload = 0;
        StandIn.World.LoadHeroController();
        Frames(1);
        Assert.Equal(1, UnityEngine.Object.FindObjectsOfType<GameManager>().Sum(m => m.heroEntries));
        Assert.NotEqual(0, PriroTiaMod.Preload);
        Frames(2);
        Assert.Equal(2, PriroTiaMod.Preload);

        // With Preload back at 0, spawn_crawler first answers Retry and then fails with no enemies
        // found; no layer-11 clone is made.
        PriroTiaMod.Preload = 0;
        Refused("spawn_crawler");
        Assert.Equal("No enemies found to spawn.", Failed("spawn_crawler"));
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name.Contains("(Clone)") && g.layer == 11);
    }
}

/*
 * Stand-in for a loaded scene of the HeroController game: the hero on the ground (health 5 of 5,
 * no currency, nail level 0, dash and double jump owned), a crawling enemy on the enemies layer
 * with its state machine, the game's cameras (the shared camera controller), the game manager,
 * the currency caps, and a driver that runs the hero's part of the game loop each frame: the
 * input pass, moving at the walk or run speed while input is held, a dash while it is held,
 * the gravity reset, and the hero's entry on the first frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace StandIn;

public static partial class World
{
    private static GameObject s_heroScene;

    /// <summary>Puts the scene back as it was loaded; a second call replaces the first one's objects.</summary>
    public static void LoadHeroController()
    {
        if (s_heroScene != null) UnityEngine.Object.Destroy(s_heroScene);
        s_heroScene = new GameObject("Hero Scene");
        EventRegister.Sent.Clear();
        CheatManager.CanChangeEquipsAnywhere = false;
        GlobalSettings.Gameplay.CurrencyCaps[CurrencyType.Money] = 9999;
        GlobalSettings.Gameplay.CurrencyCaps[CurrencyType.Shard] = 400;

        var hero = Child(s_heroScene, "Hero").AddComponent<HeroController>();
        hero.Body = hero.gameObject.AddComponent<Rigidbody2D>();
        (hero.WALK_SPEED, hero.RUN_SPEED, hero.DASH_SPEED, hero.DEFAULT_GRAVITY) = (6f, 10f, 20f, 1f);
        hero.Body.gravityScale = hero.DEFAULT_GRAVITY;
        hero.gameObject.tag = "Player";
        hero.gameObject.AddComponent<Collider2D>();
        hero.playerData = new PlayerData
        {
            health = 5, maxHealth = 5, maxHealthBase = 5, silkMax = 9, beamDamage = 10, nailDamage = 6,
            hasDash = true, hasDoubleJump = true,
        };

        GameObject enemy = Child(s_heroScene, "Crawler");
        enemy.layer = 11;
        enemy.transform.position = new Vector3(12, 0, 0);
        enemy.AddComponent<Collider2D>();
        HealthManager health = enemy.AddComponent<HealthManager>();
        health.hp = health.initHp = 8;
        enemy.AddComponent<EnemyDeathEffects>();
        PlayMakerFSM fsm = enemy.AddComponent<PlayMakerFSM>();
        fsm.FsmName = "Crawler";
        fsm.Fsm.States = [new FsmState { Name = "Init" }, new FsmState { Name = "Patrol" }, new FsmState { Name = "Attack" }];
        fsm.Fsm.ActiveStateName = "Init";

        var cameras = Child(s_heroScene, "GameCameras").AddComponent<GameCameras>();
        cameras.cameraController = MonoSingleton<CameraController>.Instance;
        cameras.mainCamera = cameras.cameraController.cam;

        var driver = Child(s_heroScene, "GameManager").AddComponent<HeroFrames>();
        driver.hero = hero;
        driver.manager = driver.gameObject.AddComponent<GameManager>();
    }

    /// <summary>The hero's part of the game loop, run each frame after the hero's physics step.</summary>
    private sealed class HeroFrames : MonoBehaviour
    {
        public HeroController hero;
        public GameManager manager;

        private void Start() => manager.EnterHero();

        private void Update()
        {
            hero.LookForInput();
            hero.UpdateMoveInput();
            if (hero.move_input != 0)
                hero.Body.velocity = new Vector2(hero.move_input * (hero.heldRun ? hero.GetRunSpeed() : hero.GetWalkSpeed()), hero.Body.velocity.y);
            if (hero.heldDash) hero.Dash();
            hero.ResetGravity();
        }
    }
}

/*
 * Stand-in for a loaded level of the NewMovement game: the player on ground it may jump from, with
 * its camera, the fist's punch, the HUD and a money text, enemies (one alive, a boss, a dead one)
 * and projectiles (a hostile and a friendly one within reach of the player, a hostile one far off).
 */
using UnityEngine;

namespace StandIn;

public static partial class World
{
    private static void LoadNewMovement()
    {
        GameProgressSaver.money = 0;
        var player = new GameObject("NewMovement").AddComponent<NewMovement>();
        player.difficulty = 2;
        player.groundProperties = new GroundProperties();
        player.cc = new GameObject("Main Camera").AddComponent<CameraController>();
        player.cc.cam = player.cc.gameObject.AddComponent<Camera>();
        player.cc.cam.fieldOfView = player.cc.defaultFov;
        new GameObject("FistControl").AddComponent<FistControl>().currentPunch = new GameObject("Punch").AddComponent<Punch>();
        new GameObject("HUD").AddComponent<HudMessageReceiver>();
        new GameObject("MoneyText").AddComponent<MoneyText>();
        new GameObject("Enemy").AddComponent<EnemyIdentifier>();
        new GameObject("Boss").AddComponent<EnemyIdentifier>().isBoss = true;
        new GameObject("Dead Enemy").AddComponent<EnemyIdentifier>().dead = true;
        foreach ((string name, bool friendly, Vector3 position) in new[] { ("Projectile", false, new Vector3(1, 0, 0)), ("Friendly Projectile", true, new Vector3(0, 1, 0)), ("Far Projectile", false, new Vector3(10, 0, 0)) })
        {
            var projectile = new GameObject(name).AddComponent<Projectile>();
            projectile.friendly = friendly;
            projectile.transform.position = position;
        }
    }
}

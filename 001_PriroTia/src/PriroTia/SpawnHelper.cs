/*
 * Looks up enemy prefabs in the sandbox spawn menu's object database and instantiates them near
 * the player. FindEnemy and GetAllEnemies locate the SpawnMenu through FindSpawnMenu and read its
 * objects field by reflection, keeping only Enemy entries. SpawnEnemy clones an entry under the
 * sandbox debug gore zone and activates it.
 */
using System.Collections.Generic;
using System.Linq;
using Sandbox;
using Sandbox.Arm;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriroTia;

internal static class SpawnHelper
{
    /// <summary>
    /// Lets the list of valid enemy names be logged only on the first failed lookup.
    /// </summary>
    private static bool _loggedEnemyTypes;

    public static SpawnableObject? FindEnemy(string enemyCode)
    {
        var menu = FindSpawnMenu();
        if (menu == null)
        {
            PriroTiaMod.Instance.Logger.LogWarning("SpawnHelper: SpawnMenu not found");
            return null;
        }

        var db = ReflectionEx.GetField<SpawnableObjectsDatabase>(menu, "objects");
        if (db?.enemies == null)
        {
            PriroTiaMod.Instance.Logger.LogWarning("SpawnHelper: enemy database is null");
            return null;
        }

        // Matching is case-insensitive against the enemy type's enum name, and the first match in
        // database order wins.
        var target = enemyCode.ToLowerInvariant();
        SpawnableObject? match = null;
        foreach (var o in db.enemies)
        {
            if (o.spawnableObjectType != SpawnableObject.SpawnableObjectDataType.Enemy)
            {
                continue;
            }

            if (o.enemyType.ToString().ToLowerInvariant() == target)
            {
                match = o;
                break;
            }
        }

        if (match == null && !_loggedEnemyTypes)
        {
            _loggedEnemyTypes = true;
            var available = string.Join(", ", db.enemies
                .Where(o => o.spawnableObjectType == SpawnableObject.SpawnableObjectDataType.Enemy)
                .Select(o => o.enemyType.ToString())
                .Distinct()
                .OrderBy(t => t));
            PriroTiaMod.Instance.Logger.LogWarning($"SpawnHelper: no match for '{enemyCode}'. Available: {available}");
        }

        return match;
    }

    public static List<SpawnableObject> GetAllEnemies()
    {
        var menu = FindSpawnMenu();
        if (menu == null)
        {
            // Returns an empty list rather than null when the menu or database is missing, so
            // callers can iterate without checks.
            return new List<SpawnableObject>();
        }

        var db = ReflectionEx.GetField<SpawnableObjectsDatabase>(menu, "objects");
        if (db?.enemies == null)
        {
            return new List<SpawnableObject>();
        }

        return db.enemies.Where(o => o.spawnableObjectType == SpawnableObject.SpawnableObjectDataType.Enemy).ToList();
    }

    public static bool SpawnEnemy(SpawnableObject target, NewMovement player, float distance = 10f,
        Vector3? position = null)
    {
        // Reuses the shared debug zone, creating and registering one when it is absent, so every
        // spawned enemy is parented under the same object.
        var zone = SandboxArm.debugZone;
        if (zone == null)
        {
            zone = new GameObject("Debug Gore Zone").AddComponent<GoreZone>();
            SandboxArm.debugZone = zone;
        }

        // Without an explicit position, the enemy appears distance units along the player's
        // facing, 10 by default; rotation is always identity.
        var spawnPos = position ?? player.transform.position + player.transform.forward * distance;
        var instance = Object.Instantiate(target.gameObject, spawnPos, Quaternion.identity, zone.transform);

        if (instance.TryGetComponent<SandboxProp>(out var prop))
        {
            prop.sourceObject = target;
        }

        var enemyInstance = instance.AddComponent<EnemySpawnableInstance>();
        enemyInstance.sourceObject = target;

        if (MonoSingleton<SandboxNavmesh>.Instance)
        {
            MonoSingleton<SandboxNavmesh>.Instance.EnsurePositionWithinBounds(instance.transform.position);
        }

        // Activated only after sourceObject has been set on the prop and on the spawnable instance
        // component.
        instance.SetActive(true);
        PriroTiaMod.Instance.Logger.LogInfo($"SpawnHelper: spawned {target.enemyType} at {spawnPos}");
        return true;
    }

    private static SpawnMenu? FindSpawnMenu()
    {
        SpawnMenu? menu = null;
        // Any exception from the singleton lookup is swallowed, so the canvas and scene searches
        // still run.
        try
        {
            menu = MonoSingleton<SpawnMenu>.Instance;
        }
        catch
        {
        }

        if (menu != null)
        {
            return menu;
        }

        var canvas = MonoSingleton<CanvasController>.Instance;
        if (canvas != null)
        {
            // Passing true also finds an inactive menu; the final scene search does the same.
            menu = canvas.GetComponentInChildren<SpawnMenu>(true);
        }

        if (menu != null)
        {
            return menu;
        }

        return Object.FindObjectOfType<SpawnMenu>(true);
    }
}

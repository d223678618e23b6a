/*
 * Picks a random enemy template from the live scene and spawns it into the current room through
 * the game's EnemySpawner. SpawnRandomEnemy first checks the room with CanSpawnInCurrentRoom, then
 * TryPickEnemyPrefab builds candidates from three sources in order: spawn lists held by scout and
 * guardian enemies, enemy units under the room's generated layout, and living Team2 health objects
 * mapped back to their pool prefab. One candidate list, object set and type-name set are created
 * per pick and shared by all collectors, so duplicates are removed across every source. After
 * spawning, flash state is cleared, modifiers and XP trinket rewards are turned off, and the enemy
 * is added to the room chest when one exists.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using MMBiomeGeneration;
using MMRoomGeneration;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace PriroTia;

/// <summary>
/// Spawns a random enemy near the player while staying inside the normal room-gen spawn point flow.
/// </summary>
public static class EnemySpawnHelper
{
    /// <summary>
    /// Only spawns in a live, non-boss room with room generation active.
    /// </summary>
    public static bool CanSpawnInCurrentRoom()
    {
        // Both null checks come first because every later check reads CurrentRoom.
        if (BiomeGenerator.Instance == null || BiomeGenerator.Instance.CurrentRoom == null)
        {
            return false;
        }

        // A room at the Boss_4 location is rejected even when its room flag does not mark it as a
        // boss room.
        if (BiomeGenerator.Instance.CurrentRoom.IsBoss || PlayerFarming.Location == FollowerLocation.Boss_4)
        {
            return false;
        }

        if (BiomeGenerator.Instance.CurrentRoom.Completed)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true only when we can find at least one viable enemy prefab in the live scene.
    /// </summary>
    public static bool HasSpawnSource() => TryPickEnemyPrefab(out _);

    /// <summary>
    /// Matches the vanilla non-boss room spawn parent, falling back to the room or player.
    /// </summary>
    public static Transform GetSpawnParent()
    {
        // The chest's parent is preferred, then the generated room, then the player's parent.
        if (Interaction_Chest.Instance != null)
        {
            return Interaction_Chest.Instance.transform.parent;
        }

        if (BiomeGenerator.Instance?.CurrentRoom?.generateRoom != null)
        {
            return BiomeGenerator.Instance.CurrentRoom.generateRoom.transform;
        }

        return PlayerFarming.Instance.transform.parent;
    }

    /// <summary>
    /// Returns false when no source yields a candidate. Each call rebuilds the list from the
    /// current scene, so the result can differ between HasSpawnSource and a later spawn.
    /// </summary>
    public static bool TryPickEnemyPrefab(out GameObject prefab)
    {
        var candidates = new List<GameObject>();
        var seenObjects = new HashSet<GameObject>();
        var seenTypes = new HashSet<string>();

        CollectScenePrefabLists(candidates, seenObjects);
        CollectRoomEnemies(candidates, seenObjects, seenTypes);
        CollectLiveEnemyPrefabs(candidates, seenObjects, seenTypes);

        if (candidates.Count == 0)
        {
            prefab = null;
            return false;
        }

        // The int overload of Random.Range excludes the upper bound: with 3 candidates the index
        // is 0, 1 or 2, each equally likely.
        prefab = candidates[Random.Range(0, candidates.Count)];
        return prefab != null;
    }

    /// <summary>
    /// Uses the same position helper and follow-up setup as vanilla enemy spawn paths.
    /// </summary>
    public static void SpawnRandomEnemy()
    {
        // The same log line is written whether the room check or the prefab search failed.
        if (!CanSpawnInCurrentRoom() || !TryPickEnemyPrefab(out var enemyPrefab))
        {
            PriroTiaMod.Instance?.Logger.LogInfo("SpawnEnemy: no prefab source in this room.");
            return;
        }

        // Use the same spawn placement as the vanilla room-gen enemy flow.
        EnemySpawner.Preload();
        // The pool is prepared before Create so that the picked prefab has a pool entry when one
        // is needed.
        EnsurePoolRegistered(enemyPrefab);

        var position = BiomeGenerator.GetRandomPositionInIsland();
        var spawnParent = GetSpawnParent();
        var enemyRoot = EnemySpawner.Create(position, spawnParent, enemyPrefab);

        // When Create returns null, the steps that change components and register the enemy are
        // all skipped.
        if (enemyRoot == null)
        {
            return;
        }

        ResetFlashState(enemyRoot);

        if (enemyRoot.TryGetComponent(out UnitObject unitObject))
        {
            // Modifiers are blocked first and then any modifier already present is removed.
            unitObject.CanHaveModifier = false;
            unitObject.RemoveModifier();
        }

        // XP is turned off only when the loot item is the XP trinket; other loot types are left
        // unchanged.
        if (enemyRoot.TryGetComponent(out DropLootOnDeath dropLootOnDeath) && dropLootOnDeath.LootToDrop == InventoryItem.ITEM_TYPE.XP_TRINKET)
        {
            dropLootOnDeath.GiveXP = false;
        }

        // Without a chest instance, the spawned enemy is not added to any enemy list.
        if (enemyRoot.TryGetComponent(out Health health) && Interaction_Chest.Instance != null)
        {
            Interaction_Chest.Instance.AddEnemy(health);
        }
    }

    /// <summary>
    /// Does nothing for a null prefab, a missing pool, or a prefab that already has a pool entry.
    /// </summary>
    private static void EnsurePoolRegistered(GameObject prefab)
    {
        if (prefab == null || ObjectPool.instance == null)
        {
            return;
        }

        if (ObjectPool.instance.pooledObjects.ContainsKey(prefab))
        {
            return;
        }

        // An active, enabled object with HP above zero is treated as a live scene enemy and gets
        // no pool of its own.
        if (prefab.activeInHierarchy && prefab.TryGetComponent(out Health health) && health.HP > 0f && health.enabled)
        {
            return;
        }

        ObjectPoolExtensions.CreatePool(prefab, 2, true);
    }

    private static void ResetFlashState(GameObject root)
    {
        // Inactive children are included, so flash components on hidden parts are reset too.
        foreach (SimpleSpineFlash flash in root.GetComponentsInChildren<SimpleSpineFlash>(includeInactive: true))
        {
            flash.StopAllCoroutines();
            // AccessTools.Field returns null when a field name is not found, and the
            // null-conditional call then skips that field.
            AccessTools.Field(typeof(SimpleSpineFlash), "cFlashFillRoutine")?.SetValue(flash, null);
            AccessTools.Field(typeof(SimpleSpineFlash), "fadeRoutine")?.SetValue(flash, null);
            AccessTools.Field(typeof(SimpleSpineFlash), "FlashingRed")?.SetValue(flash, false);
        }
    }

    /// <summary>
    /// Strips the suffix Unity adds to instantiated objects: "Bat(Clone)" and "Bat (Clone)" both
    /// become "Bat"; names without the suffix are returned unchanged.
    /// </summary>
    private static string NormalizeEnemyTypeName(string name)
    {
        if (name.EndsWith("(Clone)"))
        {
            name = name[..^"(Clone)".Length].TrimEnd();
        }

        return name;
    }

    private static void AddCandidate(List<GameObject> candidates, HashSet<GameObject> seenObjects, GameObject prefab)
    {
        // HashSet.Add returns false for an object already seen, so each object is listed at most
        // once.
        if (prefab == null || !seenObjects.Add(prefab))
        {
            return;
        }

        candidates.Add(prefab);
    }

    private static void AddCandidateByType(List<GameObject> candidates, HashSet<GameObject> seenObjects, HashSet<string> seenTypes, GameObject prefab)
    {
        if (prefab == null)
        {
            return;
        }

        string normalizedName = NormalizeEnemyTypeName(prefab.name);

        // An object whose type name was already seen, or that is already listed, is skipped, so
        // the first object of each type (inactive templates before live enemies) stands for it.
        if (!seenTypes.Add(normalizedName) || seenObjects.Contains(prefab))
        {
            return;
        }

        AddCandidate(candidates, seenObjects, prefab);
    }

    /// <summary>
    /// A room enemy is a Team2 unit with health that is neither a boss nor carrying a Follower
    /// component.
    /// </summary>
    private static bool IsRoomEnemy(UnitObject unit)
    {
        if (unit == null || unit.health == null)
        {
            return false;
        }

        if (unit.health.team != Health.Team.Team2 || unit.IsBoss)
        {
            return false;
        }

        if (unit.GetComponent<Follower>() != null)
        {
            return false;
        }

        return true;
    }

    private static void CollectScenePrefabLists(List<GameObject> candidates, HashSet<GameObject> seenObjects)
    {
        // These collectors add prefabs directly and never record type names in seenTypes.
        foreach (EnemyScout enemyScout in Object.FindObjectsOfType<EnemyScout>())
        {
            if (enemyScout.EnemiesToSpawn == null)
            {
                continue;
            }

            foreach (GameObject enemyPrefab in enemyScout.EnemiesToSpawn)
            {
                AddCandidate(candidates, seenObjects, enemyPrefab);
            }
        }

        foreach (EnemyGuardian1 guardian1 in Object.FindObjectsOfType<EnemyGuardian1>())
        {
            if (guardian1.Enemies == null)
            {
                continue;
            }

            foreach (GameObject enemyPrefab in guardian1.Enemies)
            {
                AddCandidate(candidates, seenObjects, enemyPrefab);
            }
        }

        foreach (EnemyGuardian2 guardian2 in Object.FindObjectsOfType<EnemyGuardian2>())
        {
            if (guardian2.EnemyToSpawn == null)
            {
                continue;
            }

            foreach (GameObject enemyPrefab in guardian2.EnemyToSpawn)
            {
                AddCandidate(candidates, seenObjects, enemyPrefab);
            }
        }

        foreach (EnemyMiniGuardian1 miniGuardian in Object.FindObjectsOfType<EnemyMiniGuardian1>())
        {
            if (miniGuardian.Enemies == null)
            {
                continue;
            }

            foreach (GameObject enemyPrefab in miniGuardian.Enemies)
            {
                AddCandidate(candidates, seenObjects, enemyPrefab);
            }
        }
    }

    private static void CollectRoomEnemies(List<GameObject> candidates, HashSet<GameObject> seenObjects, HashSet<string> seenTypes)
    {
        GenerateRoom room = BiomeGenerator.Instance?.CurrentRoom?.generateRoom;

        if (room == null)
        {
            return;
        }

        // Prefer inactive templates so recently cleared rooms do not feed us remembered room instances.
        foreach (UnitObject unit in room.GetComponentsInChildren<UnitObject>(true))
        {
            if (!IsRoomEnemy(unit))
            {
                continue;
            }

            // The first pass takes only inactive units and the second pass takes only active ones,
            // so inactive units are always added to the list before active ones.
            if (unit.gameObject.activeInHierarchy)
            {
                continue;
            }

            AddCandidateByType(candidates, seenObjects, seenTypes, unit.gameObject);
        }

        foreach (UnitObject unit in room.GetComponentsInChildren<UnitObject>(true))
        {
            if (!IsRoomEnemy(unit))
            {
                continue;
            }

            if (!unit.gameObject.activeInHierarchy)
            {
                continue;
            }

            AddCandidateByType(candidates, seenObjects, seenTypes, unit.gameObject);
        }
    }

    private static void CollectLiveEnemyPrefabs(List<GameObject> candidates, HashSet<GameObject> seenObjects, HashSet<string> seenTypes)
    {
        // Iterates a copy of Health.team2, so changes to the static list during the loop do not
        // affect enumeration.
        foreach (Health health in new List<Health>(Health.team2))
        {
            // Dead, disabled or destroyed health objects are skipped.
            if (health == null || health.HP <= 0f || !health.enabled)
            {
                continue;
            }

            if (health.TryGetComponent(out Follower _))
            {
                continue;
            }

            if (health.TryGetComponent(out UnitObject unitObject) && unitObject.IsBoss)
            {
                continue;
            }

            GameObject candidate = health.gameObject;

            // When the object pool recorded this instance, its source prefab is used as the
            // candidate instead of the live object.
            if (ObjectPool.instance != null && ObjectPool.instance.spawnedObjects.TryGetValue(health.gameObject, out GameObject prefab) && prefab != null)
            {
                candidate = prefab;
            }

            AddCandidateByType(candidates, seenObjects, seenTypes, candidate);
        }
    }
}

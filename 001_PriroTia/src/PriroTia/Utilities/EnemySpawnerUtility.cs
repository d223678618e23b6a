/*
 * Spawns copies of enemy prefabs at one point, on a ring, or at random offsets around a center,
 * looking each prefab up by name in a static cache. The cache is filled lazily and once, on the
 * first lookup, by scanning every loaded GameObject. An object is kept if it belongs to no scene,
 * passes a name filter and carries a HealthManager. ClearCache empties the cache so the next
 * lookup scans again. A lookup tries the exact key first, then a case-insensitive exact match,
 * then a case-insensitive substring match in either direction. Each spawner instantiates,
 * activates and then initialises every copy, and skips any copy that throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PriroTia.Utilities;

/// <summary>
/// Utility class for spawning enemies in Hollow Knight.
/// </summary>
public static class EnemySpawnerUtility
{
    /// <summary>
    /// Keyed by the cleaned GameObject name with the dictionary's default case-sensitive comparer;
    /// when two prefabs clean to the same name, the first one found keeps the key.
    /// </summary>
    private static readonly Dictionary<string, GameObject> _enemyPrefabCache = new Dictionary<string, GameObject>();
    
    /// <summary>
    /// Set only at the end of InitializeEnemyCache and reset by ClearCache; while it is false, each
    /// public lookup scans before reading the cache.
    /// </summary>
    private static bool _cacheInitialized = false;

    /// <summary>
    /// Spawns an enemy at the specified position.
    /// </summary>
    /// <param name="enemyName">Name of the enemy to spawn</param>
    /// <param name="position">Position to spawn the enemy</param>
    /// <param name="count">Number of enemies to spawn</param>
    /// <returns>List of spawned enemy GameObjects</returns>
    public static List<GameObject> SpawnEnemy(string enemyName, Vector3 position, int count = 1)
    {
        var spawnedEnemies = new List<GameObject>();
        
        // Zero or negative counts return an empty list before any lookup, so they never trigger
        // the cache scan.
        if (count <= 0)
        {
            return spawnedEnemies;
        }

        // A null name throws from the dictionary lookup inside GetEnemyPrefab instead of returning
        // null.
        GameObject? enemyPrefab = GetEnemyPrefab(enemyName);
        if (enemyPrefab == null)
        {
            Debug.LogWarning($"[EnemySpawnerUtility] Could not find enemy prefab for: {enemyName}");
            return spawnedEnemies;
        }

        // Every copy is placed at the same position.
        for (int i = 0; i < count; i++)
        {
            try
            {
                var spawnedEnemy = UnityEngine.Object.Instantiate(enemyPrefab, position, Quaternion.identity);
                if (spawnedEnemy != null)
                {
                    // Activation comes before InitializeEnemy, so the copy is already active when
                    // its health, FSM and init hooks are touched.
                    spawnedEnemy.SetActive(true);
                    InitializeEnemy(spawnedEnemy);
                    spawnedEnemies.Add(spawnedEnemy);
                    PriroTiaMod.LogDebug($"[EnemySpawnerUtility] Spawned {enemyName} at {position}");
                }
            }
            catch (System.Exception ex)
            {
                // A failure affects only this copy and the loop goes on, so the returned list can
                // hold fewer than count enemies.
                Debug.LogError($"[EnemySpawnerUtility] Error spawning enemy {enemyName}: {ex.Message}");
            }
        }

        return spawnedEnemies;
    }

    /// <summary>
    /// Spawns enemies in a circle around a position.
    /// </summary>
    /// <param name="enemyName">Name of the enemy to spawn</param>
    /// <param name="centerPosition">Center position of the circle</param>
    /// <param name="radius">Radius of the circle</param>
    /// <param name="count">Number of enemies to spawn</param>
    /// <returns>List of spawned enemy GameObjects</returns>
    public static List<GameObject> SpawnEnemiesInCircle(string enemyName, Vector3 centerPosition, float radius, int count)
    {
        var spawnedEnemies = new List<GameObject>();
        
        if (count <= 0)
        {
            return spawnedEnemies;
        }

        GameObject? enemyPrefab = GetEnemyPrefab(enemyName);
        if (enemyPrefab == null)
        {
            Debug.LogWarning($"[EnemySpawnerUtility] Could not find enemy prefab for: {enemyName}");
            return spawnedEnemies;
        }

        for (int i = 0; i < count; i++)
        {
            // Angles are evenly spaced: count 4 gives 0, 90, 180 and 270 degrees, and with radius
            // 3 around (0,0) the copies land near (3,0), (0,3), (-3,0) and (0,-3).
            float angle = (360f / count) * i;
            // The z offset is 0, so every copy keeps the center's depth.
            Vector3 position = centerPosition + new Vector3(
                Mathf.Cos(angle * Mathf.Deg2Rad) * radius,
                Mathf.Sin(angle * Mathf.Deg2Rad) * radius,
                0f
            );

            try
            {
                var spawnedEnemy = UnityEngine.Object.Instantiate(enemyPrefab, position, Quaternion.identity);
                if (spawnedEnemy != null)
                {
                    spawnedEnemy.SetActive(true);
                    InitializeEnemy(spawnedEnemy);
                    spawnedEnemies.Add(spawnedEnemy);
                    PriroTiaMod.LogDebug($"[EnemySpawnerUtility] Spawned {enemyName} at {position}");
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[EnemySpawnerUtility] Error spawning enemy {enemyName}: {ex.Message}");
            }
        }

        return spawnedEnemies;
    }

    /// <summary>
    /// Spawns enemies randomly around a position within a certain radius.
    /// </summary>
    /// <param name="enemyName">Name of the enemy to spawn</param>
    /// <param name="centerPosition">Center position for random spawning</param>
    /// <param name="minDistance">Minimum distance from center</param>
    /// <param name="maxDistance">Maximum distance from center</param>
    /// <param name="count">Number of enemies to spawn</param>
    /// <returns>List of spawned enemy GameObjects</returns>
    public static List<GameObject> SpawnEnemiesRandomly(string enemyName, Vector3 centerPosition, float minDistance, float maxDistance, int count)
    {
        var spawnedEnemies = new List<GameObject>();
        
        if (count <= 0)
        {
            return spawnedEnemies;
        }

        GameObject? enemyPrefab = GetEnemyPrefab(enemyName);
        if (enemyPrefab == null)
        {
            Debug.LogWarning($"[EnemySpawnerUtility] Could not find enemy prefab for: {enemyName}");
            return spawnedEnemies;
        }

        for (int i = 0; i < count; i++)
        {
            // The angle is uniform over the full circle and the distance is uniform between
            // minDistance and maxDistance, so with 2 and 5 each copy lands 2 to 5 units from the
            // center in any direction.
            float randomAngle = UnityEngine.Random.Range(0f, 360f);
            float randomDistance = UnityEngine.Random.Range(minDistance, maxDistance);
            
            Vector3 position = centerPosition + new Vector3(
                Mathf.Cos(randomAngle * Mathf.Deg2Rad) * randomDistance,
                Mathf.Sin(randomAngle * Mathf.Deg2Rad) * randomDistance,
                0f
            );

            try
            {
                var spawnedEnemy = UnityEngine.Object.Instantiate(enemyPrefab, position, Quaternion.identity);
                if (spawnedEnemy != null)
                {
                    spawnedEnemy.SetActive(true);
                    InitializeEnemy(spawnedEnemy);
                    spawnedEnemies.Add(spawnedEnemy);
                    PriroTiaMod.LogDebug($"[EnemySpawnerUtility] Spawned {enemyName} at {position}");
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[EnemySpawnerUtility] Error spawning enemy {enemyName}: {ex.Message}");
            }
        }

        return spawnedEnemies;
    }

    /// <summary>
    /// Gets an enemy prefab by name from the cache or by searching.
    /// </summary>
    /// <param name="enemyName">Name of the enemy</param>
    /// <returns>GameObject prefab or null if not found</returns>
    public static GameObject? GetEnemyPrefab(string enemyName)
    {
        // Each public entry point checks this flag itself, so the first caller of any of them pays
        // for the scan.
        if (!_cacheInitialized)
        {
            InitializeEnemyCache();
        }
        // An exact, case-sensitive key returns at once; otherwise the linear scans in
        // FindEnemyByPartialName run and may return null.
        if (_enemyPrefabCache.TryGetValue(enemyName, out var prefab))
        {
            return prefab;
        }
        
        // Try partial matching
        return FindEnemyByPartialName(enemyName);
    }

    /// <summary>
    /// Gets all available enemy names.
    /// </summary>
    /// <returns>List of available enemy names</returns>
    public static List<string> GetAvailableEnemyNames()
    {
        if (!_cacheInitialized)
        {
            InitializeEnemyCache();
        }
        
        // Returns a new list of the keys, so callers can change it without touching the cache.
        return _enemyPrefabCache.Keys.ToList();
    }

    /// <summary>
    /// Checks if an enemy is available in the cache.
    /// </summary>
    /// <param name="enemyName">Name of the enemy</param>
    /// <returns>True if the enemy is available</returns>
    public static bool IsEnemyAvailable(string enemyName)
    {
        if (!_cacheInitialized)
        {
            InitializeEnemyCache();
        }
        // Uses the same fallback as GetEnemyPrefab, so a name that matches only partially still
        // counts as available.
        return _enemyPrefabCache.ContainsKey(enemyName) || FindEnemyByPartialName(enemyName) != null;
    }

    /// <summary>
    /// Initializes the enemy cache by scanning for enemy prefabs.
    /// </summary>
    private static void InitializeEnemyCache()
    {
        // The scan runs once per cache lifetime; prefabs loaded after it are not seen until
        // ClearCache is called and a later lookup scans again.
        PriroTiaMod.LogDebug("[EnemySpawnerUtility] Initializing enemy cache...");
        
        // Find all GameObjects that could be enemies
        var allGameObjects = Resources.FindObjectsOfTypeAll<GameObject>();
        
        int foundEnemies = 0;
        
        foreach (var obj in allGameObjects)
        {
            // Check if this is a valid enemy prefab
            if (IsValidEnemyPrefab(obj))
            {
                string cleanName = GetCleanEnemyName(obj.name);
                // Names that clean to an empty string are skipped, and duplicates after the first
                // are dropped without being counted.
                if (!string.IsNullOrEmpty(cleanName) && !_enemyPrefabCache.ContainsKey(cleanName))
                {
                    _enemyPrefabCache[cleanName] = obj;
                    foundEnemies++;
                    PriroTiaMod.LogDebug($"[EnemySpawnerUtility] Cached enemy: {cleanName} (original: {obj.name})");
                }
            }
        }
        
        // Set only after the loop completes; if the scan throws, the flag stays false and the next
        // lookup scans again, adding only keys not already present.
        _cacheInitialized = true;
        PriroTiaMod.LogDebug($"[EnemySpawnerUtility] Cache initialization complete. Found {foundEnemies} enemy prefabs.");
    }

    /// <summary>
    /// Checks if a GameObject is a valid enemy prefab.
    /// </summary>
    /// <param name="obj">GameObject to check</param>
    /// <returns>True if valid enemy prefab</returns>
    private static bool IsValidEnemyPrefab(GameObject obj)
    {
        // Must be a prefab (not valid in a scene)
        if (obj.scene.IsValid())
        {
            // Objects placed in a loaded scene have a valid scene; assets and prefabs returned by
            // FindObjectsOfTypeAll do not, so only those pass.
            return false;
        }
        
        // Exclude objects whose names mark them as non-enemies
        if (obj.name.Contains("Effect") || 
            obj.name.Contains("UI") || 
            obj.name.Contains("Particle") ||
            obj.name.Contains("Hit") ||
            obj.name.Contains("Death") ||
            obj.name.Contains("Clone") ||  // Exclude Clone objects
            obj.name.Contains("Journal") || // Exclude Journal UI objects
            obj.name.Contains("Corpse") || // Exclude Corpse objects
            obj.name.Contains("Damager") || // Exclude damage components
            obj.name.Contains("Range") || // Exclude range components
            obj.name.Contains("Detector") || // Exclude detector components
            obj.name.Contains("Sucker") || // Exclude sucker components
            obj.name.Contains("Physics Pusher") || // Exclude physics pushers
            obj.name.Contains("ThreadedEnemy")) // Exclude threaded enemy components
        {
            // These are case-sensitive substring tests, so a name containing any of these words
            // anywhere is rejected.
            return false;
        }
        
        // Must have HealthManager component (this is the key indicator for enemies)
        if (obj.GetComponent<HealthManager>() == null)
        {
            // The HealthManager must sit on the object itself; one that exists only on a child
            // does not count.
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Gets a clean enemy name from the original GameObject name.
    /// </summary>
    /// <param name="originalName">Original GameObject name</param>
    /// <returns>Clean enemy name</returns>
    private static string GetCleanEnemyName(string originalName)
    {
        // Remove common suffixes
        string cleanName = originalName;
        
        // Remove " (1)", " (2)", etc.
        var suffixes = new[] { " (1)", " (2)", " (3)", " (4)", " (5)", " (6)", " (7)", " (8)", " (9)" };
        // Only the first matching numbered suffix is removed, and only (1) to (9): "Crawler (2)"
        // becomes "Crawler", while "Crawler (10)" stays as it is.
        foreach (var suffix in suffixes)
        {
            if (cleanName.EndsWith(suffix))
            {
                cleanName = cleanName.Substring(0, cleanName.Length - suffix.Length);
                break;
            }
        }
        
        // Remove "Prefab" suffix
        if (cleanName.EndsWith("Prefab"))
        {
            // This runs after the number is stripped, so "Fly Prefab (1)" becomes "Fly Prefab",
            // then "Fly ", and Trim gives "Fly".
            cleanName = cleanName.Substring(0, cleanName.Length - "Prefab".Length);
        }
        
        return cleanName.Trim();
    }

    /// <summary>
    /// Finds an enemy by partial name matching.
    /// </summary>
    /// <param name="enemyName">Partial enemy name</param>
    /// <returns>GameObject prefab or null if not found</returns>
    private static GameObject? FindEnemyByPartialName(string enemyName)
    {
        // First try exact match (case-insensitive)
        foreach (var kvp in _enemyPrefabCache)
        {
            // The first pass catches case differences only, such as "crawler" for the key
            // "Crawler". It finishes before any substring test, so an exact name always beats a
            // partial one.
            if (kvp.Key.Equals(enemyName, System.StringComparison.OrdinalIgnoreCase))
            {
                return kvp.Value;
            }
        }
        
        // Then try partial match (case-insensitive)
        foreach (var kvp in _enemyPrefabCache)
        {
            // Matches in both directions: "Craw" matches "Crawler", and "Big Crawler" also matches
            // "Crawler". The first hit in the dictionary's enumeration order is returned, and an
            // empty name matches the first entry.
            if (kvp.Key.Contains(enemyName, System.StringComparison.OrdinalIgnoreCase) || 
                enemyName.Contains(kvp.Key, System.StringComparison.OrdinalIgnoreCase))
            {
                return kvp.Value;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Initializes a spawned enemy with common setup.
    /// </summary>
    /// <param name="enemy">The spawned enemy GameObject</param>
    private static void InitializeEnemy(GameObject enemy)
    {
        // Heal to full health
        var healthManager = enemy.GetComponent<HealthManager>();
        if (healthManager != null)
        {
            healthManager.HealToMax();
        }
        
        // Start alert state
        var fsm = PlayMakerFSM.FindFsmOnGameObject(enemy, "chaser");
        // Only an FSM named "chaser" that has a bool named "Start Alert" is changed; if either is
        // missing, the copy's FSM is left untouched.
        if (fsm != null)
        {
            var startAlertBool = fsm.FsmVariables.FindFsmBool("Start Alert");
            if (startAlertBool != null)
            {
                startAlertBool.Value = true;
            }
        }
        
        // Call initialization methods if they exist
        var initializable = enemy.GetComponent<IInitialisable>();
        if (initializable != null)
        {
            // OnAwake is called before OnStart, in the same order Unity uses for Awake and Start.
            initializable.OnAwake();
            initializable.OnStart();
        }
    }

    /// <summary>
    /// Clears the enemy cache (useful for testing).
    /// </summary>
    public static void ClearCache()
    {
        // Clearing the dictionary and the flag together makes the next lookup scan every loaded
        // object again.
        _enemyPrefabCache.Clear();
        _cacheInitialized = false;
    }
}

/*
 * Spawns a copy of a randomly chosen live enemy that is already in the current scene, placed near
 * the hero. TrySpawnNearbyEnemy gathers every active object on layer 11, keeps those that pass
 * IsValidEnemy, picks one at random and passes it to CloneAndSpawnEnemy. That clone path is shared
 * with the chosen-enemy effect. It gives the clone the source's local scale and a position sampled
 * around the hero and tested against terrain layers. It also heals the clone to full and moves its
 * PlayMaker FSM into a preferred state. CleanEnemyName is shared too, trimming the clone suffix
 * for the viewer message.
 */
using ConnectorLib.JSON;
using PriroTia.Harmony;
using HutongGames.PlayMaker.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("spawn_random_enemy")]
public class SpawnRandomEnemy(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    // Configuration constants
    public const float SPAWN_DISTANCE = 8.0f; // Distance from player to spawn enemies
    public const int MAX_SAVED_ENEMIES = 50; // Maximum number of saved enemies

    // Store enemy data for spawning
    private static List<EnemyData> savedEnemyData = new List<EnemyData>();

    [System.Serializable]
    private class EnemyData
    {
        public string prefabName;
        public Vector3 scale;
        public string sceneName;
        public float spawnTime;
    }

    /// <summary>
    /// Unlike the speed effect, a missing hero here is a Failure, not a Retry.
    /// </summary>
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // Get the hero controller for reference
            HeroController heroController = HeroController.instance;
            if (heroController == null)
            {
                return EffectResponse.Failure(request.ID, "HeroController not found.");
            }

            // Try to spawn nearby enemy directly
            GameObject spawnedEnemy = TrySpawnNearbyEnemy(heroController);
            // Null covers both an empty layer-11 list and a list in which nothing passed the
            // validity filter.
            if (spawnedEnemy != null)
            {
                PriroTiaMod.LogDebug("Spawned nearby enemy: " + spawnedEnemy.name);
                
                // Show success message with enemy name
                string enemyName = CleanEnemyName(spawnedEnemy.name);
                // "{viewer}" is a literal placeholder inside a non-interpolated string and is
                // passed to ShowMsg with request.viewer.
                PriroTiaMod.ShowMsg(request.viewer, 
                                    "<color=#FF6B6B>{viewer}</color> <color=#FF4500>spawned</color> " +
                                    "<color=#FFFFFF>a</color> <color=#FFD93D>" + enemyName + "</color>!");
                return EffectResponse.Success(request.ID);
            }
            else
            {
                return EffectResponse.Failure(request.ID, "No enemies found to spawn.");
            }
        }
        catch (Exception e)
        {
            PriroTiaMod.Instance.Logger.LogError($"SpawnRandomEnemy Error: {e}");
            return EffectResponse.Failure(request.ID, "Error spawning enemy: " + e.Message);
        }
    }

    /// <summary>
    /// Works only with enemies present right now, so in a room with no qualifying enemy the effect
    /// fails rather than waiting.
    /// </summary>
    private GameObject TrySpawnNearbyEnemy(HeroController heroController)
    {
        // Get enemies from current scene
        List<GameObject> currentSceneEnemies = FindEnemiesInScene();
        
        PriroTiaMod.LogDebug($"Found {currentSceneEnemies.Count} total enemies in scene");
        
        // Stops early so the LINQ filter and Random.Range never run on an empty list.
        if (currentSceneEnemies.Count == 0)
        {
            PriroTiaMod.LogDebug("No enemies found in current scene");
            return null;
        }

        // Filter for valid enemies
        List<GameObject> validEnemies = currentSceneEnemies.Where(IsValidEnemy).ToList();
        
        // The filter keeps the relative order of FindObjectsOfType, but the pick below is random,
        // so that order does not matter.
        PriroTiaMod.LogDebug($"Found {validEnemies.Count} valid enemies after filtering");
        
        if (validEnemies.Count == 0)
        {
            PriroTiaMod.LogDebug("No valid enemies found (excluding corpses and heads)");
            return null;
        }

        // Randomly select an enemy
        GameObject originalEnemy = validEnemies[UnityEngine.Random.Range(0, validEnemies.Count)];

        // Clone and spawn the enemy
        PriroTiaMod.Instance.Logger.LogInfo($"Spawning Enemy - {originalEnemy}");

        // originalEnemy was chosen with the integer overload of Random.Range, whose upper bound is
        // exclusive. With 3 valid enemies the index is 0, 1 or 2, and never 3.
        GameObject clonedEnemy = CloneAndSpawnEnemy(originalEnemy, heroController);
        
        // The follow-up check only logs, so a clone that vanishes right away still counts as a
        // success.
        if (clonedEnemy != null)
        {
            // Check if it's still there in a few frames
            PriroTiaMod.Instance.StartCoroutine(CheckEnemyAfterSpawn(clonedEnemy));
        }
        return clonedEnemy;
    }

    /// <summary>
    /// Scans every active GameObject in the loaded scenes on each call. Child objects are included
    /// as well as roots, so parts of an enemy on layer 11 also enter the list and must be removed
    /// by IsValidEnemy.
    /// </summary>
    public static List<GameObject> FindEnemiesInScene()
    {
        // Get all enemies on the ENEMIES layer (layer 11)
        List<GameObject> sceneEnemies = new List<GameObject>();
        
        // First, get all GameObjects in the scene
        GameObject[] allObjects = UnityEngine.Object.FindObjectsOfType<GameObject>();
        
        foreach (GameObject obj in allObjects)
        {
            // Check if object is on ENEMIES layer (layer 11)
            if (obj.layer == 11)
            {
                // Membership is decided only by layer number; no component is checked at this
                // stage.
                sceneEnemies.Add(obj);
            }
        }
        
        PriroTiaMod.LogDebug($"Found {sceneEnemies.Count} objects on ENEMIES layer");
        return sceneEnemies;
    }

    /// <summary>
    /// All checks must pass. Cheap layer, name and tag tests run before the component lookups, and
    /// the first failure returns false with a logged reason.
    /// </summary>
    public static bool IsValidEnemy(GameObject enemy)
    {
        if (enemy == null)
        {
            PriroTiaMod.LogDebug("Enemy is null");
            return false;
        }

        // Check for corpse effects - reject if on Corpse layer (layer 26)
        if (enemy.layer == 26) // "Corpse" layer
        {
            // Objects on layer 26 never reach this point from FindEnemiesInScene, which keeps only
            // layer 11. This test matters when the method is called on other objects.
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: is corpse (layer {enemy.layer})");
            return false;
        }

        // Check if enemy is a head - reject if name contains "Head"
        if (enemy.name.ToLower().Contains("head"))
        {
            // The name is lowered first, so "Head", "HEAD" and "Big head" are all rejected.
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: is head");
            return false;
        }

        // Check if enemy is a projectile - reject if has "Enemy Projectile" tag
        if (enemy.CompareTag("Enemy Projectile"))
        {
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: is projectile");
            return false;
        }

        // Check if enemy is a destructible object - reject if name suggests destructible
        string enemyName = enemy.name.ToLower();
        // These are plain substring matches anywhere in the lowered name, not whole-word matches.
        if (enemyName.Contains("destructible") || 
            enemyName.Contains("breakable") || 
            enemyName.Contains("barrel") ||
            enemyName.Contains("crate") ||
            enemyName.Contains("pot") ||
            enemyName.Contains("vase"))
        {
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: is destructible object");
            return false;
        }

        // Check for HealthManager component
        var healthManager = enemy.GetComponent<HealthManager>();
        // The clone relies on this component being present, since SetupSpawnedEnemy heals it to
        // full.
        if (healthManager == null)
        {
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: no HealthManager");
            return false;
        }
        
        // Check if enemy is alive
        if (healthManager.hp <= 0)
        {
            // A source with 0 or negative hp is skipped, which also excludes enemies that are
            // dying but not yet moved to the corpse layer.
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: is dead (hp: {healthManager.hp})");
            return false;
        }

        // Check if enemy is invincible
        if (healthManager.CheckInvincible())
        {
            // Invincible sources are skipped so that a clone does not inherit an invincible state
            // at spawn.
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: is invincible");
            return false;
        }

        // Check for enemy death effects component
        bool hasDeathEffects = enemy.GetComponent<EnemyDeathEffects>() != null;
        
        // Check for enemy hit effects component - this is a strong indicator of a real enemy
        bool hasHitEffects = enemy.GetComponent<EnemyHitEffectsRegular>() != null ||
                            enemy.GetComponent<EnemyHitEffectsShade>() != null;
        
        // Must have at least one enemy-specific component
        if (!hasDeathEffects && !hasHitEffects)
        {
            // Either a death-effects component or one of the two hit-effects components is enough.
            // Only objects with none of the three are rejected.
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: no enemy-specific components (DeathEffects: {hasDeathEffects}, HitEffects: {hasHitEffects})");
            return false;
        }

        // Check if enemy is active
        if (!enemy.activeInHierarchy)
        {
            // Last check, so an inactive object still produces the more specific rejection message
            // when it fails an earlier test.
            PriroTiaMod.LogDebug($"Enemy {enemy.name} rejected: not active in hierarchy");
            return false;
        }

        PriroTiaMod.LogDebug($"Enemy {enemy.name} is VALID");
        return true;
    }

    // Clone function that directly clones and spawns the enemy
    public static GameObject CloneAndSpawnEnemy(GameObject originalEnemy, HeroController heroController)
    {
        // Clone the enemy
        GameObject clonedEnemy = UnityEngine.Object.Instantiate(originalEnemy);

        // Set up the enemy
        SetupSpawnedEnemy(clonedEnemy, heroController, originalEnemy.transform.localScale);

        // The returned clone has already been positioned, scaled, activated, healed and set into a
        // preferred FSM state. Unity names it after the source plus "(Clone)", which callers strip
        // for display.
        return clonedEnemy;
    }

    /// <summary>
    /// Order matters. The clone starts at its source's position, so moving it before
    /// SetActive(true) means anything that starts on activation already sees the spawn point.
    /// Health and FSM state are set only after activation.
    /// </summary>
    private static void SetupSpawnedEnemy(GameObject enemy, HeroController heroController, Vector3 originalScale)
    {
        PriroTiaMod.LogDebug("Setting up enemy: " + enemy.name);
        PriroTiaMod.LogDebug($"Enemy active before setup: {enemy.activeInHierarchy}");
        PriroTiaMod.LogDebug($"Enemy position before setup: {enemy.transform.position}");
        
        // Position near hero first, before any activation
        Vector3 spawnPosition = GetRandomSpawnPosition(heroController);
        // The position is taken from GetRandomSpawnPosition, which always returns a value because
        // it falls back to a point above the hero.
        enemy.transform.position = spawnPosition;
        // The scale is the source's localScale, read before cloning, so the clone matches the
        // enemy it was copied from.
        enemy.transform.localScale = originalScale;
        
        PriroTiaMod.LogDebug($"Enemy positioned at: {enemy.transform.position}");

        // Activate first so PlayMaker can initialize properly
        enemy.SetActive(true);
        // For a clone of an already active scene enemy this call changes nothing, but it activates
        // clones of inactive sources.
        PriroTiaMod.LogDebug($"Enemy active after SetActive(true): {enemy.activeInHierarchy}");

        // Ensure health is set
        HealthManager healthManager = enemy.GetComponent<HealthManager>();
        // The clone copies the source's current hp, which may be reduced by earlier hits.
        // HealToMax returns it to full.
        if (healthManager != null)
        {
            // Set health to max HP
            healthManager.HealToMax();
        }
        else
        {
            Debug.LogWarning($"Enemy {enemy.name} has no HealthManager!");
        }

        // Reset FSM to initial state through PlayMaker
        PlayMakerFSM fsm = enemy.GetComponent<PlayMakerFSM>();
        // Only the first PlayMakerFSM on the object is looked up. Other FSMs on it or on its
        // children keep whatever state was copied.
        if (fsm != null)
        {
            PriroTiaMod.LogDebug("Found PlayMakerFSM on enemy: " + enemy.name);
            
            // Get FSM first
            HutongGames.PlayMaker.Fsm fsmInstance = fsm.Fsm;
            if (fsmInstance != null)
            {
                PriroTiaMod.LogDebug("FSM found, current state: " + fsmInstance.ActiveStateName);
                
                // Try different common states in order of preference
                string[] preferredStates = { "Idle", "Patrol", "Chase", "Alert", "Attack" };
                
                // States are tried in the listed order, and the first one the FSM defines wins. An
                // FSM with "Patrol" and "Attack" but no "Idle" is set to "Patrol". With none of
                // the five it stays in its copied state.
                foreach (string stateName in preferredStates)
                {
                    // GetState returns null for a name the FSM does not define, so SetState is
                    // only called with an existing state.
                    if (fsmInstance.GetState(stateName) != null)
                    {
                        PriroTiaMod.LogDebug("Setting FSM state to: " + stateName);
                        fsmInstance.SetState(stateName);
                        break;
                    }
                }
                
                PriroTiaMod.LogDebug("FSM state after setup: " + fsmInstance.ActiveStateName);
            }
        }
        else
        {
            Debug.LogWarning($"Enemy {enemy.name} has no PlayMakerFSM!");
        }

        // Everything from here on only logs the resulting state and changes nothing on the enemy.
        PriroTiaMod.LogDebug($"Enemy final state - Active: {enemy.activeInHierarchy}, Position: {enemy.transform.position}, Scale: {enemy.transform.localScale}");
        
        // Check important components
        bool hasHealth = enemy.GetComponent<HealthManager>() != null;
        bool hasCollider = enemy.GetComponent<Collider2D>() != null;
        bool hasRigidbody = enemy.GetComponent<Rigidbody2D>() != null;
        bool hasRenderer = enemy.GetComponent<Renderer>() != null;
        
        PriroTiaMod.LogDebug($"Enemy components - Health: {hasHealth}, Collider: {hasCollider}, Rigidbody: {hasRigidbody}, Renderer: {hasRenderer}");
        
        if (hasRenderer)
        {
            Renderer renderer = enemy.GetComponent<Renderer>();
            // isVisible reflects camera rendering, so on the spawn frame it can read false even
            // for an enabled renderer.
            PriroTiaMod.LogDebug($"Renderer enabled: {renderer.enabled}, visible: {renderer.isVisible}");
        }
        
        if (hasRigidbody)
        {
            Rigidbody2D rb = enemy.GetComponent<Rigidbody2D>();
            PriroTiaMod.LogDebug($"Rigidbody velocity: {rb.velocity}, angularVelocity: {rb.angularVelocity}");
        }
        
        PriroTiaMod.LogDebug($"Spawned enemy at position: {spawnPosition}");
    }

    /// <summary>
    /// Samples points on a full circle around the hero, at a distance from 2 to 8 units. It returns
    /// the first point that IsValidSpawnPosition accepts, and otherwise a fixed point above the
    /// hero.
    /// </summary>
    private static Vector3 GetRandomSpawnPosition(HeroController heroController)
    {
        Vector3 playerPosition = heroController.transform.position;
        
        // Simple approach: try random positions around player and check if valid
        const int maxAttempts = 20;
        
        for (int attempt = 0; attempt < maxAttempts; attempt++)
        {
            // Generate random angle and distance
            float randomAngle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
            // The float overload of Random.Range includes both ends, so candidates lie between 2
            // and 8 units from the hero.
            float randomDistance = UnityEngine.Random.Range(2.0f, 8.0f);
            
            // Polar to Cartesian in the XY plane. An angle of 90 degrees at distance 5 gives an
            // offset of about (0, 5, 0), and 180 degrees gives (-5, 0, 0). Z stays at the hero's
            // depth.
            Vector3 offset = new Vector3(
                Mathf.Cos(randomAngle) * randomDistance,
                Mathf.Sin(randomAngle) * randomDistance,
                0f
            );
            
            Vector3 candidatePosition = playerPosition + offset;
            
            // Check if this position is valid (no obstacles, has ground below)
            if (IsValidSpawnPosition(candidatePosition))
            {
                PriroTiaMod.LogDebug($"Found valid spawn position at {candidatePosition} after {attempt + 1} attempts");
                // The loop ends on the first accepted candidate, so at most 20 random points and
                // 20 rounds of physics queries run per spawn.
                return candidatePosition;
            }
        }
        
        // Fallback: spawn above player if no valid position found
        Vector3 fallbackPosition = playerPosition + Vector3.up * 3.0f;
        UnityEngine.Debug.LogWarning($"Could not find valid spawn position after {maxAttempts} attempts, using fallback position: {fallbackPosition}");
        // This fallback point, 3 units straight above the hero, is not checked for walls or
        // ground.
        return fallbackPosition;
    }
    
    /// <summary>
    /// A point passes only if all four tests pass. No solid collider may lie within 1 unit, terrain
    /// must lie within 2 units below, no terrain may lie within 2 units above, and no terrain may
    /// lie within 1 unit to the left or right.
    /// </summary>
    private static bool IsValidSpawnPosition(Vector3 position)
    {
        float checkRadius = 1.0f; // Check area around enemy
        float groundCheckDistance = 2.0f;

        // Check for obstacles around position - only reject if we hit walls/terrain, not items
        Collider2D[] obstacles = Physics2D.OverlapCircleAll(position, checkRadius);
        // OverlapCircleAll is called without a layer mask, so colliders on every layer are
        // returned. Non-solid ones are sorted out by IsSolidObstacle.
        foreach (Collider2D obstacle in obstacles)
        {
            // Skip the hero and common non-blocking objects
            if (!obstacle.CompareTag("Player") && IsSolidObstacle(obstacle))
            {
                PriroTiaMod.LogDebug($"Position {position} blocked by {obstacle.name} on layer {obstacle.gameObject.layer}");
                // A single solid collider is enough to reject the point. Colliders tagged "Player"
                // are ignored even if they are on a blocking layer.
                return false;
            }
        }
        
        // Check for ground below - enemy needs to land on something
        bool hasGroundBelow = Physics2D.Raycast(position, Vector2.down, groundCheckDistance, GetTerrainLayerMask());
        // Raycast returns a RaycastHit2D, which converts to true only when a collider was hit. A
        // point 1.5 units above a floor passes this test, and one 2.5 units above fails it.
        if (!hasGroundBelow)
        {
            PriroTiaMod.LogDebug($"Position {position} has no ground below");
            return false;
        }

        // Check for ceiling above (common cause of crashes)
        bool hasCeiling = Physics2D.Raycast(position, Vector2.up, groundCheckDistance, GetTerrainLayerMask());
        // The ceiling ray uses the same 2-unit reach, so together with the ground test the point
        // needs floor within 2 units below and open space for 2 units above.
        if (hasCeiling)
        {
            PriroTiaMod.LogDebug($"Position {position} has ceiling above");
            return false;
        }
        
        // Check for walls on sides
        bool leftWall = Physics2D.Raycast(position, Vector2.left, checkRadius, GetTerrainLayerMask());
        bool rightWall = Physics2D.Raycast(position, Vector2.right, checkRadius, GetTerrainLayerMask());
        // The side rays use the 1-unit check radius, so a point 0.8 units from a wall is rejected.
        if (leftWall || rightWall)
        {
            PriroTiaMod.LogDebug($"Position {position} has walls on sides");
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// A collider counts as solid if it is on one of the three terrain layers or if its lowered
    /// name contains any of the listed words. Either test alone is enough.
    /// </summary>
    private static bool IsSolidObstacle(Collider2D collider)
    {
        // Check if this is a solid obstacle that would block spawning
        int layer = collider.gameObject.layer;
        
        // Common terrain layers that would block spawning
        int[] blockingLayers = { 8, 25, 19 }; // Terrain, SolidTerrain, Inspectable_Solid
        
        foreach (int blockingLayer in blockingLayers)
        {
            if (layer == blockingLayer)
            {
                return true;
            }
        }
        
        // Check by name for common terrain objects
        string objName = collider.name.ToLower();
        if (objName.Contains("wall") || objName.Contains("floor") || 
            objName.Contains("ceiling") || objName.Contains("platform") ||
            objName.Contains("block") || objName.Contains("stone"))
        {
            // Name matching catches colliders on other layers, such as a "Stone Platform" on a
            // layer that is not terrain.
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// 1 &lt;&lt; 8 is 256, 1 &lt;&lt; 19 is 524288 and 1 &lt;&lt; 25 is 33554432. Their OR is
    /// 34078976, and the int converts implicitly to a LayerMask, so the rays only hit those three
    /// layers.
    /// </summary>
    private static LayerMask GetTerrainLayerMask()
    {
        // Get terrain layers: Terrain (8), SolidTerrain (25), Inspectable_Solid (19)
        return (1 << 8) | (1 << 25) | (1 << 19);
    }

    // Function to log all components of spawned enemy
    private void LogEnemyComponents(GameObject enemy)
    {
        // Walks the enemy, its children and its grandchildren only. Deeper descendants are not
        // listed.
        PriroTiaMod.LogDebug("=== COMPONENT ANALYSIS FOR " + enemy.name + " ===");
        
        // Log components on main GameObject
        Component[] components = enemy.GetComponents<Component>();
        PriroTiaMod.LogDebug($"Main GameObject Components ({components.Length}):");
        foreach (Component component in components)
        {
            // GetComponents can return null entries, for example for a component whose script
            // cannot be loaded. Those entries are skipped rather than dereferenced.
            if (component != null)
            {
                PriroTiaMod.LogDebug($"  - {component.GetType().Name}: {component.name}");
            }
        }

        // Log all child components
        int childCount = enemy.transform.childCount;
        PriroTiaMod.LogDebug($"Child GameObjects ({childCount}):");
        for (int i = 0; i < childCount; i++)
        {
            Transform child = enemy.transform.GetChild(i);
            PriroTiaMod.LogDebug($"  Child {i}: {child.name}");
            
            Component[] childComponents = child.GetComponents<Component>();
            PriroTiaMod.LogDebug($"    Components ({childComponents.Length}):");
            foreach (Component component in childComponents)
            {
                if (component != null)
                {
                    PriroTiaMod.LogDebug($"      - {component.GetType().Name}: {component.name}");
                }
            }
            
            // Check for nested children
            int grandChildCount = child.childCount;
            // Grandchildren get their names and component types logged, but their own children are
            // not visited.
            if (grandChildCount > 0)
            {
                PriroTiaMod.LogDebug($"    Grandchildren ({grandChildCount}):");
                for (int j = 0; j < grandChildCount; j++)
                {
                    Transform grandChild = child.GetChild(j);
                    PriroTiaMod.LogDebug($"      Grandchild {j}: {grandChild.name}");
                    Component[] grandChildComponents = grandChild.GetComponents<Component>();
                    foreach (Component component in grandChildComponents)
                    {
                        if (component != null)
                        {
                            PriroTiaMod.LogDebug($"        - {component.GetType().Name}: {component.name}");
                        }
                    }
                }
            }
        }

        // Log specific important components
        PriroTiaMod.LogDebug($"=== IMPORTANT COMPONENTS FOR {enemy.name} ===");
        
        // HealthManager
        HealthManager healthManager = enemy.GetComponent<HealthManager>();
        
        // PlayMakerFSM
        PlayMakerFSM fsm = enemy.GetComponent<PlayMakerFSM>();
        if (fsm != null)
        {
            // This reads fsm.Fsm without a null check, unlike SetupSpawnedEnemy, which tests it
            // first.
            PriroTiaMod.LogDebug($"PlayMakerFSM: {fsm.FsmName}, State: {fsm.Fsm.ActiveStateName}");
        }
        
        // Collider2D
        Collider2D collider = enemy.GetComponent<Collider2D>();
        if (collider != null)
        {
            PriroTiaMod.LogDebug($"Collider2D: {collider.GetType().Name}, IsTrigger: {collider.isTrigger}");
        }
        
        // Rigidbody2D
        Rigidbody2D rigidbody2D = enemy.GetComponent<Rigidbody2D>();
        if (rigidbody2D != null)
        {
            PriroTiaMod.LogDebug($"Rigidbody2D: Mass={rigidbody2D.mass}, GravityScale={rigidbody2D.gravityScale}");
        }
        
        // Renderer
        Renderer renderer = enemy.GetComponent<Renderer>();
        if (renderer != null)
        {
            PriroTiaMod.LogDebug($"Renderer: {renderer.GetType().Name}, Enabled: {renderer.enabled}");
        }
        
        // Animator
        Animator animator = enemy.GetComponent<Animator>() as Animator;
        if (animator != null)
        {
            PriroTiaMod.LogDebug($"Animator: Enabled: {animator.enabled}, Controller: {animator.runtimeAnimatorController?.name}");
        }

        // Check for enemy-specific components
        EnemyDeathEffects deathEffects = enemy.GetComponent<EnemyDeathEffects>();
        if (deathEffects != null)
        {
            PriroTiaMod.LogDebug($"EnemyDeathEffects: {deathEffects.GetType().Name}");
        }
        
        EnemyHitEffectsRegular hitEffectsRegular = enemy.GetComponent<EnemyHitEffectsRegular>();
        if (hitEffectsRegular != null)
        {
            PriroTiaMod.LogDebug($"EnemyHitEffectsRegular: {hitEffectsRegular.GetType().Name}");
        }
        
        EnemyHitEffectsShade hitEffectsShade = enemy.GetComponent<EnemyHitEffectsShade>();
        if (hitEffectsShade != null)
        {
            PriroTiaMod.LogDebug($"EnemyHitEffectsShade: {hitEffectsShade.GetType().Name}");
        }

        PriroTiaMod.LogDebug($"=== END COMPONENT ANALYSIS FOR {enemy.name} ===");
    }

    private System.Collections.IEnumerator CheckEnemyAfterSpawn(GameObject enemy)
    {
        // This is the same diagnostic as in the chosen-enemy effect. It waits 0.1 seconds of
        // scaled time, then logs whether the clone was destroyed, deactivated or is still active.
        yield return new UnityEngine.WaitForSeconds(0.1f);

        if (enemy == null)
        {
            Debug.LogError("Enemy was destroyed immediately after spawning!");
        }
        else if (!enemy.activeInHierarchy)
        {
            Debug.LogWarning($"Enemy {enemy.name} was deactivated after spawning");
        }
        else
        {
            PriroTiaMod.LogDebug($"Enemy {enemy.name} is still active and in scene at position {enemy.transform.position}");
        }
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // The clone is not tracked, so it stays in the scene after the effect ends.
        return EffectResponse.Finished(request.ID);
    }

    // Utility function to clean up enemy names for display
    public static string CleanEnemyName(string enemyName)
    {
        // Null or empty input is returned unchanged, so callers get null back for a null name.
        if (string.IsNullOrEmpty(enemyName))
            return enemyName;
            
        // Remove "(Clone)" suffix that Unity adds when instantiating
        int cloneIndex = enemyName.IndexOf("(");
        // The name is cut at the first "(" and trimmed. "Crawler (1)(Clone)" becomes "Crawler",
        // and a name without "(" is returned as it is.
        if (cloneIndex >= 0)
        {
            enemyName = enemyName.Substring(0, cloneIndex).Trim();
        }
        
        return enemyName;
    }
}

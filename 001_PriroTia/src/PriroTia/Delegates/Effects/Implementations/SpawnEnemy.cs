/*
 * Spawns one copy of a preloaded enemy prefab near the hero when a viewer triggers the effect.
 * Start answers with Retry until the prefab loader reports ready, takes the enemy id from the
 * request code, fetches that prefab and hands it to SpawnRandomEnemy.CloneAndSpawnEnemy for
 * placement and setup. A short coroutine then logs whether the clone survived its first tenth of a
 * second. The viewer's name goes into an on-screen message. Stop has nothing to undo and only
 * reports the effect finished.
 */
using System;
using ConnectorLib.JSON;
using PriroTia.Utilities;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("spawn_crawler")]
public class SpawnEnemy(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        if (!PrefabLoader.checkPreload())
        {
            // Retry rather than Failure, so the same request can be tried again once checkPreload
            // returns true.
            return EffectResponse.Retry(request.ID);
        }
        try
        {
            // Get the hero controller for reference
            HeroController heroController = HeroController.instance;
            if (heroController == null)
            {
                return EffectResponse.Failure(request.ID, "HeroController not found.");
            }

            // The id is the second underscore-separated part, so "spawn_crawler" gives "crawler".
            // A code with no underscore throws IndexOutOfRangeException, which the catch below
            // turns into a Failure response.
            string enemyType = request.code.Split('_')[1];
            // Try to spawn nearby enemy directly
            GameObject spawnedEnemy = TrySpawnNearbyEnemy(enemyType, heroController);
            if (spawnedEnemy != null)
            {
                PriroTiaMod.LogDebug("Spawned nearby enemy: " + spawnedEnemy.name);

                // Show success message with enemy name
                string enemyName = SpawnRandomEnemy.CleanEnemyName(spawnedEnemy.name);
                // The string is not interpolated, so "{viewer}" reaches ShowMsg as literal text,
                // together with request.viewer.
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

    private GameObject TrySpawnNearbyEnemy(string id, HeroController heroController)
    {
        // A null prefab makes this method return null, which Start reports as "No enemies found to
        // spawn."
        GameObject enemy = PrefabLoader.getPrefab(id);

        if (enemy == null)
        {
            return null;
        }

        PriroTiaMod.Instance.Logger.LogInfo($"Spawning Enemy - {enemy}");

        GameObject clonedEnemy = SpawnRandomEnemy.CloneAndSpawnEnemy(enemy, heroController);

        if (clonedEnemy != null)
        {
            // Check if it's still there in a few frames
            PriroTiaMod.Instance.StartCoroutine(CheckEnemyAfterSpawn(clonedEnemy));
        }
        return clonedEnemy;
    }

    private System.Collections.IEnumerator CheckEnemyAfterSpawn(GameObject enemy)
    {
        // WaitForSeconds uses scaled game time, so this check is delayed for as long as the game's
        // time scale is zero.
        yield return new UnityEngine.WaitForSeconds(0.1f);

        // Unity's overloaded null check is also true for an object destroyed after spawning, so
        // this catches clones removed within the wait.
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
        // The spawned enemy is not tracked, so ending the effect leaves it in the scene.
        return EffectResponse.Finished(request.ID);
    }
}

using System;
using ConnectorLib.JSON;
using Photon.Pun;
using UnityEngine;
using Newtonsoft.Json;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Effect that drops a tumbleweed near the local player, spawning it here on the host and asking
/// the host to do it otherwise.
/// </summary>
[Effect("spawn_tumbleweed")]
public class SpawnTumbleweedEffect : Effect
{
    public SpawnTumbleweedEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        // Log effect execution start
        PriroTiaMod.Instance.Logger.LogInfo("[SpawnTumbleweedEffect] Effect started");

        var character = Character.localCharacter;
        // The effect applies only to a live, enabled, conscious local character; otherwise it
        // reports temporarily unavailable so the request can be tried again later.
        if (character == null || character != Character.localCharacter
            || !character.isActiveAndEnabled || character.data.dead || character.data.fullyPassedOut)
        {
            PriroTiaMod.Instance.Logger.LogWarning("[SpawnTumbleweedEffect] Character validation failed");
            return EffectResponse.Failure(request.ID, StandardErrors.TemporarilyUnavailable);
        }

        // Check if we're the host first
        if (PhotonNetwork.IsMasterClient)
        {
            return SpawnTumbleweedDirectly(character, request);
        }

        // For non-host, send event data to host
        return SpawnTumbleweedViaHost(character, request);
    }

    /// <summary>
    /// Host-only path: room objects belong to the room rather than this client, so the hazard stays
    /// after this player leaves.
    /// </summary>
    private EffectResponse SpawnTumbleweedDirectly(Character character, EffectRequest request)
    {
        var spawnPos = GetSpawnPosition(character);
        try
        {
            // Position and rotation to Quaternion.identity
            var spawnPosition = spawnPos;
            Quaternion rotation = Quaternion.identity;
            // Log and instantiate the room object
            PriroTiaMod.Instance.Logger.LogInfo($"[SpawnTumbleweedEffect] Attempting to spawn TumbleWeed at {spawnPosition}");
            // The prefab name must match the "prefabPath" sent on the non-host path, so both paths
            // spawn the same object.
            var weed = PhotonNetwork.InstantiateRoomObject("TumbleWeed", spawnPosition, rotation, 0);
            if (weed == null)
            {
                PriroTiaMod.Instance.Logger.LogError("[SpawnTumbleweedEffect] Instantiation returned null for TumbleWeed");
                return EffectResponse.Failure(request.ID, StandardErrors.InternalClientError);
            }
            // A missing component only logs a warning; the spawn still counts as a success.
            if (weed.GetComponent("TumbleWeed") != null)
                PriroTiaMod.Instance.Logger.LogInfo($"[SpawnTumbleweedEffect] Spawned TumbleWeed at {spawnPosition}");
            else
                PriroTiaMod.Instance.Logger.LogWarning("[SpawnTumbleweedEffect] TumbleWeed component not found on spawned object");

            // Show game notification
            GameNotifications.Show("Spawned hazard: Tumbleweed");
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"[SpawnTumbleweedEffect] Failed to instantiate TumbleWeed: {ex.Message}");
            return EffectResponse.Failure(request.ID, StandardErrors.InternalClientError);
        }
        return EffectResponse.Success(request.ID);
    }

    /// <summary>
    /// Success here means only that the request was sent. The host's answer arrives later and is
    /// only logged, so a host-side failure never changes this effect's result.
    /// </summary>
    private EffectResponse SpawnTumbleweedViaHost(Character character, EffectRequest request)
    {
        var spawnPos = GetSpawnPosition(character);
        var eventData = new System.Collections.Generic.Dictionary<string, object>
        {
            { "prefabPath", "TumbleWeed" },
            { "spawnPosition", new System.Collections.Generic.Dictionary<string, object>
                {
                    { "x", spawnPos.x },
                    { "y", spawnPos.y },
                    { "z", spawnPos.z }
                }
            },
            { "requestId", request.ID.ToString() }
        };
        PriroTiaMod.Instance.Logger.LogInfo($"[SpawnTumbleweedEffect] Sending event data to host: {JsonConvert.SerializeObject(eventData)}");
        // "spawn_item" and the keys prefabPath, spawnPosition with x/y/z, and requestId form the
        // message the host handler reads, so renaming any of them breaks that handler.
        var success = CustomEventSystem.Instance.TriggerEvent("spawn_item", eventData, (response) =>
        {
            if (response.Success)
            {
                PriroTiaMod.Instance.Logger.LogInfo("[SpawnTumbleweedEffect] Host spawned TumbleWeed successfully");
            }
            else
            {
                PriroTiaMod.Instance.Logger.LogError($"[SpawnTumbleweedEffect] Host failed to spawn TumbleWeed: {response.Message}");
            }
        });
        if (success)
        {
            PriroTiaMod.Instance.Logger.LogInfo("[SpawnTumbleweedEffect] Requested host to spawn TumbleWeed");
            return EffectResponse.Success(request.ID);
        }
        PriroTiaMod.Instance.Logger.LogError("[SpawnTumbleweedEffect] Failed to send spawn request to host");
        return EffectResponse.Failure(request.ID, StandardErrors.InternalClientError);
    }

    /// <summary>
    /// Spawns one unit above the hip, or above the root when there is no direct "Hip" child,
    /// shifted up to 2 units on X and Z. For example, a hip at (10, 5, 0) gives a point from (8, 6,
    /// -2) to (12, 6, 2).
    /// </summary>
    private Vector3 GetSpawnPosition(Character character)
    {
        var spawnPos = character.transform.position + Vector3.up;
        // Find only looks at direct children, so a deeper "Hip" is not found and the root position
        // is used.
        var hipTransform = character.transform.Find("Hip");
        if (hipTransform != null)
        {
            spawnPos = hipTransform.position + Vector3.up;
        }
        spawnPos += new Vector3(
            UnityEngine.Random.Range(-2f, 2f),
            0f,
            UnityEngine.Random.Range(-2f, 2f)
        );
        PriroTiaMod.Instance.Logger.LogInfo($"[SpawnTumbleweedEffect] Calculated spawn position: {spawnPos} for character at {character.transform.position}");
        return spawnPos;
    }
}

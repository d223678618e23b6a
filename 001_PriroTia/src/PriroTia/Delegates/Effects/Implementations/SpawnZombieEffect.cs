using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using Newtonsoft.Json;
using Photon.Pun;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Effect that spawns a hostile creature 1.5 units in front of the local player's hip, asking the
/// host to do it when this client is not the host.
/// </summary>
[Effect("spawn_zombie")]
public class SpawnZombieEffect : Effect
{
    public SpawnZombieEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        var character = Character.localCharacter;
        if (!character)
            return EffectResponse.Failure(request.ID, StandardErrors.TemporarilyUnavailable);

        // The position is worked out on the requesting client, so the host spawns the creature
        // where this player stands and faces.
        var spawnPos = GetSpawnPosition(character);
        int playerID = PhotonNetwork.LocalPlayer.ActorNumber;

        // Check if we're the host first
        if (PhotonNetwork.IsMasterClient)
        {
            return SpawnZombieDirectly(spawnPos, character, request);
        }

        // For non-host, send event data to host
        var eventData = new System.Collections.Generic.Dictionary<string, object>
        {
            { "spawnPosition", new System.Collections.Generic.Dictionary<string, object>
                {
                    { "x", spawnPos.x },
                    { "y", spawnPos.y },
                    { "z", spawnPos.z }
                }
            },
            { "targetPlayerId", playerID }
        };

        // The host reads targetPlayerId and spawnPosition under these exact keys. Success means
        // only that the request was sent.
        var success = CustomEventSystem.Instance.TriggerEvent("spawn_zombie", eventData, (response) =>
        {
            if (response.Success)
            {
                PriroTiaMod.Instance.Logger.LogInfo("Successfully requested host to spawn zombie");
            }
            else
            {
                PriroTiaMod.Instance.Logger.LogError($"Host failed to spawn zombie: {response.Message}");
            }
        });

        if (success)
        {
            return EffectResponse.Success(request.ID);
        }
        else
        {
            return EffectResponse.Failure(request.ID, "Failed to send zombie spawn request to host");
        }
    }

    private EffectResponse SpawnZombieDirectly(Vector3 spawnPos, Character targetCharacter, EffectRequest request)
    {
        try
        {
            // This method re-checks the connection and host status because it can be called apart
            // from Start.
            if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot spawn zombie.");
                return EffectResponse.Failure(request.ID, "Not connected to Photon room");
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can spawn zombie.");
                return EffectResponse.Failure(request.ID, "Only the Master Client can spawn zombie");
            }

            // Unlike the tumbleweed, this is a plain networked instantiate, so the host owns the
            // creature rather than the room.
            var zombie = PhotonNetwork.Instantiate(
                "MushroomZombie",
                spawnPos,
                Quaternion.identity,
                0
            );

            if (zombie == null)
            {
                PriroTiaMod.Instance.Logger.LogError("Failed to instantiate zombie prefab");
                return EffectResponse.Failure(request.ID, "Failed to instantiate zombie prefab");
            }

            PriroTiaMod.Instance.Logger.LogInfo($"Spawned zombie at {spawnPos}");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"Error spawning zombie: {ex.Message}");
            PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
            return EffectResponse.Failure(request.ID, "Error spawning zombie: " + ex.Message);
        }
    }

    /// <summary>
    /// Three passes, where the last match wins: the root is the fallback, then any "Hip" at any
    /// depth, then a direct child "Hip". Each result is 1.5 units along that transform's forward
    /// and 1 unit up.
    /// </summary>
    private Vector3 GetSpawnPosition(Character character)
    {
        Vector3 spawnPos = character.transform.position + character.transform.forward * 1.5f + Vector3.up;
        foreach (var child in character.transform.GetComponentsInChildren<Transform>())
        {
            if (child.name == "Hip")
            {
                spawnPos = child.position + child.forward * 1.5f + Vector3.up;
            }
        }
        Transform hipTransform = character.transform.Find("Hip");
        if (hipTransform != null)
        {
            spawnPos = hipTransform.position + hipTransform.forward * 1.5f + Vector3.up;
        }

        return spawnPos;
    }
}

using UnityEngine;
using Photon.Pun;
using PriroTia;
using ConnectorLib.JSON;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Registers the effect under "spawn_ticks", the same name the non-host path uses for its
    /// request event.
    /// </summary>
    [Effect("spawn_ticks", 0f, true)]
    public class SpawnTicksEffect : Effect
    {
        public SpawnTicksEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// The host spawns a BugfixOnYou object and attaches it to the local character through an
        /// RPC; other players send a request to the host instead.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            Character localCharacter = Character.localCharacter;
            // Unity's overloaded bool test also catches a destroyed Character.
            if (!localCharacter)
                return EffectResponse.Failure(request.ID, StandardErrors.NoPlayer);

            // Calculate spawn position
            Vector3 spawnPos = GetSpawnPosition(localCharacter);
            // Sent with the request so the host can tell which player asked.
            int targetPlayerId = PhotonNetwork.LocalPlayer.ActorNumber;

            // Only spawn if we're the master client
            if (PhotonNetwork.IsMasterClient)
            {
                try
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"[SpawnTicksEffect] Attempting to spawn TickTrigger at {spawnPos}");
                    
                    // TickTrigger prefab doesn't exist, spawn BugfixOnYou which simulates the tick effect
                    PriroTiaMod.Instance.Logger.LogInfo("[SpawnTicksEffect] TickTrigger prefab not found, spawning BugfixOnYou directly to simulate tick effect");
                    
                    // Spawn BugfixOnYou prefab which should create a bug that attaches to the player
                    try
                    {
                        // Spawned as a room object, so it is owned by the room rather than by the
                        // player who created it.
                        GameObject tickObj = PhotonNetwork.InstantiateRoomObject("BugfixOnYou", spawnPos, Quaternion.identity, 0);
                        
                        // A null result is handled as a failure before any RPC is attempted.
                        if (tickObj == null)
                        {
                            PriroTiaMod.Instance.Logger.LogError("[SpawnTicksEffect] Failed to spawn BugfixOnYou prefab");
                            return EffectResponse.Failure(request.ID, "Failed to spawn BugfixOnYou prefab");
                        }
                        
                        PriroTiaMod.Instance.Logger.LogInfo($"[SpawnTicksEffect] Successfully spawned BugfixOnYou at {spawnPos}");
                        
                        // Get the component to make it attach to the player
                        try
                        {
                            // Invoke the AttachBug RPC which attaches the bug to the local player
                            PhotonView tickView = tickObj.GetComponent<PhotonView>();
                            // Without both views the bug stays where it spawned; this branch only
                            // logs and the effect still reports success.
                            if (tickView != null && localCharacter.photonView != null)
                            {
                                // Call the RPC to attach bug to the local player
                                tickView.RPC("AttachBug", RpcTarget.All, localCharacter.photonView.ViewID);
                                PriroTiaMod.Instance.Logger.LogInfo("[SpawnTicksEffect] Called AttachBug RPC to attach bug to player " + localCharacter.name);
                            }
                            else
                            {
                                PriroTiaMod.Instance.Logger.LogWarning("[SpawnTicksEffect] Could not find PhotonView components for RPC call");
                            }
                        }
                        catch (Exception rpcEx)
                        {
                            PriroTiaMod.Instance.Logger.LogWarning($"[SpawnTicksEffect] Error calling AttachBug RPC: {rpcEx.Message}");
                        }
                    }
                    catch (Exception spawnEx)
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[SpawnTicksEffect] Error spawning BugfixOnYou: {spawnEx.Message}");
                        return EffectResponse.Failure(request.ID, $"Error spawning BugfixOnYou: {spawnEx.Message}");
                    }
                    
                    PriroTiaMod.Instance.Logger.LogInfo($"[SpawnTicksEffect] Successfully spawned Tick at {spawnPos}");
                    // Reached once the spawn succeeds, whether or not the attach step worked.
                    return EffectResponse.Success(request.ID);
                }
                catch (Exception e)
                {
                    PriroTiaMod.Instance.Logger.LogError($"[SpawnTicksEffect] Exception during tick spawning: {e.Message}");
                    PriroTiaMod.Instance.Logger.LogError($"[SpawnTicksEffect] Stack trace: {e.StackTrace}");
                    return EffectResponse.Failure(request.ID, $"Exception during tick spawning: {e.Message}");
                }
            }
            else
            {
                // Non-host player sends event request to host
                try
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"[SpawnTicksEffect] Client requesting host to spawn ticks at {spawnPos}");
                    
                    var eventData = new Dictionary<string, object>
                    {
                        { "spawnPosition", new Dictionary<string, object> 
                          { 
                              { "x", spawnPos.x }, 
                              { "y", spawnPos.y }, 
                              { "z", spawnPos.z }
                          }
                        },
                        { "targetPlayerId", targetPlayerId }
                    };

                    // The callback runs later with the host's reply and only writes to the log.
                    bool eventSent = CustomEventSystem.Instance.TriggerEvent("spawn_ticks", eventData, (response) =>
                    {
                        if (response.Success)
                        {
                            PriroTiaMod.Instance.Logger.LogInfo("[SpawnTicksEffect] Successfully requested host to spawn ticks");
                        }
                        else
                        {
                            PriroTiaMod.Instance.Logger.LogError($"[SpawnTicksEffect] Host failed to spawn ticks: {response.Message}");
                        }
                    });

                    // Success here means only that the request went out, never that the host
                    // spawned the bug.
                    if (eventSent)
                    {
                        PriroTiaMod.Instance.Logger.LogInfo("[SpawnTicksEffect] Successfully sent ticks spawn request to host");
                        return EffectResponse.Success(request.ID);
                    }
                    else
                    {
                        PriroTiaMod.Instance.Logger.LogError("[SpawnTicksEffect] Failed to send ticks spawn request to host");
                        return EffectResponse.Failure(request.ID, "Failed to send ticks spawn request to host");
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.Instance.Logger.LogError($"[SpawnTicksEffect] Exception during client event triggering: {e.Message}");
                    PriroTiaMod.Instance.Logger.LogError($"[SpawnTicksEffect] Stack trace: {e.StackTrace}");
                    return EffectResponse.Failure(request.ID, $"Exception during client event triggering: {e.Message}");
                }
            }
        }

        // Helper method to get a suitable spawn position near the character
        private Vector3 GetSpawnPosition(Character character)
        {
            Vector3 basePosition = character.transform.position + character.transform.forward * 1.5f + Vector3.up;

            // Search for a "Hip" transform under the character for a more accurate position
            Transform hip = null;
            // Checks all descendants; the last transform named "Hip" decides the position.
            foreach (Transform child in character.transform.GetComponentsInChildren<Transform>())
            {
                if (child.name == "Hip")
                {
                    hip = child;
                    basePosition = hip.position + hip.forward * 1.5f + Vector3.up;
                }
            }

            // Alternatively, if the character has a specific child transform reference
            Transform hipTransform = character.transform.Find("Hip");
            if (hipTransform != null)
            {
                basePosition = hipTransform.position + hipTransform.forward * 1.5f + Vector3.up;
            }

            return basePosition;
        }
    }
}

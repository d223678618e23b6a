using UnityEngine;
using Photon.Pun;
using PriroTia;
using ConnectorLib.JSON;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Registers the effect under "spawn_tornado", the same name the non-host path sends to the
    /// host.
    /// </summary>
    [Effect("spawn_tornado", 0f, true)]
    public class SpawnTornadoEffect : Effect
    {
        /// <summary>
        /// This value is not read anywhere in this class; the tornado's lifetime is the 30 second
        /// loop in KeepChasing.
        /// </summary>
        private const float forcedChaseDuration = 15f;

        public SpawnTornadoEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// The host spawns the tornado, initializes it and schedules its removal; other players
        /// only send a request to the host.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            Character localCharacter = Character.localCharacter;
            // Unity's overloaded bool test also catches a destroyed Character.
            if (!localCharacter)
                return EffectResponse.Failure(request.ID, StandardErrors.NoPlayer);

            // Calculate spawn position
            Vector3 spawnPos = GetSpawnPosition(localCharacter);
            int targetPlayerId = PhotonNetwork.LocalPlayer.ActorNumber;

            // Only spawn if we're the master client
            if (PhotonNetwork.IsMasterClient)
            {
                // Instantiate Tornado using PhotonNetwork for network sync
                GameObject tornadoObj = PhotonNetwork.Instantiate("Tornado", spawnPos, Quaternion.identity, 0);

                // Initialize the Tornado object with a target and duration
                InitializeTornado(tornadoObj, localCharacter);

                // Start chasing after a brief delay to ensure proper initialization
                PriroTiaMod.Instance.StartCoroutine(StartChasingNextFrame(tornadoObj, localCharacter));

                return EffectResponse.Success(request.ID);
            }
            else
            {
                // Non-host player sends event request to host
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

                // The callback runs after Start has returned, so the host's answer only reaches
                // the log.
                bool eventSent = CustomEventSystem.Instance.TriggerEvent("spawn_tornado", eventData, (response) =>
                {
                    if (response.Success)
                    {
                        PriroTiaMod.Instance.Logger.LogInfo("Successfully requested host to spawn tornado");
                    }
                    else
                    {
                        PriroTiaMod.Instance.Logger.LogError($"Host failed to spawn tornado: {response.Message}");
                    }
                });

                // The result reflects only whether the request was sent.
                if (eventSent)
                {
                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Failed to send tornado spawn request to host");
                }
            }
        }

        /// <summary>
        /// Host-only path that checks the connection, picks a random player and spawns within 3
        /// units of them on X and Z; spawnPos is not used.
        /// </summary>
        private EffectResponse SpawnTornadoDirectly(EffectRequest request, Vector3 spawnPos)
        {
            try
            {
                if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot spawn tornado.");
                    return EffectResponse.Failure(request.ID, "Not connected to Photon room");
                }

                // Only the Master Client should spawn the object
                if (!PhotonNetwork.IsMasterClient)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can spawn tornado.");
                    return EffectResponse.Failure(request.ID, "Only the Master Client can spawn tornado");
                }

                // Get online players list
                Photon.Realtime.Player[] onlinePlayers = PhotonNetwork.PlayerList;
                // Guards the random index, which would fall outside an empty array.
                if (onlinePlayers.Length == 0)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("No players in the room.");
                    return EffectResponse.Failure(request.ID, "No players in the room");
                }

                // Pick a random player as target
                Photon.Realtime.Player randomTarget = onlinePlayers[UnityEngine.Random.Range(0, onlinePlayers.Length)];
                Character targetCharacter = null;

                // Get the target player's character
                if (!PlayerHandler.TryGetCharacter(randomTarget.ActorNumber, out targetCharacter))
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"Target player character not found for player {randomTarget.NickName}.");
                    return EffectResponse.Failure(request.ID, $"Target player character not found for player {randomTarget.NickName}");
                }

                // Apply random offset for spawn position near the target player
                Vector3 randomOffset = new Vector3(
                    UnityEngine.Random.Range(-3f, 3f),
                    0f,
                    UnityEngine.Random.Range(-3f, 3f)
                );

                // Only X and Z are offset, so the spawn keeps the target's height.
                Vector3 scoutmasterSpawnPosition = targetCharacter.transform.position + randomOffset;
                Quaternion scoutmasterSpawnRotation = Quaternion.identity;

                // Spawn the Scoutmaster near the target player
                GameObject scoutmasterInstance = PhotonNetwork.InstantiateRoomObject("Character_Scoutmaster", scoutmasterSpawnPosition, scoutmasterSpawnRotation);
                PriroTiaMod.Instance.Logger.LogInfo($"Spawned Scoutmaster near player {randomTarget.NickName}.");

                // Start chasing after a brief delay to ensure proper initialization
                PriroTiaMod.Instance.StartCoroutine(StartChasingNextFrame(scoutmasterInstance, targetCharacter));

                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error spawning scoutmaster: {e.Message}");
                return EffectResponse.Failure(request.ID, $"Error spawning scoutmaster: {e.Message}");
            }
        }

        /// <summary>
        /// Sends only the position, without a target ID, under the "spawn_scoutmaster" event name.
        /// </summary>
        private EffectResponse SpawnScoutmasterViaHost(EffectRequest request, Vector3 spawnPos)
        {
            try
            {
                // Create event request to host
                var eventData = new Dictionary<string, object>
                {
                    { "spawnPosition", new Dictionary<string, object> 
                      { 
                          { "x", spawnPos.x }, 
                          { "y", spawnPos.y }, 
                          { "z", spawnPos.z }
                      }
                    }
                };

                // Trigger the spawn event on the host
                bool eventSent = CustomEventSystem.Instance.TriggerEvent("spawn_scoutmaster", eventData, (response) =>
                {
                    if (response.Success)
                    {
                        PriroTiaMod.Instance.Logger.LogInfo("Successfully requested host to spawn scoutmaster");
                    }
                    else
                    {
                        PriroTiaMod.Instance.Logger.LogError($"Host failed to spawn scoutmaster: {response.Message}");
                    }
                });

                if (eventSent)
                {
                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Failed to send scoutmaster spawn request to host");
                }
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error requesting scoutmaster spawn: {e.Message}");
                return EffectResponse.Failure(request.ID, $"Error requesting scoutmaster spawn: {e.Message}");
            }
        }

        // Coroutine to wait one frame and then initialize the Tornado's targeting.
        private IEnumerator StartChasingNextFrame(GameObject tornadoObj, Character target)
        {
            // Waits one frame so the freshly spawned tornado can finish setting up before its
            // lifetime is tracked.
            yield return null;
            // Start the tornado chase process once it's initialized
            PriroTiaMod.Instance.StartCoroutine(KeepChasing(tornadoObj, target));
        }

        // Coroutine that handles the tornado's lifecycle with proper server synchronization
        private IEnumerator KeepChasing(GameObject tornadoObj, Character target)
        {
            float elapsedTime = 0f;
            
            // First check if the Tornado component exists
            if (tornadoObj.GetComponent("Tornado") == null)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Tornado component not found, tornado will persist until game destroys it.");
                yield break;
            }
            
            // Wait for the tornado's lifetime
            while (elapsedTime < 30f)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            
            // After the duration, destroy the tornado with proper PhotonNetwork sync
            PriroTiaMod.Instance.Logger.LogInfo("Tornado duration expired, destroying tornado");
            
            // Unity's null check also catches a tornado the game has already destroyed during
            // those 30 seconds.
            if (tornadoObj != null)
            {
                // A networked object is removed with PhotonNetwork.Destroy so every client removes
                // it; a plain Destroy would remove it only on this machine.
                if (tornadoObj.GetComponent<PhotonView>() != null)
                {
                    // If it's a network object, use PhotonNetwork.Destroy to properly sync with server
                    PhotonNetwork.Destroy(tornadoObj);
                }
                else
                {
                    // Fallback to regular Destroy if somehow it's not a networked object
                    UnityEngine.Object.Destroy(tornadoObj);
                }
            }
        }

        // Method to set up this instance of tornado using the existing mechanism in the game
        private void InitializeTornado(GameObject tornadoObj, Character targetCharacter)
        {
            try
            {
                // Find or create a temporary TornadoSpawner that can be used to initialize this tornado
                // The TornadoSpawner contains the TornadoPoints transform that the tornado uses for bouncing
                Type tornadoSpawnerType = Type.GetType("TornadoSpawner, Assembly-CSharp");
                if (tornadoSpawnerType == null)
                {
                    tornadoSpawnerType = Type.GetType("TornadoSpawner");
                }
                
                GameObject spawnerService = null;
                
                // Look for existing tornado spawner in the scene first
                if (tornadoSpawnerType != null)
                {
                    // Does not list inactive objects, so a disabled spawner is not found and a
                    // temporary one is created instead.
                    UnityEngine.Object[] spawners = UnityEngine.Object.FindObjectsOfType(tornadoSpawnerType);
                    if (spawners != null && spawners.Length > 0)
                    {
                        // Use the first available spawner service object
                        spawnerService = (spawners[0] as Component)?.gameObject;
                        if (spawnerService != null)
                        {
                            PriroTiaMod.Instance.Logger.LogInfo("Found existing TornadoSpawner, using it for initialization");
                        }
                    }
                }
                
                // If no existing spawner found, create a temporary one
                if (spawnerService == null)
                {
                    // A GUID in the name keeps several temporary spawners distinct when effects
                    // overlap.
                    spawnerService = new GameObject("TempTornadoSpawner_" + Guid.NewGuid().ToString());
                    // The temporary spawner is centered on the target, so the points below ring
                    // around where the player is.
                    spawnerService.transform.position = targetCharacter.Center;
                    
                    // Add a PhotonView to the temporary spawner
                    PhotonView viewSpawner = spawnerService.AddComponent<PhotonView>();
                    // The view ID is allocated through Photon so it does not clash with IDs
                    // already in use; no other client gets the same object.
                    PhotonNetwork.AllocateViewID(viewSpawner);
                    viewSpawner.Synchronization = ViewSynchronization.UnreliableOnChange;
                    
                    // Create temporary TornadoPoints transform
                    GameObject tempPoints = new GameObject("TornadoPoints");
                    tempPoints.transform.SetParent(spawnerService.transform);
                    tempPoints.transform.localPosition = Vector3.zero;
                    
                    // Add some tornado points for bouncing behavior
                    for (int i = 0; i < 8; i++)
                    {
                        float angle = i * 45f * Mathf.Deg2Rad;
                        float radius = 20f; // Orbit radius
                        Vector3 pointPosition = new Vector3(
                            Mathf.Cos(angle) * radius, 
                            0f, 
                            Mathf.Sin(angle) * radius
                        );
                        
                        GameObject point = new GameObject($"Point_{i}");
                        point.transform.SetParent(tempPoints.transform);
                        point.transform.localPosition = pointPosition;
                    }
                    
                    // Schedule the temporary spawner to be destroyed after the tornado finishes
                    PriroTiaMod.Instance.StartCoroutine(CleanupTornadoSpawner(spawnerService, 35f));
                    
                    PriroTiaMod.Instance.Logger.LogInfo("Created temporary TornadoSpawner with TornadoPoints");
                }
                
                // Now invoke the RPC to initialize the tornado with the spawner
                if (spawnerService != null)
                {
                    PhotonView spawnerView = spawnerService.GetComponent<PhotonView>();
                    PhotonView tornadoView = tornadoObj.GetComponent<PhotonView>();
                    
                    if (spawnerView != null && tornadoView != null)
                    {
                        // Call the RPC method to initialize the tornado with the spawner service ViewID
                        tornadoView.RPC("RPCA_InitTornado", RpcTarget.All, spawnerView.ViewID);
                        PriroTiaMod.Instance.Logger.LogInfo($"Initialized tornado with TornadoSpawner ViewID: {spawnerView.ViewID}");
                    }
                    else
                    {
                        PriroTiaMod.Instance.Logger.LogWarning("Could not find PhotonView on tornado or spawner, tornado may not work correctly");
                    }
                }
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error initializing tornado: {e.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {e.StackTrace}");
            }
        }
        
        // Coroutine to cleanup temporary TornadoSpawner after some time
        private IEnumerator CleanupTornadoSpawner(GameObject spawnerObj, float delay)
        {
            yield return new WaitForSeconds(delay);
            
            if (spawnerObj != null)
            {
                UnityEngine.Object.Destroy(spawnerObj);
                PriroTiaMod.Instance.Logger.LogInfo("Cleaned up temporary TornadoSpawner");
            }
        }

        // Helper method to get a suitable spawn position near the character
        private Vector3 GetSpawnPosition(Character character)
        {
            Vector3 basePosition = character.transform.position + character.transform.forward * 1.5f + Vector3.up;

            // Search for a "Hip" transform under the character for a more accurate position
            Transform hip = null;
            // Checks all descendants; the last "Hip" found decides the position.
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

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
    /// Registers the effect under the key "spawn_scoutmaster"; the non-host path sends a custom
    /// event under the same name, so the two strings are kept identical.
    /// </summary>
    [Effect("spawn_scoutmaster", 0f, true)]
    public class SpawnScoutmasterEffect : Effect
    {
        /// <summary>
        /// Seconds passed to SetCurrentTarget as the forced chase length; the coroutines wait this
        /// minus 2 seconds (13 s) so a refresh can land before the chase runs out.
        /// </summary>
        private const float forcedChaseDuration = 15f;

        public SpawnScoutmasterEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// Host spawns the monster itself and aims it at the local character; any other player only
        /// sends a request to the host and reports success once the event is sent, not once the
        /// monster exists.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            Character localCharacter = Character.localCharacter;
            // Unity's overloaded bool test also catches a destroyed Character, not only a null
            // reference.
            if (!localCharacter)
                return EffectResponse.Failure(request.ID, StandardErrors.NoPlayer);

            // Calculate spawn position
            Vector3 spawnPos = GetSpawnPosition(localCharacter);
            // The local actor number goes into the request so the host can tell which player asked
            // for the spawn.
            int targetPlayerId = PhotonNetwork.LocalPlayer.ActorNumber;

            // Only spawn if we're the master client
            if (PhotonNetwork.IsMasterClient)
            {
                // Instantiate Scoutmaster using PhotonNetwork (room object for network sync)
                GameObject scoutmasterObj = PhotonNetwork.InstantiateRoomObject("Character_Scoutmaster", spawnPos, Quaternion.identity, 0);

                // Start chasing after a brief delay to ensure proper initialization
                PriroTiaMod.Instance.Logger.LogInfo($"[SpawnScoutmasterEffect] Spawned Scoutmaster at {spawnPos}, targeting playerId: {targetPlayerId} ({localCharacter.name})");
                // The chase is set up one frame later because the monster's components may not be
                // ready on the frame it is instantiated.
                PriroTiaMod.Instance.StartCoroutine(StartChasingNextFrame(scoutmasterObj, localCharacter));

                // Success here means the spawn call returned and the coroutine was queued; a
                // missing component or method is only logged later.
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

                // The callback runs when the host answers, after Start has already returned, so
                // its result only reaches the log.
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

                // The reported result reflects only whether the request was sent, never whether
                // the host spawned the monster.
                if (eventSent)
                {
                    return EffectResponse.Success(request.ID);
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Failed to send scoutmaster spawn request to host");
                }
            }
        }

        /// <summary>
        /// Host-only variant that picks a random player in the room as the target and spawns within
        /// 3 units of them on X and Z; spawnPos is not used here.
        /// </summary>
        private EffectResponse SpawnScoutmasterDirectly(EffectRequest request, Vector3 spawnPos)
        {
            try
            {
                if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot spawn Scoutmaster.");
                    return EffectResponse.Failure(request.ID, "Not connected to Photon room");
                }

                // Only the Master Client should spawn the object
                if (!PhotonNetwork.IsMasterClient)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can spawn Scoutmaster.");
                    return EffectResponse.Failure(request.ID, "Only the Master Client can spawn Scoutmaster");
                }

                // Get online players list
                Photon.Realtime.Player[] onlinePlayers = PhotonNetwork.PlayerList;
                // Guards the random index below, because Random.Range(0, 0) would give an index
                // outside an empty array.
                if (onlinePlayers.Length == 0)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("No players in the room.");
                    return EffectResponse.Failure(request.ID, "No players in the room");
                }

                // Pick a random player as target
                Photon.Realtime.Player randomTarget = onlinePlayers[UnityEngine.Random.Range(0, onlinePlayers.Length)];
                // Filled by TryGetCharacter; a player listed in the room may have no character
                // yet, which ends the spawn with a failure.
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

                // Only X and Z are offset, so the monster keeps the target's height; for example a
                // target at (10, 5, 10) with offsets 2 and -1 gives (12, 5, 9).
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
        /// Sends only the position, without a targetPlayerId, under the same event name used by
        /// Start.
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

        // Coroutine to wait one frame and then initialize the Scoutmaster's targeting.
        private IEnumerator StartChasingNextFrame(GameObject scoutmasterObj, Character target)
        {
            // Waits one frame before looking up the Scoutmaster component, giving the new object
            // time to finish setting up.
            yield return null;
            // Get the Scoutmaster component
            Component scoutmasterComp = scoutmasterObj.GetComponent("Scoutmaster");
            if (scoutmasterComp == null)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Scoutmaster component not found.");
                yield break;
            }
            Type scoutmasterType = scoutmasterComp.GetType();
            // SetCurrentTarget is non-public, so it is reached through reflection; a change to its
            // name or parameters makes this lookup return null and the chase is skipped with a
            // warning.
            MethodInfo setTargetMethod = scoutmasterType.GetMethod("SetCurrentTarget", BindingFlags.NonPublic | BindingFlags.Instance);
            if (setTargetMethod == null)
            {
                PriroTiaMod.Instance.Logger.LogWarning("SetCurrentTarget method not found.");
                yield break;
            }

            // Clear any existing target by setting target to null with 0 duration
            setTargetMethod.Invoke(scoutmasterComp, new object[] { null, 0f });
            // A short pause between clearing and setting keeps the two calls on separate frames.
            yield return new WaitForSeconds(0.1f); // Small delay to ensure clear

            // Now set the real target with forced chase duration
            setTargetMethod.Invoke(scoutmasterComp, new object[] { target, forcedChaseDuration });
            
            // No cleanup - the monster is left in place with its single target
            yield return new WaitForSeconds(forcedChaseDuration - 2f);
        }

        // Coroutine that repeatedly refreshes the chase on the target.
        private IEnumerator KeepChasing(GameObject scoutmasterObj, Character target)
        {
            Component scoutmasterComp = scoutmasterObj.GetComponent("Scoutmaster");
            if (scoutmasterComp == null)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Scoutmaster component not found.");
                yield break;
            }
            Type scoutmasterType = scoutmasterComp.GetType();
            MethodInfo setTargetMethod = scoutmasterType.GetMethod("SetCurrentTarget", BindingFlags.NonPublic | BindingFlags.Instance);
            if (setTargetMethod == null)
            {
                PriroTiaMod.Instance.Logger.LogWarning("SetCurrentTarget method not found.");
                yield break;
            }
            while (true)
            {
                // This reads target.photonView, which throws once the target character has been
                // destroyed and so ends the loop.
                PriroTiaMod.Instance.Logger.LogInfo($"Refreshing chase on target Character [{target.characterName} : ViewID {target.photonView.ViewID}].");
                // Clear the existing target by setting it to null and a duration of 0.
                setTargetMethod.Invoke(scoutmasterComp, new object[] { null, 0f });
                yield return new WaitForSeconds(0.1f);
                // Re-assign the target with the forced chase duration
                setTargetMethod.Invoke(scoutmasterComp, new object[] { target, forcedChaseDuration });
                // Waits 13 seconds (15 - 2), re-applying the target before the forced chase
                // expires.
                yield return new WaitForSeconds(forcedChaseDuration - 2f); // Wait a bit less than the chase duration
            }
        }

        // Helper method to get a suitable spawn position near the character
        private Vector3 GetSpawnPosition(Character character)
        {
            // Fallback when no "Hip" transform exists: the root position plus 1.5 units along its
            // forward direction, raised by 1 unit.
            Vector3 basePosition = character.transform.position + character.transform.forward * 1.5f + Vector3.up;

            // Search for a "Hip" transform under the character for a more accurate position
            Transform hip = null;
            // Searches all descendants; if several are named "Hip", the last one found wins.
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

/*
 * Host-side handlers that carry out named requests in a Photon room: spawning items, hazards, a
 * Scoutmaster, a tornado, a tick and a mushroom zombie, starting a storm, reviving a chosen or a
 * random downed player, and logging two simple custom effects. RegisterAllHandlers binds ten event
 * names to private handlers on CustomEventSystem.Instance, but only when this client is master
 * client, and UnregisterAllHandlers removes the same names. Handlers read a Dictionary<string,
 * object> whose nested x/y/z values may arrive as Json.NET JObjects or as plain dictionaries. They
 * find target characters by the ActorNumber of their PhotonView owner, act through Photon
 * instantiation or RPCs, and return an EventResult, turning exceptions inside their main try block
 * into a failure. Follow-up work such as aiming the Scoutmaster and removing tornadoes runs in
 * coroutines on PriroTiaMod.Instance, and game internals are reached by reflection on member
 * names, most of which are skipped when not found.
 */
using System;
using System.Collections;
using PriroTia;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Photon.Pun;
using System.Linq;

namespace PriroTia
{
    /// <summary>
    /// Holds no fields: every member is static and keeps nothing between calls, so anything that
    /// must outlive a call lives on PriroTiaMod.Instance, CustomEventSystem or StormEffect. The
    /// handlers are private and are referenced only through the delegates passed to RegisterEvent,
    /// so their method names can change freely, but the event name strings must stay identical in
    /// the register and unregister lists.
    /// </summary>
    public static class HostEventHandlers
    {
        /// <summary>
        /// Binds each event name to its handler. The master-client test runs first, so a non-host
        /// client registers nothing and only logs a warning; a client that becomes host later gets
        /// no handlers unless this is called again at that point.
        /// </summary>
        public static void RegisterAllHandlers()
        {
            // Only register handlers if we're the host
            if (!PhotonNetwork.IsMasterClient)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Cannot register host handlers - not the host");
                return;
            }
            // Register all the event handlers
            CustomEventSystem.Instance.RegisterEvent("spawn_item", HandleSpawnItem);
            CustomEventSystem.Instance.RegisterEvent("spawn_hazard", HandleSpawnHazard);
            CustomEventSystem.Instance.RegisterEvent("custom_effect", HandleCustomEffect);
            CustomEventSystem.Instance.RegisterEvent("revive_player", HandleRevivePlayer);
            CustomEventSystem.Instance.RegisterEvent("spawn_scoutmaster", HandleSpawnScoutmaster);
            CustomEventSystem.Instance.RegisterEvent("spawn_tornado", HandleSpawnTornado);
            CustomEventSystem.Instance.RegisterEvent("spawn_ticks", HandleSpawnTicks);
            CustomEventSystem.Instance.RegisterEvent("revive_random_player", HandleReviveRandomPlayer);
            CustomEventSystem.Instance.RegisterEvent("spawn_zombie", HandleSpawnZombie);
            CustomEventSystem.Instance.RegisterEvent("create_storm", HandleCreateStorm);

            PriroTiaMod.Instance.Logger.LogInfo("Registered all host event handlers");
        }

        /// <summary>
        /// Removes the same ten names registered above. Because of the early return, a client that
        /// is no longer master client when this runs leaves in place any handlers it registered
        /// while it was host.
        /// </summary>
        public static void UnregisterAllHandlers()
        {
            // Only unregister if we're the host
            if (!PhotonNetwork.IsMasterClient)
                return;

            CustomEventSystem.Instance.UnregisterEvent("spawn_item");
            CustomEventSystem.Instance.UnregisterEvent("spawn_hazard");
            CustomEventSystem.Instance.UnregisterEvent("custom_effect");
            CustomEventSystem.Instance.UnregisterEvent("revive_player");
            CustomEventSystem.Instance.UnregisterEvent("spawn_scoutmaster");
            CustomEventSystem.Instance.UnregisterEvent("spawn_tornado");
            CustomEventSystem.Instance.UnregisterEvent("spawn_ticks");
            CustomEventSystem.Instance.UnregisterEvent("revive_random_player");
            CustomEventSystem.Instance.UnregisterEvent("spawn_zombie");
            CustomEventSystem.Instance.UnregisterEvent("create_storm");

            PriroTiaMod.Instance.Logger.LogInfo("Unregistered all host event handlers");
        }

        /// <summary>
        /// Spawns one networked object named by prefabPath. The position comes from an explicit
        /// spawnPosition, else a point in front of the local character, else (0, 2, 0). Paths
        /// containing BeeSwarm go through InstantiateRoomObject and are angered at once; all others
        /// go through InstantiateItemRoom. On success the result carries the prefab path and the
        /// final position, and all detailed logging is gated on EnableDebugLogging.
        /// </summary>
        private static EventResult HandleSpawnItem(Dictionary<string, object> data)
        {
            // EnableDebugLogging is read at every check rather than cached, so turning it on or
            // off affects the next log line, even within one call.
            if (CustomEventSystem.EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] HandleSpawnItem called with data: {Newtonsoft.Json.JsonConvert.SerializeObject(data)}");
            }
            try
            {
                // Extract parameters
                if (!data.TryGetValue("prefabPath", out object prefabPathObj))
                {
                    if (CustomEventSystem.EnableDebugLogging)
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[HostEventHandlers] Missing prefabPath parameter. Available keys: {string.Join(", ", data.Keys)}");
                    }
                    return EventResult.FailureResult("Missing prefabPath parameter");
                }
                
                string prefabPath = prefabPathObj.ToString();
                if (CustomEventSystem.EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] Prefab path: {prefabPath}");
                }

               // Extract position (default to player position)
                Vector3 spawnPosition = Vector3.zero;
                
                // A spawnPosition key that is present but cannot be parsed leaves the position at
                // Vector3.zero; the player-relative default below is used only when the key is
                // absent altogether.
                if (data.TryGetValue("spawnPosition", out object positionObj))
                {
                    // Server-provided spawn position
                    Dictionary<string, object> posData = null;

                    // Payloads decoded by Json.NET carry nested objects as JObject, while
                    // in-process callers can pass a plain dictionary; both shapes are normalised
                    // to Dictionary<string, object> so one x/y/z lookup serves both. Any other
                    // shape, such as an array or a string, leaves posData null.
                    if (positionObj is Newtonsoft.Json.Linq.JObject jObj)
                    {
                        posData = jObj.ToObject<Dictionary<string, object>>();
                    }
                    else if (positionObj is Dictionary<string, object> dict)
                    {
                        posData = dict;
                    }

                    if (posData != null &&
                        posData.TryGetValue("x", out object xObj) &&
                        posData.TryGetValue("y", out object yObj) &&
                        posData.TryGetValue("z", out object zObj))
                    {
                        // Convert.ToSingle accepts the long or double values Json.NET produces and
                        // numeric strings parsed with the current culture; a value it cannot
                        // convert throws, and the outer catch reports it as an Error result.
                        // Example: {x: 1, y: 2.5, z: -3} gives (1, 2.5, -3).
                        spawnPosition = new Vector3(
                            Convert.ToSingle(xObj),
                            Convert.ToSingle(yObj),
                            Convert.ToSingle(zObj)
                        );

                        if (CustomEventSystem.EnableDebugLogging)
                        {
                            PriroTiaMod.Instance.Logger.LogInfo(
                                $"[HostEventHandlers] Using provided spawn position: {spawnPosition}");
                        }
                    }
                    else if (CustomEventSystem.EnableDebugLogging)
                    {
                        PriroTiaMod.Instance.Logger.LogError(
                            "[HostEventHandlers] spawnPosition present but could not parse x/y/z.");
                    }
                }
                else
                {
                    // No explicit position provided, try to get player position as default
                    Character localCharacter = Character.localCharacter;
                    if (localCharacter != null)
                    {
                        // The default is relative to Character.localCharacter, the character on
                        // the machine running this handler. Worked example: a character at (10, 0,
                        // 5) facing +z gives (10, 0, 5) + (0, 0, 1.5) + (0, 1, 0) = (10, 1, 6.5).
                        spawnPosition = localCharacter.transform.position + 
                            localCharacter.transform.forward * 1.5f + Vector3.up;
                        
                        if (CustomEventSystem.EnableDebugLogging)
                        {
                            PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] Using default spawn position: {spawnPosition}");
                        }
                    }
                    else
                    {
                        spawnPosition = Vector3.up * 2; // Default up position if no character
                        
                        if (CustomEventSystem.EnableDebugLogging)
                        {
                            PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] Using fallback spawn position: {spawnPosition}");
                        }
                    }
                }
                
                if (CustomEventSystem.EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] Attempting to spawn item '{prefabPath}' at {spawnPosition}");
                }
                
                // Special handling for BeeSwarm - needs to be networked so all clients see it
                GameObject spawnedObj;
                // The test is an ordinal, case-sensitive substring match: any path containing
                // BeeSwarm takes this branch, while one spelled beeswarm falls through to
                // InstantiateItemRoom.
                if (prefabPath.Contains("BeeSwarm"))
                {
                    // Use InstantiateRoomObject for networked spawning (all clients will see and be affected)
                    spawnedObj = PhotonNetwork.InstantiateRoomObject(
                        prefabPath,
                        spawnPosition,
                        Quaternion.identity
                    );
                    
                    // Also manually trigger angering on host side (host already spawned it, so we do it here)
                    try
                    {
                        // If the instantiate call returned null, this line throws; the empty catch
                        // swallows it, and the null check after the branch turns it into a
                        // FailureResult. GetAngry is private, so it is looked up with NonPublic
                        // and Instance, and the null-conditional Invoke does nothing when no such
                        // method exists; 15f is passed as its only argument. A missing BeeSwarm
                        // component makes Invoke throw, which the same catch ignores.
                        var beeSwarm = spawnedObj.GetComponent<BeeSwarm>();
                        // Use reflection to call GetAngry
                        var getAngryMethod = typeof(BeeSwarm).GetMethod("GetAngry", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        getAngryMethod?.Invoke(beeSwarm, new object[] { 15f });
                    }
                    catch (Exception)
                    {
                        // Ignore if it fails
                    }
                }
                else
                {
                    // Use InstantiateItemRoom for networked spawning of items (all clients will see them)
                    spawnedObj = PhotonNetwork.InstantiateItemRoom(
                        prefabPath,
                        spawnPosition,
                        Quaternion.identity
                    );
                }
                
                // Both branches end here, so a null result from either instantiate call is
                // reported with the same message naming the prefab path.
                if (spawnedObj == null)
                {
                    if (CustomEventSystem.EnableDebugLogging)
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[HostEventHandlers] Failed to instantiate item: {prefabPath}");
                    }
                    return EventResult.FailureResult($"Failed to instantiate item: {prefabPath}");
                }
                
                if (CustomEventSystem.EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"Host spawned item '{prefabPath}' at {spawnPosition} for client");
                }
                // Unlike the BeeSwarm test, this is an exact, case-insensitive comparison:
                // TumbleWeed, tumbleweed and TUMBLEWEED all show the notification, but a longer
                // path merely containing the word does not.
                if (string.Equals(prefabPath, "TumbleWeed", StringComparison.OrdinalIgnoreCase))
                {
                    GameNotifications.Show("Spawned hazard: Tumbleweed");
                }
                // The position stored in the result is the Vector3 itself, not an x/y/z
                // dictionary, so anything reading or serialising the result receives a Unity type.
                return EventResult.SuccessResult(
                    $"Successfully spawned {prefabPath}",
                    new Dictionary<string, object>
                    {
                        ["spawnedItem"] = prefabPath,
                        ["position"] = spawnPosition
                    }
                );
            }
            catch (Exception ex)
            {
                // The message and the stack trace are each logged only with debug logging on, but
                // the FailureResult carrying ex.Message is returned in every case.
                if (CustomEventSystem.EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogError($"Error in HandleSpawnItem: {ex.Message}");
                }
                if (CustomEventSystem.EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
                }
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }
		
        /// <summary>
        /// Spawns a hazard prefab with an optional position and Euler rotation, handing prefab
        /// lookup and network instantiation to static helpers on SpawnHazardEffect. There is no
        /// player-relative default: a missing or unparseable spawnPosition spawns at the world
        /// origin, and a missing or unparseable rotation keeps Quaternion.identity. On success an
        /// in-game notification naming the prefab path is shown every time.
        /// </summary>
        private static EventResult HandleSpawnHazard(Dictionary<string, object> data)
        {
            try
            {
                if (!data.TryGetValue("prefabPath", out object prefabPathObj))
                {
                    return EventResult.FailureResult("Missing prefabPath parameter");
                }
                
                string prefabPath = prefabPathObj.ToString();

                // Spawn position
                Vector3 spawnPosition = Vector3.zero;
                // Same decoding as HandleSpawnItem: a JObject or a plain dictionary, all three of
                // x, y and z required, each value passed through Convert.ToSingle.
                if (data.TryGetValue("spawnPosition", out object posObj))
                {
                    Dictionary<string, object> posData = null;
                    if (posObj is Newtonsoft.Json.Linq.JObject posJ)
                    {
                        posData = posJ.ToObject<Dictionary<string, object>>();
                    }
                    else if (posObj is Dictionary<string, object> dict)
                    {
                        posData = dict;
                    }

                    if (posData != null &&
                        posData.TryGetValue("x", out object xObj) &&
                        posData.TryGetValue("y", out object yObj) &&
                        posData.TryGetValue("z", out object zObj))
                    {
                        spawnPosition = new Vector3(
                            Convert.ToSingle(xObj),
                            Convert.ToSingle(yObj),
                            Convert.ToSingle(zObj)
                        );
                    }
                }

                // Rotation (using Euler degrees)
                Quaternion rotation = Quaternion.identity;
                if (data.TryGetValue("rotation", out object rotObj))
                {
                    Dictionary<string, object> rotData = null;
                    if (rotObj is Newtonsoft.Json.Linq.JObject rotJ)
                    {
                        rotData = rotJ.ToObject<Dictionary<string, object>>();
                    }
                    else if (rotObj is Dictionary<string, object> dict)
                    {
                        rotData = dict;
                    }

                    if (rotData != null &&
                        rotData.TryGetValue("x", out object xObj) &&
                        rotData.TryGetValue("y", out object yObj) &&
                        rotData.TryGetValue("z", out object zObj))
                    {
                        // The angles are degrees, and Unity's Quaternion.Euler applies the z
                        // rotation, then x, then y. Example: {x: 0, y: 90, z: 0} turns the
                        // hazard's forward axis from +z to +x.
                        rotation = Quaternion.Euler(
                            Convert.ToSingle(xObj),
                            Convert.ToSingle(yObj),
                            Convert.ToSingle(zObj)
                        );
                    }
                }

                // Resolve prefab with GUID/path/direct-GO fallbacks (host-specific entry point)
                GameObject hazardPrefab;
                // The resolver reports failure through its bool, so an unknown path ends here with
                // a message naming it rather than reaching the generic catch.
                if (!Delegates.Effects.Implementations.SpawnHazardEffect.TryResolveHazardPrefab(prefabPath, out hazardPrefab))
                {
                    return EventResult.FailureResult($"Failed to resolve hazard prefab: {prefabPath}");
                }

                // Instantiate as networked hazard
                var spawned = Delegates.Effects.Implementations.SpawnHazardEffect.TryInstantiateHazard(hazardPrefab, spawnPosition, rotation);
                // A null return from TryInstantiateHazard gets its own message, so a failed
                // instantiate reads differently from a failed prefab lookup.
                if (spawned == null)
                {
                    return EventResult.FailureResult($"Failed to instantiate hazard: {prefabPath}");
                }

                GameNotifications.Show($"Spawned hazard: {prefabPath}");

                return EventResult.SuccessResult(
                    $"Successfully spawned {prefabPath}",
                    new Dictionary<string, object>
                    {
                        ["spawnedItem"] = prefabPath,
                        ["position"] = spawnPosition
                    }
                );
            }
            catch (Exception ex)
            {
                // This catch logs nothing, so an exception in this handler is visible only through
                // the returned message.
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Dispatches on effectType, lower-cased first, so Explosion and EXPLOSION both match. The
        /// explosion and weather branches compute and log their inputs on the host and return
        /// success; neither makes a Photon call. Any other type returns an Unknown effect type
        /// failure that echoes the text as given.
        /// </summary>
        private static EventResult HandleCustomEffect(Dictionary<string, object> data)
        {
            try
            {
                if (!data.TryGetValue("effectType", out object effectTypeObj))
                {
                    return EventResult.FailureResult("Missing effectType parameter");
                }
                
                string effectType = effectTypeObj.ToString();
                
                // Handle different custom effect types
                switch (effectType.ToLower())
                {
                    case "explosion":
                        Vector3 position = Vector3.zero;
                        // Only a plain Dictionary<string, object> matches this pattern; a Json.NET
                        // JObject does not, and the position then stays at the origin. Each
                        // coordinate goes through ToString and float.Parse with the current
                        // culture, and a missing x, y or z key throws KeyNotFoundException, which
                        // the outer catch reports as an Error result.
                        if (data.TryGetValue("position", out object posObj) && 
                            posObj is Dictionary<string, object> posData)
                        {
                            position = new Vector3(
                                float.Parse(posData["x"].ToString()),
                                float.Parse(posData["y"].ToString()),
                                float.Parse(posData["z"].ToString())
                            );
                        }
                        
                        PriroTiaMod.Instance.Logger.LogInfo($"Host created explosion effect at {position}");
                        
                        return EventResult.SuccessResult("Explosion effect created");
                        
                    case "weather":
                        // weatherType is required for this branch; its value is only echoed into
                        // the log line and the success message.
                        if (data.TryGetValue("weatherType", out object weatherObj))
                        {
                            string weatherType = weatherObj.ToString();
                            PriroTiaMod.Instance.Logger.LogInfo($"Host changed weather to {weatherType}");
                            
                            return EventResult.SuccessResult($"Weather changed to {weatherType}");
                        }
                        return EventResult.FailureResult("Missing weatherType parameter");
                        
                    default:
                        return EventResult.FailureResult($"Unknown effect type: {effectType}");
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error in HandleCustomEffect: {ex.Message}");
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }

       /// <summary>
       /// Revives the character whose PhotonView owner has ActorNumber targetPlayerId, provided it
       /// is dead or fully passed out. A position 4 units above a reference point is chosen, then
       /// RPCA_ReviveAtPosition is sent to all clients through the target's PhotonView. Success
       /// means the RPC was sent; nothing waits for the revive to happen. The state dump is always
       /// logged, while the parameter logs depend on EnableDebugLogging.
       /// </summary>
       private static EventResult HandleRevivePlayer(Dictionary<string, object> data)
        {
            if (CustomEventSystem.EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] HandleRevivePlayer called with data: {Newtonsoft.Json.JsonConvert.SerializeObject(data)}");
            }
            try
            {
                if (!data.TryGetValue("targetPlayerId", out object targetIdObj))
                {
                    if (CustomEventSystem.EnableDebugLogging)
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[HostEventHandlers] Missing targetPlayerId parameter. Available keys: {string.Join(", ", data.Keys)}");
                    }
                    return EventResult.FailureResult("Missing targetPlayerId parameter");
                }
                
                // Convert.ToInt32 accepts a JSON long or a numeric string; a fractional double is
                // rounded to the nearest integer with ties to even, so 2.5 becomes 2 and 3.5
                // becomes 4.
                int targetPlayerId = Convert.ToInt32(targetIdObj);
                if (CustomEventSystem.EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] Target player ID: {targetPlayerId}");
                }
                
                // Find the target character
                var targetCharacter = Character.AllCharacters.FirstOrDefault(c => 
                {
                    // Matches on the owner's ActorNumber, the per-room player number. A view
                    // without an owner yields a null int?, which never equals the id, so ownerless
                    // characters never match; FirstOrDefault takes the first match in
                    // Character.AllCharacters order.
                    var photonView = c.GetComponent<PhotonView>();
                    return photonView != null && photonView.Owner?.ActorNumber == targetPlayerId;
                });
                
                if (targetCharacter == null)
                {
                    if (CustomEventSystem.EnableDebugLogging)
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[HostEventHandlers] Target player with ID {targetPlayerId} not found");
                    }
                    return EventResult.FailureResult($"Target player with ID {targetPlayerId} not found");
                }
                
                // Get the target's PhotonView and revive them
                var targetPhotonView = targetCharacter.GetComponent<PhotonView>();
                // The lookup above already required a PhotonView, so this check only matters if
                // the component has gone between the two GetComponent calls.
                if (targetPhotonView == null)
                {
                    PriroTiaMod.Instance.Logger.LogError($"[HostEventHandlers] Target player {targetCharacter.name} has no PhotonView");
                    return EventResult.FailureResult($"Target player {targetCharacter.name} has no PhotonView");
                }
                
                // Debug: Log player state before attempting revive
                bool isDead = targetCharacter.data.dead;
                // These locals feed only the diagnostic log below; the branch decisions further
                // down read targetCharacter.data again instead of using them.
                bool isFullyPassedOut = targetCharacter.data.fullyPassedOut;
                bool isPassedOut = targetCharacter.data.passedOut;
                bool isGhost = targetCharacter.Ghost != null;
                int viewID = targetPhotonView.ViewID;
                int ownerID = targetPhotonView.Owner?.ActorNumber ?? -1;
                bool isMine = targetPhotonView.IsMine;
                
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Player: {targetCharacter.name}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer]   - dead: {isDead}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer]   - fullyPassedOut: {isFullyPassedOut}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer]   - passedOut: {isPassedOut}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer]   - isGhost: {isGhost}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer]   - PhotonView ID: {viewID}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer]   - Owner ID: {ownerID}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer]   - IsMine: {isMine}");
                
                // passedOut alone is not enough: the character must be dead or fullyPassedOut,
                // otherwise a failure naming the player is returned and no RPC is sent.
                if (!targetCharacter.data.dead && !targetCharacter.data.fullyPassedOut)
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"[HostEventHandlers] Target player {targetCharacter.name} is not dead or passed out");
                    return EventResult.FailureResult($"Target player {targetCharacter.name} is not dead or passed out");
                }
                
                // Check if player is dead (ghost state) or fullyPassedOut
                if (targetCharacter.data.dead)
                {
                    // Revive from ghost state at a position near the ghost or its target
                    Vector3 revivePosition;
                    // The reference point is chosen in order: the character the ghost is
                    // targeting, then the ground below the ghost, then the character's own Head;
                    // each choice adds 4 units of height.
                    var ghost = targetCharacter.Ghost;
                    if (ghost != null)
                    {
                        // Check if ghost has a target - use target's position
                        if (ghost.m_target != null)
                        {
                            // Use target's head position (ghost's target is a Character with Head property)
                            revivePosition = ghost.m_target.Head + Vector3.up * 4f;
                            PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Using target player's head + 4 up for revive: {revivePosition}");
                        }
                        else if (ghost.transform != null)
                        {
                            // Raycast down from ghost position to find ground, then add 4
                            Vector3 ghostPos = ghost.transform.position;
                            RaycastHit hit;
                            // Casts at most 100 units straight down from the ghost using the
                            // default layer mask. Example: a ghost at (0, 50, 0) above ground at y
                            // = 12 gives (0, 16, 0); with no hit, the fallback gives (0, 50 - 10 +
                            // 4, 0) = (0, 44, 0).
                            if (Physics.Raycast(ghostPos, Vector3.down, out hit, 100f))
                            {
                                revivePosition = hit.point + Vector3.up * 4f;
                                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Using ground level + 4 up below ghost: {revivePosition} (ghost was at {ghostPos}, ground at {hit.point})");
                            }
                            else
                            {
                                // Fallback: lower ghost position by some height, then add 4
                                revivePosition = new Vector3(ghostPos.x, ghostPos.y - 10f, ghostPos.z) + Vector3.up * 4f;
                                PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] No ground found, using ghost position lowered + 4 up: {revivePosition}");
                            }
                        }
                        else
                        {
                            revivePosition = targetCharacter.Head + Vector3.up * 4f;
                            PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Ghost transform is null, using head position + 4 up: {revivePosition}");
                        }
                    }
                    else
                    {
                        revivePosition = targetCharacter.Head + Vector3.up * 4f;
                        PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Ghost is null, using head position + 4 up: {revivePosition}");
                    }
                    
                    PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Attempting to revive from dead state using RPCA_ReviveAtPosition");
                    try
                    {
                        // RpcTarget.All runs the RPC on every client, the host included. The three
                        // arguments must match RPCA_ReviveAtPosition's parameters in order and
                        // type, or receiving clients cannot call it.
                        targetPhotonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, new object[] { 
                            revivePosition, // position in air 4 units above ground (or ghost position)
                            false, // refreshPos
                            -1 // revivedBySelfieStickPlayerID
                        });
                        PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Successfully sent RPCA_ReviveAtPosition RPC to player {targetCharacter.name} (ID: {targetPlayerId}) at position {revivePosition}");
                    }
                    catch (Exception rpcEx)
                    {
                        // Only failures while sending the RPC are caught here and reported as RPC
                        // failed; anything thrown earlier falls to the outer catch and is reported
                        // as Error.
                        PriroTiaMod.Instance.Logger.LogError($"[HandleRevivePlayer] RPC failed: {rpcEx.Message}");
                        PriroTiaMod.Instance.Logger.LogError($"[HandleRevivePlayer] Stack trace: {rpcEx.StackTrace}");
                        return EventResult.FailureResult($"RPC failed: {rpcEx.Message}");
                    }
                }
                else if (targetCharacter.data.fullyPassedOut)
                {
                    // For fullyPassedOut players, use RPCA_ReviveAtPosition at target's head position + 4
                    Vector3 revivePosition = targetCharacter.Head + Vector3.up * 4f;
                    // No ghost lookup in this branch: the reference is the character's own Head.
                    // Example: a Head at (3, 8, 1) gives a revive position of (3, 12, 1).
                    PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Attempting to revive from fullyPassedOut state at position: {revivePosition}");
                    try
                    {
                        targetPhotonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, new object[] { 
                            revivePosition, // position: target's head + 4 up
                            false, // refreshPos
                            -1 // revivedBySelfieStickPlayerID
                        });
                        PriroTiaMod.Instance.Logger.LogInfo($"[HandleRevivePlayer] Successfully sent RPCA_ReviveAtPosition RPC to player {targetCharacter.name} (ID: {targetPlayerId}) at position {revivePosition}");
                    }
                    catch (Exception rpcEx)
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[HandleRevivePlayer] RPC failed: {rpcEx.Message}");
                        PriroTiaMod.Instance.Logger.LogError($"[HandleRevivePlayer] Stack trace: {rpcEx.StackTrace}");
                        return EventResult.FailureResult($"RPC failed: {rpcEx.Message}");
                    }
                }
                
                // The result echoes the character's GameObject name and the numeric id that was
                // searched for, whichever branch sent the RPC.
                return EventResult.SuccessResult(
                    $"Revived player {targetCharacter.name}",
                    new Dictionary<string, object>
                    {
                        ["revivedPlayer"] = targetCharacter.name,
                        ["targetPlayerId"] = targetPlayerId
                    }
                );
            }
            catch (Exception ex)
            {
                // As in HandleSpawnItem, only the logging here depends on debug mode; the Error
                // result is returned either way.
                if (CustomEventSystem.EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogError($"Error in HandleRevivePlayer: {ex.Message}");
                }
                if (CustomEventSystem.EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
                }
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Picks one character at random among those that are dead or fullyPassedOut and revives it
        /// with the same position rules and RPC as HandleRevivePlayer. The data dictionary is never
        /// read. Every step is logged regardless of EnableDebugLogging, including one line per
        /// character before the choice is made.
        /// </summary>
        private static EventResult HandleReviveRandomPlayer(Dictionary<string, object> data)
        {
            PriroTiaMod.Instance.Logger.LogInfo("[HostEventHandlers] HandleReviveRandomPlayer called");
            try
            {
                // Debug: Log all character states first
                foreach (var character in Character.AllCharacters)
                {
                    string name = character.name;
                    bool charIsDead = character.data.dead;
                    bool charIsFullyPassedOut = character.data.fullyPassedOut;
                    bool charIsGhost = character.Ghost != null;
                    PriroTiaMod.Instance.Logger.LogInfo($"[ReviveRandomPlayer] Character: {name}, dead: {charIsDead}, fullyPassedOut: {charIsFullyPassedOut}, isGhost: {charIsGhost}");
                }

                // Find all revivable players (dead or fullyPassedOut)
                var revivableCharacters = Character.AllCharacters.Where(c => 
                    c.data.dead || c.data.fullyPassedOut).ToList();
                
                // An empty candidate list is reported as a failure, not thrown. Otherwise the
                // integer Random.Range excludes its upper bound, so with three candidates it
                // yields 0, 1 or 2 and every index is valid.
                if (revivableCharacters.Count == 0)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("No revivable players (dead or fullyPassedOut) found");
                    return EventResult.FailureResult("No revivable players (dead or fullyPassedOut) found");
                }
                
                // Select a random revivable character
                var randomCharacter = revivableCharacters[UnityEngine.Random.Range(0, revivableCharacters.Count)];
                
                // Get the photon view to determine the player ID
                var photonView = randomCharacter.GetComponent<PhotonView>();
                if (photonView == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Target player has no network view");
                    return EventResult.FailureResult("Target player has no network view");
                }
                
                // An ownerless view maps to -1 through the null-conditional and is rejected here,
                // before any state is logged or any RPC is sent.
                int targetPlayerId = photonView.Owner?.ActorNumber ?? -1;
                if (targetPlayerId == -1)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Target player's PhotonView has no owner");
                    return EventResult.FailureResult("Target player's PhotonView has no owner");
                }
                
                // Debug: Log player state before attempting revive
                bool isDead = randomCharacter.data.dead;
                bool isFullyPassedOut = randomCharacter.data.fullyPassedOut;
                bool isPassedOut = randomCharacter.data.passedOut;
                bool isGhost = randomCharacter.Ghost != null;
                int viewID = photonView.ViewID;
                int ownerID = photonView.Owner?.ActorNumber ?? -1;
                bool isMine = photonView.IsMine;
                
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Selected player: {randomCharacter.name}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer]   - dead: {isDead}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer]   - fullyPassedOut: {isFullyPassedOut}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer]   - passedOut: {isPassedOut}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer]   - isGhost: {isGhost}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer]   - PhotonView ID: {viewID}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer]   - Owner ID: {ownerID}");
                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer]   - IsMine: {isMine}");
                
                // Check if player is dead (ghost state) or fullyPassedOut
                if (randomCharacter.data.dead)
                {
                    // Revive from ghost state at a position near the ghost or its target
                    Vector3 revivePosition;
                    // Same three-step choice of reference point as HandleRevivePlayer; a change to
                    // one copy needs the same change in the other to keep both events placing
                    // revived players alike.
                    var ghost = randomCharacter.Ghost;
                    if (ghost != null)
                    {
                        // Check if ghost has a target - use target's position
                        if (ghost.m_target != null)
                        {
                            // Use target's head position (ghost's target is a Character with Head property)
                            revivePosition = ghost.m_target.Head + Vector3.up * 4f;
                            PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Using target player's head + 4 up for revive: {revivePosition}");
                        }
                        else if (ghost.transform != null)
                        {
                            // Raycast down from ghost position to find ground, then add 4
                            Vector3 ghostPos = ghost.transform.position;
                            RaycastHit hit;
                            // Example: a ghost at (5, 40, 5) above ground at y = 20 gives (5, 24,
                            // 5); if nothing lies within 100 units below, the fallback gives (5,
                            // 40 - 10 + 4, 5) = (5, 34, 5).
                            if (Physics.Raycast(ghostPos, Vector3.down, out hit, 100f))
                            {
                                revivePosition = hit.point + Vector3.up * 4f;
                                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Using ground level + 4 up below ghost: {revivePosition} (ghost was at {ghostPos}, ground at {hit.point})");
                            }
                            else
                            {
                                // Fallback: lower ghost position by some height, then add 4
                                revivePosition = new Vector3(ghostPos.x, ghostPos.y - 10f, ghostPos.z) + Vector3.up * 4f;
                                PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] No ground found, using ghost position lowered + 4 up: {revivePosition}");
                            }
                        }
                        else
                        {
                            revivePosition = randomCharacter.Head + Vector3.up * 4f;
                            PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Ghost transform is null, using head position + 4 up: {revivePosition}");
                        }
                    }
                    else
                    {
                        revivePosition = randomCharacter.Head + Vector3.up * 4f;
                        PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Ghost is null, using head position + 4 up: {revivePosition}");
                    }
                    
                    PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Attempting to revive from dead state using RPCA_ReviveAtPosition");
                    try
                    {
                        // The RPC goes through the selected character's own view, so it reaches
                        // that character's instance on every client.
                        photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, new object[] { 
                            revivePosition, // position in air 4 units above ground (or ghost position)
                            false, // refreshPos
                            -1 // revivedBySelfieStickPlayerID
                        });
                        PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Successfully sent RPCA_ReviveAtPosition RPC to player {randomCharacter.name} (ID: {targetPlayerId}) at position {revivePosition}");
                    }
                    catch (Exception rpcEx)
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[HandleReviveRandomPlayer] RPC failed: {rpcEx.Message}");
                        PriroTiaMod.Instance.Logger.LogError($"[HandleReviveRandomPlayer] Stack trace: {rpcEx.StackTrace}");
                        return EventResult.FailureResult($"RPC failed: {rpcEx.Message}");
                    }
                }
                else if (randomCharacter.data.fullyPassedOut)
                {
                    // For fullyPassedOut players, use RPCA_ReviveAtPosition at target's head position + 4
                    Vector3 revivePosition = randomCharacter.Head + Vector3.up * 4f;
                    PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Attempting to revive from fullyPassedOut state at position: {revivePosition}");
                    try
                    {
                        photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, new object[] { 
                            revivePosition, // position: target's head + 4 up
                            false, // refreshPos
                            -1 // revivedBySelfieStickPlayerID
                        });
                        PriroTiaMod.Instance.Logger.LogInfo($"[HandleReviveRandomPlayer] Successfully sent RPCA_ReviveAtPosition RPC to player {randomCharacter.name} (ID: {targetPlayerId}) at position {revivePosition}");
                    }
                    catch (Exception rpcEx)
                    {
                        PriroTiaMod.Instance.Logger.LogError($"[HandleReviveRandomPlayer] RPC failed: {rpcEx.Message}");
                        PriroTiaMod.Instance.Logger.LogError($"[HandleReviveRandomPlayer] Stack trace: {rpcEx.StackTrace}");
                        return EventResult.FailureResult($"RPC failed: {rpcEx.Message}");
                    }
                }
                else
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"Player {randomCharacter.name} is not dead or passed out");
                    return EventResult.FailureResult($"Player {randomCharacter.name} is not dead or passed out");
                }
                
                // The wording says a revive request was sent, since success here only means the
                // RPC left this client without throwing.
                return EventResult.SuccessResult(
                    $"Sent revive request to player {randomCharacter.name}",
                    new Dictionary<string, object>
                    {
                        ["revivedPlayer"] = randomCharacter.name,
                        ["targetPlayerId"] = targetPlayerId
                    }
                );
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error in HandleReviveRandomPlayer: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns a point 1.5 units in front of and 1 unit above a reference transform on the
        /// character. The reference starts as the character root, is replaced by the first
        /// transform named Hip anywhere in its hierarchy, and is replaced again by a direct child
        /// named Hip, so the direct child wins when both exist. The tornado and zombie handlers
        /// call it when no usable spawnPosition was supplied.
        /// </summary>
        private static Vector3 GetSpawnPosition(Character character)
        {
            // Default spawn position (fallback)
            Vector3 spawnPosition = character.transform.position + 
                                  character.transform.forward * 1.5f + Vector3.up;

            bool foundChildHip = false;
            bool foundManualHip = false;

            // First, try to find a child named "Hip"
            var childTransforms = character.transform.GetComponentsInChildren<Transform>();
            foreach (var child in childTransforms)
            {
                if (child.name == "Hip")
                {
                    spawnPosition = child.position + child.forward * 1.5f + Vector3.up;
                    foundChildHip = true;
                    break;
                }
            }

            // Then try a direct child lookup by name
            Transform hipTransform = character.transform.Find("Hip");
            // Transform.Find with a plain name checks only immediate children. Example: a Hip at
            // (2, 1, 0) facing +x gives (2, 1, 0) + (1.5, 0, 0) + (0, 1, 0) = (3.5, 2, 0).
            if (hipTransform != null)
            {
                spawnPosition = hipTransform.position + hipTransform.forward * 1.5f + Vector3.up;
                foundManualHip = true;
            }

            if (CustomEventSystem.EnableDebugLogging)
            {
                string message;
                // The message reports the lookup that set the final value; the direct-child result
                // is tested first because it ran last and overrides the hierarchy search.
                if (foundManualHip)
                {
                    message = $"[GetSpawnPosition] Used hip transform for spawn position: {spawnPosition}";
                }
                else if (foundChildHip)
                {
                    message = $"[GetSpawnPosition] Used child Hip for spawn position: {spawnPosition}";
                }
                else
                {
                    message = $"[GetSpawnPosition] Used default spawn position: {spawnPosition}";
                }
                PriroTiaMod.Instance.Logger.LogInfo(message);
            }

            return spawnPosition;
        }

        /// <summary>
        /// Spawns the Character_Scoutmaster prefab as a room object and, when targetPlayerId
        /// matches a character, makes it chase that character. Without a valid spawnPosition it
        /// spawns at (0, 2, 0), not near the target. A missing or unmatched target is not an error:
        /// the enemy is still spawned, and the result reports the id as given or -1, with
        /// targetPlayerName set to the text null.
        /// </summary>
        private static EventResult HandleSpawnScoutmaster(Dictionary<string, object> data)
        {
             PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] HandleSpawnScoutmaster called with data: {Newtonsoft.Json.JsonConvert.SerializeObject(data)}");
            try
            {
                // Check for Photon connection
                if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot spawn Scoutmaster.");
                    return EventResult.FailureResult("Not connected to Photon room");
                }
                if (!PhotonNetwork.IsMasterClient)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can spawn Scoutmaster.");
                    return EventResult.FailureResult("Only the Master Client can spawn Scoutmaster");
                }

                // Determine spawn position
                Vector3 spawnPosition = Vector3.zero;
                bool hasValidSpawn = false;
                
                if (data.TryGetValue("spawnPosition", out object posObj))
                {
                    Dictionary<string, object> posData = null;

                    if (posObj is Newtonsoft.Json.Linq.JObject posJ)
                    {
                        posData = posJ.ToObject<Dictionary<string, object>>();
                    }
                    else if (posObj is Dictionary<string, object> dict)
                    {
                        posData = dict;
                    }

                    if (posData != null &&
                        posData.TryGetValue("x", out object xObj) &&
                        posData.TryGetValue("y", out object yObj) &&
                        posData.TryGetValue("z", out object zObj))
                    {
                        spawnPosition = new Vector3(
                            Convert.ToSingle(xObj),
                            Convert.ToSingle(yObj),
                            Convert.ToSingle(zObj)
                        );
                        hasValidSpawn = true;
                    }
                }
                
                // Determine target player
                int targetPlayerId = -1;
                // targetPlayerId is optional; -1 stands for no target and skips the character
                // search entirely.
                if (data.TryGetValue("targetPlayerId", out object targetObj))
                {
                    targetPlayerId = Convert.ToInt32(targetObj);
                }
                
                Character targetCharacter = null;
                if (targetPlayerId != -1)
                {
                    targetCharacter = Character.AllCharacters.FirstOrDefault(c =>
                    {
                        var photonView = c.GetComponent<PhotonView>();
                        return photonView != null && photonView.Owner?.ActorNumber == targetPlayerId;
                    });
                }
                
                // If no spawn position specified, use fallback (not target position)
                if (!hasValidSpawn)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("No spawnPosition provided, using Vector3.up * 2f as fallback");
                    spawnPosition = Vector3.up * 2f;
                }
                
                // If target not found, log warning
                if (targetCharacter == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("No valid chase target found, Scoutmaster will not chase anyone");
                }
                
                // Spawn the Scoutmaster prefab
                var spawnedObj = PhotonNetwork.InstantiateRoomObject(
                    "Character_Scoutmaster",
                    spawnPosition,
                    Quaternion.identity
                );
                
                // InstantiateRoomObject makes the enemy belong to the room rather than to the
                // host's player, and Photon only lets the master client create such objects, which
                // the earlier check ensures.
                PriroTiaMod.Instance.Logger.LogInfo($"Spawned Scoutmaster at {spawnPosition}, targeting playerId: {targetPlayerId} ({targetCharacter?.name ?? "null"})");
                
                // If we have a target, start chasing it
                if (targetCharacter != null)
                {
                    // Targeting is deferred by one frame through StartChasingNextFrame. Coroutines
                    // run on PriroTiaMod.Instance, so they stop if that behaviour is destroyed or
                    // its GameObject is deactivated.
                    PriroTiaMod.Instance.StartCoroutine(StartChasingNextFrame(spawnedObj, targetCharacter));
                }
                
                return EventResult.SuccessResult(
                    $"Successfully spawned Scoutmaster at {spawnPosition}",
                    new Dictionary<string, object>
                    {
                        ["spawnedScoutmaster"] = true,
                        ["spawnPosition"] = spawnPosition,
                        ["targetPlayerId"] = targetPlayerId,
                        ["targetPlayerName"] = targetCharacter?.name ?? "null"
                    }
                );
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error in HandleSpawnScoutmaster: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Spawns a Tornado room object, ties it to a TornadoSpawner through RPCA_InitTornado and
        /// schedules its removal after 30 seconds. A target character is required: it comes from
        /// targetPlayerId, else the host's local character, and supplies both the default spawn
        /// point and the position of any temporary spawner. Reaching the spawn means a target
        /// exists, so a missing spawnPosition always ends up as the point from GetSpawnPosition.
        /// </summary>
        private static EventResult HandleSpawnTornado(Dictionary<string, object> data)
        {
             PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] HandleSpawnTornado called with data: {Newtonsoft.Json.JsonConvert.SerializeObject(data)}");
            try
            {
                // Check for Photon connection
                if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot spawn Tornado.");
                    return EventResult.FailureResult("Not connected to Photon room");
                }
                if (!PhotonNetwork.IsMasterClient)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can spawn Tornado.");
                    return EventResult.FailureResult("Only the Master Client can spawn Tornado");
                }

                // Determine spawn position
                Vector3 spawnPosition = Vector3.zero;
                bool hasValidSpawn = false;
                
                if (data.TryGetValue("spawnPosition", out object posObj))
                {
                    Dictionary<string, object> posData = null;

                    if (posObj is Newtonsoft.Json.Linq.JObject posJ)
                    {
                        posData = posJ.ToObject<Dictionary<string, object>>();
                    }
                    else if (posObj is Dictionary<string, object> dict)
                    {
                        posData = dict;
                    }

                    if (posData != null &&
                        posData.TryGetValue("x", out object xObj) &&
                        posData.TryGetValue("y", out object yObj) &&
                        posData.TryGetValue("z", out object zObj))
                    {
                        spawnPosition = new Vector3(
                            Convert.ToSingle(xObj),
                            Convert.ToSingle(yObj),
                            Convert.ToSingle(zObj)
                        );
                        hasValidSpawn = true;
                    }
                }
                
                // If no spawn position specified, use fallback
                if (!hasValidSpawn)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("No spawnPosition provided, using Vector3.up * 2f as fallback");
                    spawnPosition = Vector3.up * 2f;
                }

                // Get target character for TornadoSpawner initialization
                Character targetCharacter = null;
                if (data.TryGetValue("targetPlayerId", out object targetObj))
                {
                    // A matching id picks that character; a missing or unmatched id falls through
                    // to the local character below, not to a failure.
                    int targetPlayerId = Convert.ToInt32(targetObj);
                    // Find by ActorNumber (network player ID)
                    targetCharacter = Character.AllCharacters.FirstOrDefault(c =>
                    {
                        var photonView = c.GetComponent<PhotonView>();
                        return photonView != null && photonView.Owner?.ActorNumber == targetPlayerId;
                    });
                    
                    PriroTiaMod.Instance.Logger.LogInfo($"Looking for target character with ActorNumber {targetPlayerId} for tornado");
                }
                
                // If still not found, use local character
                if (targetCharacter == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Could not find target character for tornado, using local character");
                    targetCharacter = Character.localCharacter;
                }

                // If we couldn't find any character, fail
                if (targetCharacter == null)
                {
                    return EventResult.FailureResult("Could not find target character");
                }
                
                // If no spawn position was provided, use target character's ground position
                if (!hasValidSpawn)
                {
                    // Runs only when spawnPosition was absent or unparseable, replacing the (0, 2,
                    // 0) set above with a point 1.5 ahead of and 1 above the target's Hip or root.
                    spawnPosition = GetSpawnPosition(targetCharacter);
                    PriroTiaMod.Instance.Logger.LogInfo($"No spawnPosition provided, using target character position: {spawnPosition}");
                }
                
                // Spawn the Tornado prefab
                var spawnedObj = PhotonNetwork.InstantiateRoomObject(
                    "Tornado",
                    spawnPosition,
                    Quaternion.identity
                );
                
                // Initialize tornado with TornadoSpawner (required for tornado to work properly)
                InitializeTornado(spawnedObj, targetCharacter);
                
                // Start cleanup coroutine to destroy tornado after 30 seconds
                PriroTiaMod.Instance.StartCoroutine(CleanupTornadoAfterDuration(spawnedObj, 30.0f));
                
                // InitializeTornado catches its own exceptions, so a failed initialisation still
                // leaves the 30-second cleanup running and this method reporting success; that
                // cleanup counts scaled frame time from this point.
                PriroTiaMod.Instance.Logger.LogInfo($"Spawned Tornado at {spawnPosition}");
                
                return EventResult.SuccessResult(
                    $"Successfully spawned Tornado at {spawnPosition}",
                    new Dictionary<string, object>
                    {
                        ["spawnedTornado"] = true,
                        ["spawnPosition"] = spawnPosition
                    }
                );
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error in HandleSpawnTornado: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }
		
        /// <summary>
        /// Spawns a BugfixOnYou room object at the given position or at (0, 2, 0) and, when
        /// targetPlayerId names a character, asks every client to attach it to that character
        /// through the AttachBug RPC. Attaching is best-effort: an unknown id, a missing PhotonView
        /// or an RPC error leaves the object where it spawned, and the result still reports
        /// success.
        /// </summary>
        private static EventResult HandleSpawnTicks(Dictionary<string, object> data)
        {
            PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] HandleSpawnTicks called with data: {Newtonsoft.Json.JsonConvert.SerializeObject(data)}");
            try
            {
                // Check for Photon connection
                if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot spawn Ticks.");
                    return EventResult.FailureResult("Not connected to Photon room");
                }
                if (!PhotonNetwork.IsMasterClient)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can spawn Ticks.");
                    return EventResult.FailureResult("Only the Master Client can spawn Ticks");
                }

                // Determine spawn position
                Vector3 spawnPosition = Vector3.zero;
                bool hasValidSpawn = false;
                
                if (data.TryGetValue("spawnPosition", out object posObj))
                {
                    Dictionary<string, object> posData = null;

                    if (posObj is Newtonsoft.Json.Linq.JObject posJ)
                    {
                        posData = posJ.ToObject<Dictionary<string, object>>();
                    }
                    else if (posObj is Dictionary<string, object> dict)
                    {
                        posData = dict;
                    }

                    if (posData != null &&
                        posData.TryGetValue("x", out object xObj) &&
                        posData.TryGetValue("y", out object yObj) &&
                        posData.TryGetValue("z", out object zObj))
                    {
                        spawnPosition = new Vector3(
                            Convert.ToSingle(xObj),
                            Convert.ToSingle(yObj),
                            Convert.ToSingle(zObj)
                        );
                        hasValidSpawn = true;
                    }
                }
                
                // If no spawn position specified, use fallback
                if (!hasValidSpawn)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("No spawnPosition provided, using Vector3.up * 2f as fallback");
                    spawnPosition = Vector3.up * 2f;
                }
                
                   Quaternion rotation = Quaternion.identity;

                // Spawn the Tick prefab directly as BugfixOnYou
                // TickTrigger was disabled in game, BugfixOnYou gets spawned by BugfixGrabber
                // We'll spawn BugfixOnYou directly and attach it to the player
                PriroTiaMod.Instance.Logger.LogInfo("TickTrigger prefab not found, spawning BugfixOnYou directly to simulate tick effect");
                var bugfixObj = PhotonNetwork.InstantiateRoomObject(
                    "BugfixOnYou",
                    spawnPosition,
                    rotation
                );
                
                // Only a null return is handled here; an exception from Photon goes to the outer
                // catch and is reported with its message.
                if (bugfixObj == null)
                {
                    PriroTiaMod.Instance.Logger.LogError("Failed to spawn BugfixOnYou prefab");
                    return EventResult.FailureResult("Failed to spawn BugfixOnYou prefab");
                }
                
                PriroTiaMod.Instance.Logger.LogInfo($"Successfully spawned BugfixOnYou at {spawnPosition}");
                
                // Attach it to the target player if specified
                if (data.TryGetValue("targetPlayerId", out object targetObj))
                {
                    try
                    {
                        int targetPlayerId = Convert.ToInt32(targetObj);
                        var targetCharacter = Character.AllCharacters.FirstOrDefault(c =>
                        {
                            var photonView = c.GetComponent<PhotonView>();
                            return photonView != null && photonView.Owner?.ActorNumber == targetPlayerId;
                        });
                        
                        // The target's photonView property is checked separately from the view
                        // found during the lookup, and the spawned object must carry its own
                        // PhotonView to send the RPC. The single argument is the target's ViewID,
                        // which is the same number on every client in the room.
                        if (targetCharacter != null && targetCharacter.photonView != null)
                        {
                            var bugPhotonView = bugfixObj.GetComponent<PhotonView>();
                            if (bugPhotonView != null)
                            {
                                // Call AttachBug RPC (RpcTarget.All as per game code)
                                bugPhotonView.RPC("AttachBug", RpcTarget.All, 
                                    new object[] { targetCharacter.photonView.ViewID });
                                PriroTiaMod.Instance.Logger.LogInfo($"Called AttachBug RPC to attach bug to player {targetCharacter.name}");
                            }
                        }
                    }
                    catch (Exception attachEx)
                    {
                        // Attach errors are warnings only; the method still returns success
                        // because the object already exists in the room.
                        PriroTiaMod.Instance.Logger.LogWarning($"Error calling AttachBug RPC: {attachEx.Message}");
                    }
                }

                return EventResult.SuccessResult(
                    $"Successfully spawned Tick at {spawnPosition}",
                    new Dictionary<string, object>
                    {
                        ["spawnedTick"] = true,
                        ["spawnPosition"] = spawnPosition
                    }
                );
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error in HandleSpawnTicks: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Spawns a MushroomZombie at the given position or next to a target character. The target
        /// is resolved first and is required even when spawnPosition is supplied, so with no
        /// matching id and no local character the call fails whatever position was sent. It uses
        /// PhotonNetwork.Instantiate rather than InstantiateRoomObject, so the zombie belongs to
        /// the host's player instead of to the room.
        /// </summary>
        private static EventResult HandleSpawnZombie(Dictionary<string, object> data)
        {
            PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] HandleSpawnZombie called with data: {Newtonsoft.Json.JsonConvert.SerializeObject(data)}");
            try
            {
                // Check for Photon connection
                if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot spawn Zombie.");
                    return EventResult.FailureResult("Not connected to Photon room");
                }
                if (!PhotonNetwork.IsMasterClient)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can spawn Zombie.");
                    return EventResult.FailureResult("Only the Master Client can spawn Zombie");
                }

                // Get target character (where zombie should spawn)
                Character targetCharacter = null;
                // An unmatched or missing id is not an error here; the local character below
                // becomes the target instead.
                if (data.TryGetValue("targetPlayerId", out object targetObj))
                {
                    int targetPlayerId = Convert.ToInt32(targetObj);
                    targetCharacter = Character.AllCharacters.FirstOrDefault(c =>
                    {
                        var photonView = c.GetComponent<PhotonView>();
                        return photonView != null && photonView.Owner?.ActorNumber == targetPlayerId;
                    });
                    
                    PriroTiaMod.Instance.Logger.LogInfo($"Looking for target character with ActorNumber {targetPlayerId}");
                }
                
                // If still not found, use local character
                if (targetCharacter == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Could not find target character for zombie spawn, using local character");
                    targetCharacter = Character.localCharacter;
                }

                // If we couldn't find any character, fail
                if (targetCharacter == null)
                {
                    return EventResult.FailureResult("Could not find target character");
                }

                // Determine spawn position
                Vector3 spawnPosition = Vector3.zero;
                bool hasValidSpawn = false;
                
                if (data.TryGetValue("spawnPosition", out object posObj))
                {
                    Dictionary<string, object> posData = null;

                    if (posObj is Newtonsoft.Json.Linq.JObject posJ)
                    {
                        posData = posJ.ToObject<Dictionary<string, object>>();
                    }
                    else if (posObj is Dictionary<string, object> dict)
                    {
                        posData = dict;
                    }

                    if (posData != null &&
                        posData.TryGetValue("x", out object xObj) &&
                        posData.TryGetValue("y", out object yObj) &&
                        posData.TryGetValue("z", out object zObj))
                    {
                        spawnPosition = new Vector3(
                            Convert.ToSingle(xObj),
                            Convert.ToSingle(yObj),
                            Convert.ToSingle(zObj)
                        );
                        hasValidSpawn = true;
                        PriroTiaMod.Instance.Logger.LogInfo($"Using provided spawn position: {spawnPosition}");
                    }
                }
                
                // If no spawn position was provided, use target character's ground position
                if (!hasValidSpawn)
                {
                    // Without a usable spawnPosition, the zombie appears 1.5 units in front of and
                    // 1 unit above the target's Hip or root, as computed by GetSpawnPosition.
                    spawnPosition = GetSpawnPosition(targetCharacter);
                    PriroTiaMod.Instance.Logger.LogInfo($"No spawnPosition provided, using target character position: {spawnPosition}");
                }
                
                Quaternion rotation = Quaternion.identity;

                // Spawn the Zombie prefab (MushroomZombie)
                var spawnedObj = PhotonNetwork.Instantiate(
                    "MushroomZombie",
                    spawnPosition,
                    rotation
                );
                
                // A null return becomes a failure; exceptions from Instantiate go to the outer
                // catch instead.
                if (spawnedObj == null)
                {
                    PriroTiaMod.Instance.Logger.LogError("Failed to instantiate zombie prefab");
                    return EventResult.FailureResult("Failed to instantiate zombie prefab");
                }
                
                PriroTiaMod.Instance.Logger.LogInfo($"Spawned Zombie at {spawnPosition}");
                
                return EventResult.SuccessResult(
                    $"Successfully spawned Zombie at {spawnPosition}",
                    new Dictionary<string, object>
                    {
                        ["spawnedZombie"] = true,
                        ["spawnPosition"] = spawnPosition
                    }
                );
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error in HandleSpawnZombie: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Starts one 30-second storm of type Rain, Snow or Wind centred on a target character.
        /// Requests are refused while StormEffect reports a storm active, when stormType is missing
        /// or not one of those exact names, or when no character can be found. The storm itself is
        /// created by the StormEffect instance registered under storm_rain in the effect loader,
        /// whatever the type, followed by a BroadcastStormVisual call with the type, the duration
        /// and the target's actor number.
        /// </summary>
        private static EventResult HandleCreateStorm(Dictionary<string, object> data)
        {
            PriroTiaMod.Instance.Logger.LogInfo($"[HostEventHandlers] HandleCreateStorm called with data: {Newtonsoft.Json.JsonConvert.SerializeObject(data)}");
            try
            {
                // Check for Photon connection
                if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot create storm.");
                    return EventResult.FailureResult("Not connected to Photon room");
                }
                if (!PhotonNetwork.IsMasterClient)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can create storms.");
                    return EventResult.FailureResult("Only the Master Client can create storms");
                }

                // Prevent multiple storms from being active simultaneously
                if (Delegates.Effects.Implementations.StormEffect.IsStormActive)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"A storm is already active, cannot create another one");
                    return EventResult.FailureResult("A storm is already active");
                }
                
                // stormType is read only after the active-storm test, so a request made during a
                // storm is refused before its parameters are checked.
                if (!data.TryGetValue("stormType", out object stormTypeObj))
                {
                    return EventResult.FailureResult("Missing stormType parameter");
                }
                
                string stormTypeStr = stormTypeObj.ToString();
                StormType stormType = StormType.Unknown;
                
                // The comparison is ordinal and case-sensitive: Rain is accepted, while rain or
                // RAIN stays Unknown and is rejected just below.
                if (stormTypeStr == "Rain")
                    stormType = StormType.Rain;
                else if (stormTypeStr == "Snow")
                    stormType = StormType.Snow;
                else if (stormTypeStr == "Wind")
                    stormType = StormType.Wind;
                    
                if (stormType == StormType.Unknown)
                {
                    return EventResult.FailureResult($"Unknown storm type: {stormTypeStr}");
                }

                // Get a valid target character
                Character targetCharacter = null;
                // Without targetPlayerId both this search and the room-player retry below are
                // skipped and the local character is used.
                if (data.TryGetValue("targetPlayerId", out object targetObj))
                {
                    int targetPlayerId = Convert.ToInt32(targetObj);
                    targetCharacter = Character.AllCharacters.FirstOrDefault(c =>
                    {
                        var photonView = c.GetComponent<PhotonView>();
                        return photonView != null && photonView.Owner?.ActorNumber == targetPlayerId;
                    });
                    
                    PriroTiaMod.Instance.Logger.LogInfo($"Looking for target character with ActorNumber {targetPlayerId} for storm");
                }
                
                // If still not found, try to find a valid player
                if (targetCharacter == null)
                {
                    // The retry runs the same ActorNumber search again, but only when the id also
                    // names a player in the current room; CurrentRoom is non-null here because
                    // InRoom was checked at the top.
                    PriroTiaMod.Instance.Logger.LogWarning("Could not find target character for storm, trying to find by PhotonPlayer");
                    
                    // Try to find target character by PhotonPlayer ID
                    if (data.TryGetValue("targetPlayerId", out object playerIdObj))
                    {
                        int targetPlayerId = Convert.ToInt32(playerIdObj);
                        var targetPlayer = PhotonNetwork.CurrentRoom.GetPlayer(targetPlayerId);
                        if (targetPlayer != null)
                        {
                            // Find the character controlled by this player
                            var playerCharacter = Character.AllCharacters.FirstOrDefault(c => 
                                c.GetComponent<PhotonView>() != null && 
                                c.GetComponent<PhotonView>().Owner != null && 
                                c.GetComponent<PhotonView>().Owner.ActorNumber == targetPlayerId);
                            
                            if (playerCharacter != null)
                            {
                                targetCharacter = playerCharacter;
                            }
                        }
                    }
                }
                
                // Fallback to local character if still not found
                if (targetCharacter == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Still could not find target character, using local character as fallback");
                    targetCharacter = Character.localCharacter;
                }
                    
                if (targetCharacter == null)
                {
                    return EventResult.FailureResult("Could not find target character");
                }
                
                PriroTiaMod.Instance.Logger.LogInfo($"Found target character: {targetCharacter.name} at {targetCharacter.Center}");

                // Get the StormEffect instance from the mod to track storm state
                if (!PriroTiaMod.Instance.EffectLoader.Effects.TryGetValue("storm_rain", out var effect))
                {
                    // The loader is queried with the fixed key storm_rain for every storm type; a
                    // missing entry, or one that is not a StormEffect, yields the same Storm
                    // effect not available failure.
                    return EventResult.FailureResult("Storm effect not available");
                }

                // Try to cast to StormEffect
                var stormEffect = effect as Delegates.Effects.Implementations.StormEffect;
                if (stormEffect == null)
                {
                    return EventResult.FailureResult("Storm effect not available");
                }

                PriroTiaMod.Instance.Logger.LogInfo($"Created {stormType} storm at {targetCharacter.Center}");

                // Map to the effect system's storm type
                Delegates.Effects.Implementations.StormEffect.StormType stormEffectType;
                // Translates this class's private enum into StormEffect.StormType member by
                // member, so both enums need corresponding Rain, Snow and Wind members.
                switch (stormType)
                {
                    case StormType.Rain:
                        stormEffectType = Delegates.Effects.Implementations.StormEffect.StormType.Rain;
                        break;
                    case StormType.Snow:
                        stormEffectType = Delegates.Effects.Implementations.StormEffect.StormType.Snow;
                        break;
                    case StormType.Wind:
                        stormEffectType = Delegates.Effects.Implementations.StormEffect.StormType.Wind;
                        break;
                    default:
                        stormEffectType = Delegates.Effects.Implementations.StormEffect.StormType.Unknown;
                        break;
                }
                
                // Create the storm using the effect system
                if (!stormEffect.TryCreateStormAtCharacter(targetCharacter, stormEffectType, 30.0f, out string error))
                {
                    // TryCreateStormAtCharacter reports failure through its out string, which
                    // becomes the failure message unchanged; no broadcast is sent in that case.
                    return EventResult.FailureResult(error);
                }

                // Initialize the storm visuals for all clients (broadcast to all players)
                var effectType = stormEffectType;
                var duration = 30.0f;
                // A target without a PhotonView or without an owner gives a null int?, and
                // GetValueOrDefault turns it into actor number 0 for the broadcast.
                var ownerId = targetCharacter.GetComponent<PhotonView>()?.Owner?.ActorNumber;
                Delegates.Effects.Implementations.StormEffect.BroadcastStormVisual(effectType, duration, ownerId.GetValueOrDefault());
                
                return EventResult.SuccessResult(
                    $"Successfully created {stormType} storm",
                    new Dictionary<string, object>
                    {
                        ["stormType"] = stormTypeStr,
                        ["position"] = targetCharacter.Center
                    }
                );
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error in HandleCreateStorm: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
                return EventResult.FailureResult($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Storm kinds parsed from stormType. Unknown is the default value 0 and marks an
        /// unrecognised name. The member names also act as data: SetupStormVisual passes
        /// stormType.ToString() to Enum.Parse on StormVisual's own enum, so renaming Rain, Snow or
        /// Wind would break that match.
        /// </summary>
        enum StormType
        {
            Unknown,
            Rain,
            Snow,
            Wind
        }

        /// <summary>
        /// Builds a storm on this client from game components found by reflection: a new GameObject
        /// at the character's Center with a WindChillZone, a PhotonView, a trigger sphere and a
        /// StormVisual, all configured through field names. Wind is switched on for 30 seconds,
        /// DayNightManager storm factors are raised to 1.5, the storm flag is set, and two
        /// coroutines keep the zone on the character and tear everything down after 30 seconds.
        /// Returns the storm object, or null when the WindChillZone type is missing or an exception
        /// escapes the setup.
        /// </summary>
        private static GameObject CreateStormAtCharacter(Character character, StormType stormType)
        {
            try
            {
                // Create the GameObject for the storm
                GameObject stormObj = new GameObject($"Storm_{stormType}_{Guid.NewGuid()}");
                stormObj.transform.position = character.Center;
                
                // Add appropriate tag for the storm
                if (stormType == StormType.Rain)
                {
                    // Assigning a tag requires it to exist in the project's tag list; Unity throws
                    // for an undefined tag, and the outer catch then returns null.
                    stormObj.tag = "Rain";
                }
                else
                {
                    // For snow and wind, use a generic storm tag
                    stormObj.tag = "Storm";
                }

                // Get the WindChillZone type using reflection
                var windChillZoneType = Type.GetType("WindChillZone");
                // Type.GetType with a bare name searches only the calling assembly and mscorlib;
                // the assembly-qualified retry is the form that looks inside the game's
                // Assembly-CSharp.
                if (windChillZoneType == null)
                {
                    // Try alternative ways to find the type in the game assembly
                    windChillZoneType = Type.GetType("WindChillZone, Assembly-CSharp");
                }
                
                if (windChillZoneType == null)
                {
                    // Without the type no zone can be attached, so the object created above is
                    // destroyed before null is returned.
                    UnityEngine.Object.Destroy(stormObj);
                    PriroTiaMod.Instance.Logger.LogError("WindChillZone type not found");
                    return null;
                }

                // Add the WindChillZone component
                var windZone = stormObj.AddComponent(windChillZoneType);
                
                // Failures inside this block only log a warning: the storm flag and both
                // coroutines below are still started, with any fields not yet reached left at
                // their defaults.
                try
                {
                    // Add PhotonView for networking
                    if (stormObj.GetComponent<PhotonView>() == null)
                    {
                        // AllocateViewID gives the new view a network id from this client's range;
                        // the view is added only when none exists, as on this freshly created
                        // object.
                        PhotonView pv = stormObj.AddComponent<PhotonView>();
                        PhotonNetwork.AllocateViewID(pv);
                        pv.Synchronization = ViewSynchronization.UnreliableOnChange; // Update on change only
                    }
                    
                    // Add main collider for storm detection
                    if (stormObj.GetComponent<Collider>() == null)
                    {
                        // The guard keeps a collider that is already on the object instead of
                        // adding a second; a new sphere is a 50-unit-radius trigger.
                        SphereCollider mainCollider = stormObj.AddComponent<SphereCollider>();
                        mainCollider.radius = 50.0f; // Large initial collider
                        mainCollider.isTrigger = true;
                    }
                    
                    // Set up the WindChillZone properties using reflection
                    var observedField = windChillZoneType.GetField("observedCharacterInsideBounds", 
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    // Every field below is looked up by exact name and skipped when GetField
                    // returns null, so a renamed or removed game field leaves that setting at the
                    // component's default without an error. Lookups that omit NonPublic only find
                    // public fields.
                    if (observedField != null)
                    {
                        observedField.SetValue(windZone, true);
                    }

                    var timeField = windChillZoneType.GetField("hasBeenActiveFor", 
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (timeField != null)
                    {
                        timeField.SetValue(windZone, 0f);
                    }

                    var boundsField = windChillZoneType.GetField("windZoneBounds", 
                        BindingFlags.Public | BindingFlags.Instance);
                    if (boundsField != null)
                    {
                        // A 200-unit cube centred on the character reaches 100 units in every
                        // direction. Example: a Center of (10, 50, 0) gives bounds from (-90, -50,
                        // -100) to (110, 150, 100).
                        Bounds stormBounds = new Bounds(character.Center, new Vector3(200f, 200f, 200f));
                        boundsField.SetValue(windZone, stormBounds);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set wind zone bounds: center={stormBounds.center}, size={stormBounds.size}");
                    }
                    else
                    {
                        PriroTiaMod.Instance.Logger.LogWarning("windZoneBounds field not found!");
                    }
                    
                    // Also update GameObject position to match character
                    stormObj.transform.position = character.Center;
                    
                    // Set wind direction (random direction)
                    Vector3 windDirection = new Vector3(
                        UnityEngine.Random.Range(-1f, 1f),
                        0f,
                        UnityEngine.Random.Range(-1f, 1f)
                    ).normalized;
                    
                    var windDirectionField = windChillZoneType.GetField("currentWindDirection",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (windDirectionField != null)
                    {
                        // The direction is a random horizontal unit vector: y is 0 before
                        // normalising, so (0.6, 0, -0.8) stays as it is and (1, 0, 1) becomes
                        // about (0.71, 0, 0.71).
                        windDirectionField.SetValue(windZone, windDirection);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set wind direction to {windDirection}");
                    }
                    
                    // Set wind intensity
                    var windIntensityField = windChillZoneType.GetField("windIntensity",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (windIntensityField != null)
                    {
                        windIntensityField.SetValue(windZone, 1.0f);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set wind intensity to {1.0f}");
                    }
                    
                    // Set how long wind lasts and disable intermittent toggle
                    var windTimeRangeOn = windChillZoneType.GetField("windTimeRangeOn",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (windTimeRangeOn != null)
                    {
                        // Both ends of each range are equal, so neither range has any spread: 30
                        // seconds on and 0 seconds off.
                        windTimeRangeOn.SetValue(windZone, new Vector2(30f, 30f));
                    }

                    var windTimeRangeOff = windChillZoneType.GetField("windTimeRangeOff",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (windTimeRangeOff != null)
                    {
                        windTimeRangeOff.SetValue(windZone, new Vector2(0f, 0f));
                    }
                    
                    // Set wind force (how strong the wind moves items)
                    var windForceField = windChillZoneType.GetField("windForce",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (windForceField != null)
                    {
                        windForceField.SetValue(windZone, 15f); // Increased wind force
                    }
                    
                    // Enable wind movement for items to make the storm visible
                    var windMovesItemsField = windChillZoneType.GetField("windMovesItems",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (windMovesItemsField != null)
                    {
                        windMovesItemsField.SetValue(windZone, true);
                    }
                    
                    // Set status type and rate (this makes the storm dangerous)
                    var statusTypeField = windChillZoneType.GetField("statusType", 
                        BindingFlags.Public | BindingFlags.Instance);
                    if (statusTypeField != null)
                    {
                        // Get the CharacterAfflictions.STATUSTYPE enum type
                        var statusTypeEnum = Type.GetType("CharacterAfflictions+STATUSTYPE");
                        // The nested enum is looked up by a bare name, which searches only this
                        // assembly and mscorlib; when it is not found the status type keeps its
                        // default. Enum.Parse throws if no member is named Cold, and the empty
                        // catch ignores that.
                        if (statusTypeEnum != null)
                        {
                            // Set it to Cold
                            try
                            {
                                var coldStatus = Enum.Parse(statusTypeEnum, "Cold");
                                if (coldStatus != null)
                                {
                                    statusTypeField.SetValue(windZone, coldStatus);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    
                    var statusRateField = windChillZoneType.GetField("statusApplicationPerSecond",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (statusRateField != null)
                    {
                        statusRateField.SetValue(windZone, 0.01f); // Small cold accumulation
                    }
                    
                    // Set other parameters from the game's WindChillZone
                    var lightVolumeLowerField = windChillZoneType.GetField("lightVolumeSampleThreshold_lower",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (lightVolumeLowerField != null)
                    {
                        lightVolumeLowerField.SetValue(windZone, 0f);
                    }
                    
                    var lightVolumeMarginField = windChillZoneType.GetField("lightVolumeSampleThreshold_margin",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (lightVolumeMarginField != null)
                    {
                        lightVolumeMarginField.SetValue(windZone, 1f);
                    }
                    
                    // Set up wind intensity curve
                    var windIntensityCurveField = windChillZoneType.GetField("windIntensityCurve",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (windIntensityCurveField != null)
                    {
                        // Create a simple linear curve from 0 to 1
                        var curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                        windIntensityCurveField.SetValue(windZone, curve);
                        PriroTiaMod.Instance.Logger.LogInfo("Set windIntensityCurve to linear curve");
                    }
                    
                    // Disable useIntensityCurve
                    var useIntensityCurveField = windChillZoneType.GetField("useIntensityCurve",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (useIntensityCurveField != null)
                    {
                        useIntensityCurveField.SetValue(windZone, false);
                        PriroTiaMod.Instance.Logger.LogInfo("Disabled useIntensityCurve");
                    }
                    
                    // Update switch timers to prevent the intermittent toggle from activating
                    var untilSwitchField = windChillZoneType.GetField("untilSwitch",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    // Both timers are private, hence looked up with NonPublic only, and both
                    // receive the same 30 seconds as the storm's lifetime.
                    if (untilSwitchField != null)
                    {
                        // Set to the storm duration
                        untilSwitchField.SetValue(windZone, 30f);
                    }
                    
                    var timeUntilNextWindField = windChillZoneType.GetField("timeUntilNextWind",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    if (timeUntilNextWindField != null)
                    {
                        // Set to the storm duration so it doesn't toggle off
                        timeUntilNextWindField.SetValue(windZone, 30f);
                    }
                    
                    // Activate the wind zone using RPCA_ToggleWind (the proper method that handles envForceSources)
                    var toggleMethod = windChillZoneType.GetMethod("RPCA_ToggleWind",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    // MethodInfo.Invoke runs RPCA_ToggleWind directly on this client only; it is
                    // not routed through PhotonView.RPC, so no other client receives this call.
                    // The arguments are the on flag, the chosen direction and 30 seconds, and must
                    // match the method's parameters or Invoke throws into the surrounding catch.
                    if (toggleMethod != null)
                    {
                        // Call RPC to activate wind (this will set envForceSource which the game's wind system uses)
                        toggleMethod.Invoke(windZone, new object[] { true, windDirection, 30f });
                        PriroTiaMod.Instance.Logger.LogInfo("Activated wind zone via RPC");
                    }
                    else
                    {
                        // Fallback: Just set windActive directly
                        var windActiveField = windChillZoneType.GetField("windActive",
                            BindingFlags.Public | BindingFlags.Instance);
                        if (windActiveField != null)
                        {
                            windActiveField.SetValue(windZone, true);
                        }
                    }
                    
                    // Create and attach StormVisual component for visual storm effects
                    Component stormVisual = SetupStormVisual(stormObj, windZone, stormType);
                    
                    // Manually trigger StormVisual.Start() if it exists to initialize particle systems
                    if (stormVisual != null)
                    {
                        // Calling Start by reflection runs its initialisation now, while the
                        // fields set above are fresh, instead of waiting for Unity's own
                        // first-frame call.
                        var startMethod = stormVisual.GetType().GetMethod("Start", 
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (startMethod != null)
                        {
                            startMethod.Invoke(stormVisual, null);
                            PriroTiaMod.Instance.Logger.LogInfo("Manually called StormVisual.Start()");
                        }
                    }
                    
                    // Set storm intensity factors in DayNightManager so the game knows about active storms
                    SetDayNightManagerStormFactor(stormType, true, 1.5f);
                }
                catch (Exception compEx)
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"Error setting up wind zone: {compEx.Message}");
                }

                // Set storm as active
                Delegates.Effects.Implementations.StormEffect.SetStormActive(true);

                // Start a coroutine to keep the storm centered on the character
                PriroTiaMod.Instance.StartCoroutine(UpdateStormBounds(stormObj, windZone, character, 30f));

                // Start a coroutine to clean up the storm after duration
                PriroTiaMod.Instance.StartCoroutine(CleanupStormAfterDelay(stormObj, windZone, 30f, stormType));

                // The flag and both coroutines are set up even when the inner block failed; both
                // coroutines use the same 30 seconds as the wind settings, and the DayNightManager
                // factor was raised to 1.5 at the end of that block.
                return stormObj;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error creating storm: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Every half second for the given duration, recentres the zone's windZoneBounds and the
        /// storm object on the character while keeping the bounds' size. elapsed advances by a
        /// fixed 0.5 per pass, so a 30-second duration gives 60 updates, each followed by a
        /// scaled-time wait. The loop ends early once the storm object or the zone is destroyed,
        /// since Unity's equality treats destroyed objects as null; a missing character or field
        /// only skips that pass.
        /// </summary>
        private static System.Collections.IEnumerator UpdateStormBounds(GameObject stormObj, Component windZone, Character character, float duration)
        {
            var windChillZoneType = windZone.GetType();
            var boundsField = windChillZoneType.GetField("windZoneBounds",
                BindingFlags.Public | BindingFlags.Instance);

            float elapsed = 0f;
            while (elapsed < duration && stormObj != null && windZone != null)
            {
                if (character != null && character.gameObject != null && boundsField != null)
                {
                    // Get current bounds size
                    Bounds currentBounds = (Bounds)boundsField.GetValue(windZone);
                    
                    // Update bounds to follow character
                    Bounds updatedBounds = new Bounds(character.Center, currentBounds.size);
                    boundsField.SetValue(windZone, updatedBounds);
                    
                    // Also update GameObject position
                    stormObj.transform.position = character.Center;
                }

                yield return new WaitForSeconds(0.5f); // Update every 0.5 seconds
                elapsed += 0.5f;
            }
        }

        /// <summary>
        /// Waits the delay in scaled time, so a paused game postpones it, then undoes the storm:
        /// DayNightManager factor back to 0, wind toggled off through RPCA_ToggleWind when the
        /// object has a PhotonView, windActive cleared, the object destroyed and the flag set
        /// through SetStormActive cleared. The catch clears that flag as well, so it is not left
        /// set when the teardown throws partway.
        /// </summary>
        private static System.Collections.IEnumerator CleanupStormAfterDelay(GameObject stormObj, Component windZone, float delay, StormType stormType)
        {
            yield return new WaitForSeconds(delay);

            try
            {
                // Reset intensity factors in DayNightManager
                SetDayNightManagerStormFactor(stormType, false);
                
                // Deactivate the wind zone using RPC
                var windChillZoneType = windZone.GetType();
                
                // Only call RPC if this is a networked object (has PhotonView)
                if (windZone.gameObject.GetComponent<PhotonView>() != null)
                {
                    var toggleMethod = windChillZoneType.GetMethod("RPCA_ToggleWind",
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    if (toggleMethod != null)
                    {
                        // Get current wind direction or use default
                        Vector3 windDir = Vector3.right;
                        var dirField = windChillZoneType.GetField("currentWindDirection",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (dirField != null)
                        {
                            // The zone's current direction is passed back rather than a new one;
                            // Vector3.right is used only when the field is missing, and the
                            // unboxing cast throws into the catch if the field is not a Vector3.
                            windDir = (Vector3)dirField.GetValue(windZone);
                        }
                        
                        // Call RPC to deactivate wind
                        toggleMethod.Invoke(windZone, new object[] { false, windDir, 0f });
                    }
                }
                
                // Also set windActive directly to make sure it's deactivated
                var windActiveField = windChillZoneType.GetField("windActive",
                    BindingFlags.Public | BindingFlags.Instance);
                if (windActiveField != null)
                {
                    // windActive is cleared even after the toggle method ran, so the zone ends
                    // inactive whether or not RPCA_ToggleWind was found or the object had a
                    // PhotonView.
                    windActiveField.SetValue(windZone, false);
                }

                // Destroy the storm object
                UnityEngine.Object.Destroy(stormObj);
                
                // Mark storm as inactive
                Delegates.Effects.Implementations.StormEffect.SetStormActive(false);
                
                // Object.Destroy removes the storm only on this client and takes effect after the
                // current frame's update loop.
                PriroTiaMod.Instance.Logger.LogInfo("Storm cleaned up");
            }
            catch (Exception ex)
            {
                Delegates.Effects.Implementations.StormEffect.SetStormActive(false); // Ensure flag is reset even on error
                PriroTiaMod.Instance.Logger.LogWarning($"Error cleaning up storm: {ex.Message}");
            }
        }

        /// <summary>
        /// Adds the game's StormVisual component to the storm object and fills its zone, part,
        /// stormType and intensity fields by reflection, plus a particle force field and a 50x wind
        /// particle multiplier for wind storms. part receives an empty ParticleSystem array.
        /// Returns the component, or null when the type is missing or any step throws; in the
        /// throwing case the component may already be attached to the object.
        /// </summary>
        private static Component SetupStormVisual(GameObject stormObj, Component windZone, StormType stormType)
        {
            Component stormVisualComponent = null;
            try
            {
                // Get the StormVisual type using reflection
                var stormVisualType = Type.GetType("StormVisual, Assembly-CSharp");
                // Here the assembly-qualified name is tried first and the bare name second; only
                // the qualified form can see a type in Assembly-CSharp from another assembly.
                if (stormVisualType == null)
                {
                    // Try alternative way to find the type
                    stormVisualType = Type.GetType("StormVisual");
                }

                if (stormVisualType == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("StormVisual type not found");
                    return null;
                }

                // Add the StormVisual component
                stormVisualComponent = stormObj.AddComponent(stormVisualType);

                // Set up the 'zone' field to reference our WindChillZone
                var zoneField = stormVisualType.GetField("zone", 
                    BindingFlags.NonPublic | BindingFlags.Instance);
                // zone is looked up as non-public only, so a public field of that name would not
                // be found and the visual would stay without its zone.
                if (zoneField != null)
                {
                    zoneField.SetValue(stormVisualComponent, windZone);
                    PriroTiaMod.Instance.Logger.LogInfo("Set StormVisual.zone field");
                }

                // The 'part' field is a ParticleSystem[] array; set it to an empty array
                var partField = stormVisualType.GetField("part", 
                    BindingFlags.Public | BindingFlags.Instance);
                if (partField != null)
                {
                    // The ParticleSystem type is resolved by name from
                    // UnityEngine.ParticleSystemModule; Array.CreateInstance with length 0
                    // produces an empty ParticleSystem[] of the exact element type the field
                    // expects, which a plain object[] would not be.
                    var particleSystemType = Type.GetType("UnityEngine.ParticleSystem, UnityEngine.ParticleSystemModule");
                    if (particleSystemType != null)
                    {
                        var particleArray = Array.CreateInstance(particleSystemType, 0);
                        partField.SetValue(stormVisualComponent, particleArray);
                        PriroTiaMod.Instance.Logger.LogInfo("Set StormVisual.part array to empty (no particle systems)");
                    }
                    else
                    {
                        partField.SetValue(stormVisualComponent, null);
                        PriroTiaMod.Instance.Logger.LogWarning("Could not create particle system array type, setting to null");
                    }
                }

                // Set the stormType field on StormVisual
                var stormVisualStormTypeField = stormVisualType.GetField("stormType",
                    BindingFlags.Public | BindingFlags.Instance);
                if (stormVisualStormTypeField != null)
                {
                    // Get the StormVisual.StormType enum
                    var stormTypeEnumType = Type.GetType("StormVisual+StormType, Assembly-CSharp");
                    if (stormTypeEnumType == null)
                    {
                        stormTypeEnumType = Type.GetType("StormVisual+StormType");
                    }

                    if (stormTypeEnumType != null)
                    {
                        // Convert our StormType to StormVisual.StormType
                        object visualStormType = Enum.Parse(stormTypeEnumType, stormType.ToString());
                        stormVisualStormTypeField.SetValue(stormVisualComponent, visualStormType);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set StormVisual.stormType to {stormType}");
                    }
                }

                // Set storm intensity factors - these make particles more visible when storm is strong
                var useWindChillZoneIntensityField = stormVisualType.GetField("useWindChillZoneIntensity",
                    BindingFlags.Public | BindingFlags.Instance);
                // The intensity fields are optional: each is set only when found, and a missing
                // one is skipped silently apart from the absent log line.
                if (useWindChillZoneIntensityField != null)
                {
                    useWindChillZoneIntensityField.SetValue(stormVisualComponent, true);
                    PriroTiaMod.Instance.Logger.LogInfo("Set StormVisual.useWindChillZoneIntensity to true");
                }

                var windchillZoneMultField = stormVisualType.GetField("windchillZoneMult",
                    BindingFlags.Public | BindingFlags.Instance);
                if (windchillZoneMultField != null)
                {
                    windchillZoneMultField.SetValue(stormVisualComponent, 1f);
                    PriroTiaMod.Instance.Logger.LogInfo("Set StormVisual.windchillZoneMult to 1f");
                }

                // Set wind factor - StormVisual uses this to modulate particle generation
                var windFactorField = stormVisualType.GetField("windFactor",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (windFactorField != null)
                {
                    windFactorField.SetValue(stormVisualComponent, 1.0f); // Set to maximum for visible storm
                    PriroTiaMod.Instance.Logger.LogInfo("Set StormVisual.windFactor to 1.0f");
                }

                // For wind storms, also set wind particle multiplier
                if (stormType == StormType.Wind)
                {
                    var windParticleMultField = stormVisualType.GetField("windParticleMult",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (windParticleMultField != null)
                    {
                        windParticleMultField.SetValue(stormVisualComponent, 50f); // Increase wind particle count
                        PriroTiaMod.Instance.Logger.LogInfo("Set StormVisual.windParticleMult to 50f");
                    }
                    
                    // For wind storms, also add a particle force field
                    var particleForceFieldField = stormVisualType.GetField("particleForceField",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (particleForceFieldField != null)
                    {
                        // ParticleSystemForceField is a Unity component from the particle module;
                        // the added component is stored in StormVisual's field, and rain and snow
                        // storms never get one.
                        var particleForceFieldType = Type.GetType("UnityEngine.ParticleSystemForceField, UnityEngine.ParticleSystemModule");
                        if (particleForceFieldType != null)
                        {
                            // Add a particle force field component to the storm object
                            Component forceFieldComp = stormObj.AddComponent(particleForceFieldType);
                            particleForceFieldField.SetValue(stormVisualComponent, forceFieldComp);
                            PriroTiaMod.Instance.Logger.LogInfo("Added particle force field for wind storm");
                        }
                        else
                        {
                            PriroTiaMod.Instance.Logger.LogWarning("Could not find particle force field type, setting to null");
                            particleForceFieldField.SetValue(stormVisualComponent, null);
                        }
                    }
                }

                PriroTiaMod.Instance.Logger.LogInfo("StormVisual component added and configured (note: particle systems needed for full visual effects)");
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error setting up StormVisual: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogWarning($"Stack trace: {ex.StackTrace}");
                return null;
            }
            return stormVisualComponent;
        }

        /// <summary>
        /// Writes a storm's wind factor onto the static DayNightManager.instance: intensity when
        /// activating, 0 when not. So (Rain, true, 1.5) sets rainstormWindFactor to 1.5 and (Rain,
        /// false) sets it back to 0. Snow writes snowstormWindFactor, Wind shares
        /// rainstormWindFactor with Rain, Unknown writes nothing, and a missing type, field or
        /// instance returns silently.
        /// </summary>
        private static void SetDayNightManagerStormFactor(StormType stormType, bool activate, float intensity = 1.0f)
        {
            try
            {
                var dayNightManagerType = Type.GetType("DayNightManager");
                if (dayNightManagerType == null)
                {
                    dayNightManagerType = Type.GetType("DayNightManager, Assembly-CSharp");
                }

                if (dayNightManagerType == null)
                {
                    return;
                }

                // instance must be a public static field; a property with that name would not be
                // found by GetField, and the method would return without change.
                var instanceField = dayNightManagerType.GetField("instance", 
                    BindingFlags.Public | BindingFlags.Static);
                if (instanceField == null)
                {
                    return;
                }

                var instance = instanceField.GetValue(null);
                if (instance == null)
                {
                    return;
                }

                // Deactivation writes 0 rather than any earlier value, so whatever factor the game
                // had set before the storm is not restored.
                float factor = activate ? intensity : 0f;

                // Set the appropriate factor based on storm type
                if (stormType == StormType.Rain)
                {
                    var rainFactorField = dayNightManagerType.GetField("rainstormWindFactor",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (rainFactorField != null)
                    {
                        rainFactorField.SetValue(instance, factor);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set DayNightManager.rainstormWindFactor to {factor}");
                    }
                }
                else if (stormType == StormType.Snow)
                {
                    var snowFactorField = dayNightManagerType.GetField("snowstormWindFactor",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (snowFactorField != null)
                    {
                        snowFactorField.SetValue(instance, factor);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set DayNightManager.snowstormWindFactor to {factor}");
                    }
                }
                else if (stormType == StormType.Wind)
                {
                    // Wind storms don't have a specific factor, so use the rain factor
                    var rainFactorField = dayNightManagerType.GetField("rainstormWindFactor",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (rainFactorField != null)
                    {
                        rainFactorField.SetValue(instance, factor);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set DayNightManager.rainstormWindFactor (for wind) to {factor}");
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error setting DayNightManager storm factor: {ex.Message}");
            }
        }

        /// <summary>
        /// Yields one frame, then starts KeepChasing as a separate coroutine on the mod instance
        /// and ends.
        /// </summary>
        private static System.Collections.IEnumerator StartChasingNextFrame(GameObject scoutmasterObj, Character target)
        {
            // Wait a frame for the Scoutmaster to be fully initialized
            yield return null;
            
            PriroTiaMod.Instance.StartCoroutine(KeepChasing(scoutmasterObj, target));
        }

        /// <summary>
        /// Finds the Scoutmaster component by type name and drives its private SetCurrentTarget:
        /// first with (null, 0) to clear any target, then, 0.1 seconds later, with (target, 30). A
        /// missing component or method logs a warning and ends the coroutine. An argument list that
        /// does not match the method's signature makes Invoke throw, which ends the coroutine with
        /// an error in Unity's log.
        /// </summary>
        private static System.Collections.IEnumerator KeepChasing(GameObject scoutmasterObj, Character target)
        {
            // GetComponent(string) looks the component up by its type name and returns null when
            // nothing on the object matches.
            var scoutmasterComp = scoutmasterObj.GetComponent("Scoutmaster");
            if (scoutmasterComp == null)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Scoutmaster component not found.");
                yield break;
            }
            
            // Get the SetCurrentTarget method
            var setTargetMethod = scoutmasterComp.GetType().GetMethod("SetCurrentTarget", 
                BindingFlags.NonPublic | BindingFlags.Instance);
            
            if (setTargetMethod == null)
            {
                PriroTiaMod.Instance.Logger.LogWarning("SetCurrentTarget method not found.");
                yield break;
            }
            
            // Clear the current target first
            setTargetMethod.Invoke(scoutmasterComp, new object[] { null, 0f });
            
            // The 0.1-second wait puts the reset and the new target on different frames, so the
            // new target is set only after the reset has been in effect for a moment.
            yield return new WaitForSeconds(0.1f);
            
            // Set the chase target with a 30 second chase time
            setTargetMethod.Invoke(scoutmasterComp, new object[] { target, 30f });
            
            yield return new WaitForSeconds(28f);
        }

        /// <summary>
        /// Gives a freshly spawned tornado a TornadoSpawner to initialise from: the first
        /// TornadoSpawner found in the scene, otherwise a temporary GameObject at the target's
        /// Center with its own PhotonView and a TornadoPoints child holding eight points. The
        /// spawner's ViewID is then sent to every client through the tornado's RPCA_InitTornado
        /// RPC. Exceptions are logged and swallowed, so the caller carries on either way.
        /// </summary>
        private static void InitializeTornado(GameObject tornadoObj, Character targetCharacter)
        {
            try
            {
                // Look for existing TornadoSpawner in the scene
                var tornadoSpawnerType = Type.GetType("TornadoSpawner, Assembly-CSharp");
                if (tornadoSpawnerType == null)
                {
                    tornadoSpawnerType = Type.GetType("TornadoSpawner");
                }
                
                GameObject tornadoSpawnerObj = null;
                
                // Try to find existing TornadoSpawner
                if (tornadoSpawnerType != null)
                {
                    // FindObjectsOfType(Type) returns only active objects in loaded scenes, in no
                    // guaranteed order; the first element's GameObject is used.
                    var spawners = UnityEngine.Object.FindObjectsOfType(tornadoSpawnerType);
                    if (spawners != null && spawners.Length > 0)
                    {
                        tornadoSpawnerObj = (spawners[0] as Component)?.gameObject;
                        if (tornadoSpawnerObj != null)
                        {
                            PriroTiaMod.Instance.Logger.LogInfo("Found existing TornadoSpawner, using it for initialization");
                        }
                    }
                }
                
                // If no existing spawner found, create a temporary one with the expected structure
                if (tornadoSpawnerObj == null)
                {
                    // Create a temporary GameObject for the TornadoSpawner
                    tornadoSpawnerObj = new GameObject($"TempTornadoSpawner_{Guid.NewGuid()}");
                    tornadoSpawnerObj.transform.position = targetCharacter.Center;
                    
                    // Add PhotonView for synchronization
                    var photonViewComp = tornadoSpawnerObj.AddComponent<PhotonView>();
                    // AllocateViewID gives the temporary spawner's view the ViewID that
                    // RPCA_InitTornado sends below; without it the view would have no assigned id
                    // to pass.
                    PhotonNetwork.AllocateViewID(photonViewComp);
                    photonViewComp.Synchronization = ViewSynchronization.UnreliableOnChange;
                    
                    // Create TornadoPoints child
                    var tornadoPointsObj = new GameObject("TornadoPoints");
                    tornadoPointsObj.transform.SetParent(tornadoSpawnerObj.transform);
                    tornadoPointsObj.transform.localPosition = Vector3.zero;
                    
                    // Create 8 points in a circle
                    for (int i = 0; i < 8; i++)
                    {
                        // The eight points sit 45 degrees apart on a 20-unit ring around the
                        // spawner, in local space. Example: i = 1 gives 45 degrees, about (14.14,
                        // 0, 14.14); i = 2 gives 90 degrees, (0, 0, 20); i = 4 gives (-20, 0, 0).
                        float angle = (360f / 8) * i * Mathf.Deg2Rad;
                        float radius = 20f; // Reasonable radius for points
                        Vector3 pointPos = new Vector3(
                            Mathf.Cos(angle) * radius,
                            0f,
                            Mathf.Sin(angle) * radius
                        );
                        
                        GameObject pointObj = new GameObject($"Point_{i}");
                        pointObj.transform.SetParent(tornadoPointsObj.transform);
                        pointObj.transform.localPosition = pointPos;
                    }
                    
                    // Schedule cleanup of temporary spawner after tornado lifetime
                    PriroTiaMod.Instance.StartCoroutine(CleanupTornadoSpawner(tornadoSpawnerObj, 35f)); // Slightly longer than tornado lifetime
                    // The temporary spawner is destroyed 35 seconds after it is created, 5 seconds
                    // after the tornado's own 30-second cleanup is due.
                    PriroTiaMod.Instance.Logger.LogInfo("Created temporary TornadoSpawner with TornadoPoints");
                }
                
                // Now initialize the tornado with the spawner's ViewID
                var spawnerPhotonView = tornadoSpawnerObj.GetComponent<PhotonView>();
                var tornadoPhotonView = tornadoObj.GetComponent<PhotonView>();
                
                // Both views are required: the RPC is sent through the tornado's view to every
                // client, the host included, with the spawner's ViewID as its only argument.
                if (spawnerPhotonView != null && tornadoPhotonView != null)
                {
                    // Call RPCA_InitTornado on the Tornado with the TornadoSpawner's ViewID
                    tornadoPhotonView.RPC("RPCA_InitTornado", RpcTarget.All, 
                        new object[] { spawnerPhotonView.ViewID });
                    
                    PriroTiaMod.Instance.Logger.LogInfo($"Initialized tornado with TornadoSpawner ViewID: {spawnerPhotonView.ViewID}");
                }
                else
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Could not find PhotonView on tornado or spawner, tornado may not work correctly");
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error initializing tornado: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Destroys the spawner object after the delay, in scaled time and only on this client; an
        /// object already destroyed compares equal to null and is skipped.
        /// </summary>
        private static System.Collections.IEnumerator CleanupTornadoSpawner(GameObject spawnerObj, float delay)
        {
            yield return new WaitForSeconds(delay);
            
            if (spawnerObj != null)
            {
                UnityEngine.Object.Destroy(spawnerObj);
                PriroTiaMod.Instance.Logger.LogInfo("Cleaned up temporary TornadoSpawner");
            }
        }

        /// <summary>
        /// Counts scaled frame time until the duration passes or the tornado disappears, then
        /// removes it if it still exists. Example: at 60 frames per second and time scale 1, about
        /// 1800 frames pass before a 30-second tornado is removed, while a time scale of 0 stops
        /// the count. A tornado destroyed elsewhere ends the loop early and is left alone.
        /// </summary>
        private static System.Collections.IEnumerator CleanupTornadoAfterDuration(GameObject tornadoObj, float duration)
        {
            // Wait for the specified duration
            float elapsedTime = 0f;
            while (elapsedTime < duration && tornadoObj != null)
            {
                elapsedTime += Time.deltaTime;
                yield return null; // Wait one frame
            }

            // Destroy the tornado if it still exists after the duration
            if (tornadoObj != null)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"Tornado duration expired, destroying tornado (synchronized)");
                
                // Try to destroy using Photon networking if available
                var photonView = tornadoObj.GetComponent<PhotonView>();
                // PhotonNetwork.Destroy removes a networked object on every client, and as master
                // client the host may destroy room objects such as this tornado; an object without
                // a PhotonView is only destroyed locally.
                if (photonView != null)
                {
                    // Destroy the networked object - this will synchronize removal across all clients
                    PhotonNetwork.Destroy(tornadoObj);
                }
                else
                {
                    // If no PhotonView, fall back to regular Unity Destroy
                    UnityEngine.Object.Destroy(tornadoObj);
                }
            }
        }
    }
}

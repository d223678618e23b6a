/*
 * Carries effect and spawn traffic between clients and the host of a multiplayer session. It packs
 * a JSON envelope of the form {type, data} into the game's relay packet, whose type and body
 * property are found and filled through reflection. Clients send requests through the network
 * manager's SendNoCallback; the host runs the requested effect, then broadcasts responses,
 * notifications, bind state and scale changes through the room's SendToAllPlayers.
 * ProcessRelayPacket is the one entry point for incoming packets: it filters, dispatches on the
 * type field, and gates each kind by role. A time-pruned ProcessedRequests table drops repeats,
 * and a per-actor table keeps pre-effect scales for restoring.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;
using BepInEx.Logging;
using Mimic;
using Mimic.Actors;
using UnityEngine;
using ReluProtocol;
using Mirage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ConnectorLib.JSON;

namespace PriroTia.Network
{
    /// <summary>
    /// PriroTia network communication handler
    /// Handles message sending and receiving using JSON serialization
    /// </summary>
    public static partial class PriroTiaNetworkHandler
    {
        /// <summary>
        /// Marker substring that ProcessRelayPacket looks for before any JSON parsing, so a relay
        /// body without it is rejected cheaply. Every type literal in this class begins with these
        /// three characters, but the literals are written out in full rather than built from this
        /// constant, so changing the marker also means changing each CC_ string in the senders and
        /// the dispatcher.
        /// </summary>
        private const string PRIROTIA_PREFIX = "CC_";

        // Client can receive the same relay packet multiple times depending on relay/replication behavior.
        // To keep spawn behavior deterministic (exactly one spawn attempt per request per host), we only
        // process each unique RequestId once on the host.
        private static readonly ConcurrentDictionary<int, DateTime> ProcessedRequests = new ConcurrentDictionary<int, DateTime>();
        /// <summary>
        /// Minimum age in seconds before a dedup entry can be pruned. Sweeps run at most once every
        /// five seconds and only after a new key is accepted, so an entry lives at least this long,
        /// and longer when traffic is quiet. A repeated packet that arrives after its entry has
        /// been pruned is processed as new.
        /// </summary>
        private const double ProcessedRequestCleanupSeconds = 10;
        /// <summary>
        /// Time of the last sweep. It starts at MinValue, so the first accepted packet always
        /// passes the five-second check and triggers a sweep. It is read and written only while
        /// CleanupLock is held.
        /// </summary>
        private static DateTime LastCleanupTime = DateTime.MinValue;
        /// <summary>
        /// Guards only the decision of whether to sweep, so concurrent callers agree on a single
        /// sweeper for each five-second window. The sweep itself runs outside the lock, against the
        /// concurrent dictionary.
        /// </summary>
        private static readonly object CleanupLock = new object();
        
        // Storage: Original scale stored per ActorID for reset when effect inactive
        private static readonly System.Collections.Generic.Dictionary<int, Vector3> OriginalScaleByActorID = new System.Collections.Generic.Dictionary<int, Vector3>();

        // Keep the first known original scale for an actor.
        public static void StoreOriginalScaleForActor(int actorID, Vector3 scale)
        {
            // First write wins. Once an actor has an entry, later calls are ignored, so a scale
            // captured while a size effect is already active cannot replace the real original. The
            // entry stays until ClearStoredOriginalScale, or a removal message in
            // ProcessScaleChange, drops it.
            if (!OriginalScaleByActorID.ContainsKey(actorID))
            {
                OriginalScaleByActorID[actorID] = scale;
            }
        }

        /// <summary>
        /// Reads the same table that ProcessScaleChange fills, so callers see scales recorded by
        /// either path. It returns false and a default Vector3 when the actor has no entry.
        /// </summary>
        public static bool TryGetStoredOriginalScale(int actorID, out Vector3 scale)
        {
            return OriginalScaleByActorID.TryGetValue(actorID, out scale);
        }

        /// <summary>
        /// Forgets the actor's stored scale. A later Store call or scale change then records
        /// whatever scale the actor has at that moment. Removing an absent key does nothing.
        /// </summary>
        public static void ClearStoredOriginalScale(int actorID)
        {
            OriginalScaleByActorID.Remove(actorID);
        }

        /// <summary>
        /// Send spawn request (Client -> Host)
        /// </summary>
        public static void SendSpawnRequest(PriroTiaSpawnReq request)
        {
            // Client-to-host path. It builds a relay packet whose body is
            // {"type":"CC_SpawnReq","data":request} and hands it to the network manager. Any
            // missing piece (manager, packet type, instance, body property or send method) ends
            // the call without sending, and exceptions are swallowed. The caller therefore gets no
            // signal that nothing went out.
            try
            {
                // The manager is fetched on each call instead of cached, so a send made after a
                // reconnect uses whatever manager is current.
                NetworkManagerV2 networkManager = GameHelpers.GetNetworkManager();
                // No manager means there is no session connection to send through; the request is
                // simply dropped.
                if (networkManager == null)
                {
                    return;
                }

                // Get RelayPacket type
                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                // Type.GetType with an assembly-qualified name returns null instead of throwing
                // when the game assembly lacks the type, and this check turns that into a silent
                // return.
                if (relayPacketType == null)
                {
                    return;
                }

                // Create RelayPacket instance (constructor uses default value)
                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                // Set message content using JSON
                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                // The envelope holds exactly the two fields ProcessRelayPacket reads: type selects
                // the handler, and data is written as a nested JSON object that the receiver
                // parses back into PriroTiaSpawnReq.
                var packet = new
                {
                    type = "CC_SpawnReq",
                    data = request
                };

                // The whole envelope, including the request, becomes one JSON string stored as the
                // relay body. No other field of the relay packet is set, so the remaining fields
                // keep their constructor defaults.
                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                // Use SendNoCallback method to send message
                var networkManagerType = networkManager.GetType();
                // SendNoCallback is looked up by name on the runtime type of the manager. If
                // several public overloads shared that name, GetMethod would throw
                // AmbiguousMatchException, and the catch below would swallow it.
                var sendNoCallbackMethod = networkManagerType.GetMethod("SendNoCallback", 
                    BindingFlags.Public | BindingFlags.Instance);
                
                if (sendNoCallbackMethod != null)
                {
                    // The packet is the only argument. The host side handles this envelope in the
                    // CC_SpawnReq branch of ProcessRelayPacket, which deduplicates by RequestId
                    // before spawning.
                    sendNoCallbackMethod.Invoke(networkManager, new object[] { relayPacket });
                }
            }
            catch (Exception ex)
            {
                // Keep this silent in normal operation
            }
        }

        /// <summary>
        /// Send effect request (Client -> Host)
        /// </summary>
        public static void SendEffectRequest(PriroTiaEffectReq request)
        {
            // Same construction as SendSpawnRequest but with type CC_EffectReq. The host handles
            // it in the CC_EffectReq branch of ProcessRelayPacket, which deduplicates on RequestId
            // plus EffectCode and then runs ProcessEffectRequestOnHost.
            try
            {
                NetworkManagerV2 networkManager = GameHelpers.GetNetworkManager();
                if (networkManager == null)
                {
                    return;
                }

                // Get RelayPacket type
                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                if (relayPacketType == null)
                {
                    return;
                }

                // Create RelayPacket instance (constructor uses default value)
                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                // Set message content using JSON
                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                // The data object is PriroTiaEffectReq. It carries the serialized EffectRequest as
                // text in EffectRequestJson, along with the requester's actor ID and voice UID,
                // which the host later puts into the forwarded requester context.
                var packet = new
                {
                    type = "CC_EffectReq",
                    data = request
                };

                // The nested EffectRequestJson stays a string inside this JSON, so the host parses
                // twice: once for the envelope, then once more for the inner effect request.
                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                // Use SendNoCallback method to send message
                var networkManagerType = networkManager.GetType();
                var sendNoCallbackMethod = networkManagerType.GetMethod("SendNoCallback", 
                    BindingFlags.Public | BindingFlags.Instance);
                
                if (sendNoCallbackMethod != null)
                {
                    sendNoCallbackMethod.Invoke(networkManager, new object[] { relayPacket });
                }
            }
            catch (Exception ex)
            {
                // Keep this silent in normal operation
            }
        }

        /// <summary>
        /// Send effect response (Host -> All Clients)
        /// </summary>
        public static void SendEffectResponse(PriroTiaEffectRes response)
        {
            // Host-to-all path for the result of a forwarded effect. The packet is built on any
            // peer, but only the host sends it. On a client this method does the reflection work
            // and then returns without sending anything.
            try
            {
                NetworkManagerV2 networkManager = GameHelpers.GetNetworkManager();
                if (networkManager == null)
                {
                    return;
                }

                // Get RelayPacket type
                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                if (relayPacketType == null)
                {
                    return;
                }

                // Create RelayPacket instance (constructor uses default value)
                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                // Set message content using JSON
                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                // Clients read this envelope in the CC_EffectRes branch, where it is deduplicated
                // by a negated RequestId hash and passed to ClientHostCommunication.
                var packet = new
                {
                    type = "CC_EffectRes",
                    data = response
                };

                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                // Only the host broadcasts to all players
                if (GameHelpers.IsHost())
                {
                    // A room is required because the broadcast goes through the room. This differs
                    // from the client senders, which go through the network manager.
                    IVroom currentRoom = GameHelpers.GetCurrentRoom();
                    if (currentRoom != null)
                    {
                        // The SendToAllPlayers overload taking (IMsg, VActor) is selected by its
                        // exact parameter types, so any other overloads with that name are not
                        // picked.
                        var sendMethod = typeof(IVroom).GetMethod("SendToAllPlayers", 
                            BindingFlags.Public | BindingFlags.Instance, null, 
                            new Type[] { typeof(IMsg), typeof(VActor) }, null);
                        if (sendMethod != null)
                        {
                            // The VActor argument is null. The response is not addressed to the
                            // requester; every client gets it, and each one passes fresh
                            // responses, with their RequestId, on to ClientHostCommunication.
                            sendMethod.Invoke(currentRoom, new object[] { relayPacket, null });
                            
                            // Log success for debugging
                            if (response.Success)
                            {
                                // Only successes are logged. A failure response is broadcast the
                                // same way but produces no log line here.
                                PriroTiaMod.Instance.Logger.Msg($"Effect response {response.RequestId}: Success");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Keep this silent in normal operation
            }
        }

        /// <summary>
        /// Send spawn response (Host -> All Clients)
        /// </summary>
        public static void SendSpawnResponse(PriroTiaSpawnRes response)
        {
            // Mirror of SendEffectResponse for spawn results, using type CC_SpawnRes. Clients
            // route the result to ClientHostCommunication.HandleSpawnResponse. Nothing is sent
            // unless this peer is the host.
            try
            {
                NetworkManagerV2 networkManager = GameHelpers.GetNetworkManager();
                if (networkManager == null)
                {
                    return;
                }

                // Get RelayPacket type
                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                if (relayPacketType == null)
                {
                    return;
                }

                // Create RelayPacket instance (constructor uses default value)
                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                // Set message content using JSON
                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                // The data object is PriroTiaSpawnRes. Receivers read its RequestId,
                // EffectRequestId, EffectCode, Success and ErrorMessage.
                var packet = new
                {
                    type = "CC_SpawnRes",
                    data = response
                };

                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                // Only the host broadcasts to all players
                if (GameHelpers.IsHost())
                {
                    IVroom currentRoom = GameHelpers.GetCurrentRoom();
                    if (currentRoom != null)
                    {
                        var sendMethod = typeof(IVroom).GetMethod("SendToAllPlayers", 
                            BindingFlags.Public | BindingFlags.Instance, null, 
                            new Type[] { typeof(IMsg), typeof(VActor) }, null);
                        if (sendMethod != null)
                        {
                            sendMethod.Invoke(currentRoom, new object[] { relayPacket, null });
                            
                            // Log success for debugging
                            if (response.Success)
                            {
                                PriroTiaMod.Instance.Logger.Msg($"Spawn response {response.RequestId}: Success");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Keep this silent in normal operation
            }
        }

        /// <summary>
        /// Process received relay packet
        /// </summary>
        public static void ProcessRelayPacket(IMsg msg)
        {
            // Single dispatcher for incoming relay messages. It confirms the message is a
            // RelayPacket, reads its JSON body, rejects bodies without the marker, parses the
            // envelope and branches on type. Each branch parses data again into its own class.
            // Request branches run only on the host and response branches only on clients, while
            // notifications, bind state and scale changes are handled on any peer. Exceptions are
            // logged, not rethrown.
            try
            {
                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                // IsInstanceOfType returns false for a null message as well, so null and every
                // other message kind leave here without further work.
                if (relayPacketType == null || !relayPacketType.IsInstanceOfType(msg))
                {
                    return;
                }

                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                // The as cast yields null for a non-string value, which the next check treats the
                // same as an empty body.
                string jsonString = relayBodyJsonProperty.GetValue(msg) as string;
                // Contains looks for the marker anywhere in the text, not just in the type field,
                // so this is only a cheap prefilter. For example, {"type":"Other","note":"CC_"}
                // passes here and then matches no branch.
                if (string.IsNullOrEmpty(jsonString) || !jsonString.Contains(PRIROTIA_PREFIX))
                {
                    return;
                }

                // Deserialize JSON message
                var packet = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
                // A body that parses but has no type key is dropped. A body that is not a JSON
                // object makes DeserializeObject throw; the catch at the end logs that.
                if (packet == null || !packet.ContainsKey("type"))
                {
                    return;
                }

                // Newtonsoft returns a JSON string value as a string, so ToString gives the bare
                // name, such as CC_SpawnReq, for comparison below.
                string messageType = packet["type"].ToString();

                if (messageType == "CC_SpawnReq")
                {
                    // Host processes spawn request
                    if (GameHelpers.IsHost() && packet.ContainsKey("data") && packet["data"] != null)
                    {
                        // After the first parse, data is held as a JObject. ToString renders it
                        // back to JSON text so it can be read into the typed request class. Fields
                        // absent from data keep their default values.
                        var request = JsonConvert.DeserializeObject<PriroTiaSpawnReq>(packet["data"].ToString());
                        if (request != null)
                        {
                            // Deduplicate by RequestId.
                            DateTime now = DateTime.Now;
                            // The spawn key is the hash of RequestId alone, so two spawn requests
                            // with the same RequestId count as one for as long as the entry lives.
                            int key = request.RequestId.GetHashCode();
                            // TryAdd succeeds for exactly one caller per key, even when the same
                            // packet is delivered twice at once. Only that caller logs and spawns.
                            if (ProcessedRequests.TryAdd(key, now))
                            {
                                // Sweeps are triggered only after a new key is added, so a stream
                                // made up purely of duplicates never prunes the table.
                                TryCleanupOldEntries(now);

                                PriroTiaMod.Instance.Logger.Msg($"[Host] Received spawn request: EffectCode={request.EffectCode}, SpawnType={request.SpawnType}, ItemId={request.ItemId}, MonsterId={request.MonsterId}, Position=({request.PositionX}, {request.PositionY}, {request.PositionZ})");
                                ProcessSpawnRequestOnHost(request);
                            }
                            // else: duplicate packet (ignore silently)
                        }
                    }
                }
                else if (messageType == "CC_EffectReq")
                {
                    // Host processes effect request
                    if (GameHelpers.IsHost() && packet.ContainsKey("data") && packet["data"] != null)
                    {
                        var request = JsonConvert.DeserializeObject<PriroTiaEffectReq>(packet["data"].ToString());
                        if (request != null)
                        {
                            // Deduplicate by RequestId.
                            DateTime now = DateTime.Now;
                            // The effect key joins RequestId and EffectCode before hashing. For a
                            // RequestId whose text is 7 and the code giant, the hash is taken of
                            // "7|giant". One RequestId can therefore carry several different
                            // effect codes, and each one runs once.
                            int key = (request.RequestId + "|" + request.EffectCode).GetHashCode();
                            if (ProcessedRequests.TryAdd(key, now))
                            {
                                TryCleanupOldEntries(now);

                                ProcessEffectRequestOnHost(request);
                            }
                            // else: duplicate packet (ignore silently)
                        }
                    }
                }
                else if (messageType == "CC_SpawnRes")
                {
                    // Client processes spawn response
                    if (!GameHelpers.IsHost() && packet.ContainsKey("data") && packet["data"] != null)
                    {
                        var response = JsonConvert.DeserializeObject<PriroTiaSpawnRes>(packet["data"].ToString());
                        if (response != null)
                        {
                            // Deduplicate response messages (they are also relayed back to clients)
                            int responseKey = checked(0 - response.RequestId.GetHashCode());
                            DateTime now = DateTime.Now;
                            if (ProcessedRequests.TryAdd(responseKey, now))
                            {
                                TryCleanupOldEntries(now);

                                PriroTiaMod.Instance.Logger.Msg($"Client received spawn response RequestId={response.RequestId}, EffectRequestId={response.EffectRequestId}, Success={response.Success}, ErrorMessage={response.ErrorMessage}");
                                // This is where a client learns the outcome of a spawn. Both ids
                                // and the effect code are passed on, along with the success flag
                                // and error text.
                                ClientHostCommunication.HandleSpawnResponse(response.RequestId, response.EffectRequestId, response.EffectCode, response.Success, response.ErrorMessage);
                            }
                        }
                    }
                }
                else if (messageType == "CC_EffectRes")
                {
                    // Client processes effect response
                    if (!GameHelpers.IsHost() && packet.ContainsKey("data") && packet["data"] != null)
                    {
                        var response = JsonConvert.DeserializeObject<PriroTiaEffectRes>(packet["data"].ToString());
                        if (response != null)
                        {
                            // Deduplicate response messages (they are also relayed back to clients)
                            int responseKey = checked(0 - response.RequestId.GetHashCode());
                            DateTime now = DateTime.Now;
                            if (ProcessedRequests.TryAdd(responseKey, now))
                            {
                                TryCleanupOldEntries(now);

                                PriroTiaMod.Instance.Logger.Msg($"Client received effect response RequestId={response.RequestId}, EffectRequestId={response.EffectRequestId}, Success={response.Success}, ErrorMessage={response.ErrorMessage}");
                                ClientHostCommunication.HandleEffectResponse(response.RequestId, response.EffectRequestId, response.EffectCode, response.Success, response.ErrorMessage);
                            }
                        }
                    }
                }
                else if (messageType == "CC_EffectNotification")
                {
                    // Client processes effect notification
                    if (packet.ContainsKey("data") && packet["data"] != null)
                    {
                        // There is no role check: host and clients both accept notifications, and
                        // ProcessEffectNotification then filters by the target actor.
                        var notification = JsonConvert.DeserializeObject<PriroTiaEffectNotification>(packet["data"].ToString());
                        if (notification != null)
                        {
                            // Notifications are not deduplicated, so a notification delivered
                            // twice is shown twice.
                            ProcessEffectNotification(notification);
                        }
                    }
                }
                else if (messageType == "CC_BindState")
                {
                    // Bind state is accepted on any peer without deduplication. ProcessBindState
                    // applies it only to the local player it targets.
                    if (packet.ContainsKey("data") && packet["data"] != null)
                    {
                        var bindState = JsonConvert.DeserializeObject<PriroTiaBindState>(packet["data"].ToString());
                        if (bindState != null)
                        {
                            ProcessBindState(bindState);
                        }
                    }
                }
                else if (messageType == "CC_ScaleChangeReq")
                {
                    // Host processes scale change request from client
                    if (GameHelpers.IsHost() && packet.ContainsKey("data") && packet["data"] != null)
                    {
                        // Only the host turns a client's scale request into a broadcast. A client
                        // receiving this type ignores it.
                        var scaleChange = JsonConvert.DeserializeObject<PriroTiaScaleChange>(packet["data"].ToString());
                        if (scaleChange != null)
                        {
                            // The host does not rescale anything here. It rebroadcasts the values
                            // unchanged as CC_ScaleChange, so peers that receive the broadcast
                            // apply them through ProcessScaleChange.
                            SendScaleChangeToAllPlayers(scaleChange.ActorID, scaleChange.ScaleMultiplier, scaleChange.IsRemoval, PriroTiaMod.Instance?.Logger);
                        }
                    }
                }
                else if (messageType == "CC_ScaleChange")
                {
                    // Client processes scale change from host
                    if (packet.ContainsKey("data") && packet["data"] != null)
                    {
                        var scaleChange = JsonConvert.DeserializeObject<PriroTiaScaleChange>(packet["data"].ToString());
                        if (scaleChange != null)
                        {
                            ProcessScaleChange(scaleChange);
                        }
                    }
                }
                else if (messageType == "CC_UnfreezeAI")
                {
                    // Host processes unfreeze AI request from client (e.g. client left dungeon scene)
                    if (GameHelpers.IsHost())
                    {
                        // This message carries no data. The host lifts the monster AI freeze
                        // through the executor whichever client sent it.
                        PriroTia.Delegates.Effects.EffectExecutor.ExecuteFreezeMonsterAIUnfreeze(PriroTiaMod.Instance?.Logger);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the send methods, the dispatcher logs its failures. Both the instance and
                // the logger are null-checked, so the error path does not throw when either one is
                // missing.
                PriroTiaMod.Instance?.Logger?.Error($"ProcessRelayPacket error: {ex}");
            }
        }

        /// <summary>
        /// Host processes effect request
        /// </summary>
        private static void ProcessEffectRequestOnHost(PriroTiaEffectReq request)
        {
            // Runs a forwarded effect on the host. Every path past the host check answers with
            // exactly one PriroTiaEffectRes broadcast. The method parses EffectRequestJson, sets
            // the requester context, picks an executor by EffectCode, then broadcasts the success
            // flag and message. A null parse or any exception produces a failure response instead.
            try
            {
                // Verify we are host
                if (!GameHelpers.IsHost())
                {
                    return;
                }

                // Deserialize EffectRequest
                EffectRequest effectRequest = JsonConvert.DeserializeObject<EffectRequest>(request.EffectRequestJson);
                // JSON text of null yields a null request without throwing. That case is reported
                // with a fixed error message before any context is set or any executor runs.
                if (effectRequest == null)
                {
                    SendEffectResponse(new PriroTiaEffectRes
                    {
                        RequestId = request.RequestId,
                        EffectRequestId = request.EffectRequestId,
                        EffectCode = request.EffectCode,
                        Success = false,
                        ErrorMessage = "Failed to deserialize EffectRequest"
                    });
                    return;
                }

                // Get logger instance
                ManualLogSource logger = PriroTiaMod.Instance?.Logger;

                // Forward requester identity context so host-side handlers can resolve requester-local effects.
                GameHelpers.SetCurrentForwardedRequesterContext(request.RequesterActorId, request.RequesterVoiceUID);
                // Also stamps the requester identity onto the EffectRequest object itself.
                // Executors that read identity from the request, rather than from the context,
                // then see the same requester.
                GameHelpers.SetRequesterIdentityOnRequest(effectRequest, request.RequesterActorId, request.RequesterVoiceUID);

                // Execute effect directly
                EffectResponse effectResponse;
                // Argument logging has its own try, so a malformed arguments payload only changes
                // the log line and never stops the effect from running.
                try
                {
                    // Log arguments if available
                    JToken argsToken = GameHelpers.GetArgumentsFromRequest(effectRequest);
                    if (argsToken != null)
                    {
                        logger?.Msg($"[Host] ProcessEffectRequestOnHost: EffectCode={request.EffectCode}, RequestCode={effectRequest.code}, Arguments={JsonConvert.SerializeObject(argsToken)}");
                    }
                    else
                    {
                        logger?.Msg($"[Host] ProcessEffectRequestOnHost: EffectCode={request.EffectCode}, RequestCode={effectRequest.code}, Arguments not found");
                    }
                }
                catch (Exception ex)
                {
                    logger?.Msg($"[Host] ProcessEffectRequestOnHost: EffectCode={request.EffectCode}, RequestCode={effectRequest.code}, Error logging arguments: {ex.Message}");
                }

                // Call the appropriate ExecuteXXX method based on effect code
                switch (request.EffectCode)
                {
                    // Codes match either an exact name or a prefix ending in an underscore. For
                    // example, damagePlayer_3 and hurtPlayer_x both reach ExecuteDamagePlayer.
                    // These cases do not parse the suffix; only the request and logger are passed
                    // on.
                    case "damage":
                    case "damagePlayer":
                    case string code when code.StartsWith("damagePlayer_") || code.StartsWith("hurtPlayer_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteDamagePlayer(effectRequest, logger);
                        break;
                    case "heal":
                    case "healPlayer":
                    case string code when code.StartsWith("healPlayer_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteHealPlayer(effectRequest, logger);
                        break;
                    case "addCurrency":
                        // Currency amounts are fixed at each call site, 100 for add and -50 for
                        // remove. Request arguments are not read for these two codes here.
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteAddCurrency(effectRequest, logger, 100);
                        break;
                    case "removeCurrency":
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteRemoveCurrency(effectRequest, logger, -50);
                        break;
                    case "speedBoost":
                    case "speedBoostPlayer":
                    case string code when code.StartsWith("speedBoostPlayer_"):
                        // Speed changes pass null for the two object parameters and discard both
                        // out values, so the host keeps nothing that the executor reports through
                        // them. The multiplier passed is 1.5 for boost and 0.5 for slow.
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSpeedBoost(effectRequest, null, null, out _, out _, logger, 1.5f);
                        break;
                    case "speedBoostRemove":
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSpeedBoostRemove(effectRequest, logger);
                        break;
                    case "slowDown":
                    case "slowDownPlayer":
                    case string code when code.StartsWith("slowDownPlayer_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSlowDown(effectRequest, null, null, out _, out _, logger, 0.5f);
                        break;
                    case "slowDownRemove":
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSlowDownRemove(effectRequest, logger);
                        break;
                    case "spawnRandomItem":
                        // Passes 1 as the third argument, which is the same value the spawnItem_
                        // case falls back to when no number can be read.
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSpawnRandomItem(effectRequest, logger, 1);
                        break;
                    case string code when code.StartsWith("spawnItem_"):
                        {
                            // spawnItem_xxx format: extract ItemId using string split
                            int? itemId = ExtractItemIdFromEffectCode(request.EffectCode);
                            effectResponse = itemId.HasValue
                                ? global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSpawnRandomItem(effectRequest, logger, itemId.Value)
                                : global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSpawnRandomItem(effectRequest, logger, 1);
                        }
                        break;
                    case "spawnMonster":
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSpawnMonster(effectRequest, logger, 1);
                        break;
                    case string code when code.StartsWith("spawnMonster_"):
                        {
                            // spawnMonster_xxx format: extract MonsterId using string split
                            int? monsterId = ExtractMonsterIdFromEffectCode(request.EffectCode);
                            effectResponse = monsterId.HasValue
                                ? global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSpawnMonster(effectRequest, logger, monsterId.Value)
                                : global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSpawnMonster(effectRequest, logger, 1);
                        }
                        break;
                    case "bind":
                    {
                        // The default of 5.0 is used when the arguments are not an object, lack
                        // duration, or hold a value that does not parse as a float. float.TryParse
                        // uses the current culture. For example, {"duration":"2.5"} gives 2.5
                        // under a culture with a dot decimal separator.
                        float duration = 5.0f;
                        var argsObj = GameHelpers.GetArgumentsFromRequest(effectRequest) as Newtonsoft.Json.Linq.JObject;
                        if (argsObj != null && argsObj["duration"] != null && float.TryParse(argsObj["duration"].ToString(), out float parsedDuration))
                        {
                            duration = parsedDuration;
                        }
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteBind(effectRequest, duration, logger);
                        break;
                    }
                    // Only the exact bind code reaches ExecuteBind. A code like bind_x matches
                    // neither bind case and falls through to default.
                    case string code when code == "bindRemove" || code.StartsWith("bindRemove_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteBindRemove(effectRequest, logger);
                        break;
                    case "giant":
                    // giantRemove_ codes do not start with giant_, so they skip this case and
                    // reach the giantRemove case below. The same holds for small and smallRemove.
                    case string code when code.StartsWith("giant_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteGiant(effectRequest, logger);
                        break;
                    case "small":
                    case string code when code.StartsWith("small_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSmall(effectRequest, logger);
                        break;
                    case string code when code == "giantRemove" || code.StartsWith("giantRemove_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteGiantRemove(effectRequest, logger);
                        break;
                    case string code when code == "smallRemove" || code.StartsWith("smallRemove_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteSmallRemove(effectRequest, logger);
                        break;
                    case "pollutionNaturalRecovery":
                    case "recoverPollution":
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecutePollutionNaturalRecovery(effectRequest, logger);
                        break;
                    case "fullHeal":
                    case "fullHealPlayer":
                    case string code when code.StartsWith("fullHealPlayer_"):
                        // Full-heal codes go to ExecuteHpNaturalRecovery, not to
                        // ExecuteHealPlayer.
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteHpNaturalRecovery(effectRequest, logger);
                        break;
                    case "teleportToPlayer":
                    case "teleportPlayerToPlayer":
                    case string code when code.StartsWith("teleportPlayerToPlayer_"):
                        {
                            // Teleport is the only case that builds an effect object instead of
                            // calling a static executor. A new instance is created for each
                            // request, with the mod instance and null, and Start returns the
                            // response.
                            var teleportEffect = new global::PriroTia.Delegates.Effects.Implementations.TeleportToPlayer(PriroTiaMod.Instance, null);
                            effectResponse = teleportEffect.Start(effectRequest);
                        }
                        break;
                    case "freezeMonsterAI":
                        // The unfreeze counterpart is not in this switch; it comes through the
                        // CC_UnfreezeAI message, which calls ExecuteFreezeMonsterAIUnfreeze.
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteFreezeMonsterAI(effectRequest, false, logger);
                        break;
                    case "addPollution":
                    {
                        // Defaults to 500 when amount is missing or is not an int. For example,
                        // {"amount":"1200"} gives 1200, while {"amount":"12.5"} fails int parsing
                        // and keeps 500.
                        int pollutionAmount = 500;
                        var argsObj = GameHelpers.GetArgumentsFromRequest(effectRequest) as Newtonsoft.Json.Linq.JObject;
                        if (argsObj != null && argsObj["amount"] != null && int.TryParse(argsObj["amount"].ToString(), out int parsedAmount))
                        {
                            pollutionAmount = parsedAmount;
                        }
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteAddPollution(effectRequest, pollutionAmount, logger);
                        break;
                    }
                    case "adjustDungeonDuration":
                    {
                        // Parsed as a long with a default of 60. A negative value such as -30
                        // parses fine and is passed unchanged, so its meaning is left to the
                        // executor.
                        long seconds = 60;
                        var argsObj = GameHelpers.GetArgumentsFromRequest(effectRequest) as Newtonsoft.Json.Linq.JObject;
                        if (argsObj != null && argsObj["seconds"] != null && long.TryParse(argsObj["seconds"].ToString(), out long parsedSeconds))
                        {
                            seconds = parsedSeconds;
                        }
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteAdjustDungeonDuration(effectRequest, seconds, logger);
                        break;
                    }
                    case "resetDungeonElapsedTime":
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteResetDungeonElapsedTime(effectRequest, logger);
                        break;
                    case string code when code == "restoreStamina" || code.StartsWith("restoreStamina_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteRestoreStamina(effectRequest, logger);
                        break;
                    case string code when code == "drainStamina" || code.StartsWith("drainStamina_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteDrainStamina(effectRequest, logger);
                        break;
                    case "infiniteStamina":
                    case string code when code.StartsWith("infiniteStamina_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteInfiniteStamina(effectRequest, logger);
                        // Only a successful start schedules the timed entry. The 30000 ms is used
                        // only when the request carries no positive int duration of its own.
                        if (effectResponse != null && effectResponse.status == EffectStatus.Success)
                        {
                            EnqueueTimedEffectOnHost(effectRequest, request.EffectCode, 30000, logger);
                        }
                        break;
                    case "noStamina":
                    case string code when code.StartsWith("noStamina_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteNoStamina(effectRequest, logger);
                        if (effectResponse != null && effectResponse.status == EffectStatus.Success)
                        {
                            EnqueueTimedEffectOnHost(effectRequest, request.EffectCode, 30000, logger);
                        }
                        break;
                    // Remove codes need their own cases because infiniteStaminaRemove_ does not
                    // start with infiniteStamina_, and noStaminaRemove_ does not start with
                    // noStamina_.
                    case string code when code == "infiniteStaminaRemove" || code.StartsWith("infiniteStaminaRemove_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteInfiniteStaminaRemove(effectRequest, logger);
                        break;
                    case string code when code == "noStaminaRemove" || code.StartsWith("noStaminaRemove_"):
                        effectResponse = global::PriroTia.Delegates.Effects.EffectExecutor.ExecuteNoStaminaRemove(effectRequest, logger);
                        break;
                    default:
                        // Unknown codes still get a response: a failure carrying the request ID,
                        // which the broadcast below reports as Success false.
                        effectResponse = EffectResponse.Failure(effectRequest.ID);
                        logger?.Error($"ProcessEffectRequestOnHost: Unknown effect code: {request.EffectCode}");
                        break;
                }

                // Send response to all clients (requesting client picks it up via relay)
                SendEffectResponse(new PriroTiaEffectRes
                {
                    RequestId = request.RequestId,
                    EffectRequestId = request.EffectRequestId,
                    EffectCode = request.EffectCode,
                    Success = effectResponse != null && effectResponse.status == global::ConnectorLib.JSON.EffectStatus.Success,
                    ErrorMessage = effectResponse != null ? effectResponse.message : null
                });
            }
            catch (Exception ex)
            {
                // Exceptions from executors or argument parsing end up here and are reported with
                // the exception message, so the requesting client is still answered.
                SendEffectResponse(new PriroTiaEffectRes
                {
                    RequestId = request.RequestId,
                    EffectRequestId = request.EffectRequestId,
                    EffectCode = request.EffectCode,
                    Success = false,
                    ErrorMessage = ex.Message
                });
            }
            finally
            {
                // Forwarded requester context only applies to this one relay packet.
                GameHelpers.ClearCurrentForwardedRequesterContext();
            }
        }

        /// <summary>
        /// Schedule timed removal on host so Tick runs.
        /// </summary>
        private static void EnqueueTimedEffectOnHost(EffectRequest effectRequest, string effectCode, int durationMs, ManualLogSource logger)
        {
            // Puts the request on the mod's scheduler together with the effect registered under
            // the code, so the host's scheduler runs that effect's Tick. It does nothing when the
            // scheduler or the loader is missing, or when no effect is registered under the code.
            // Errors are logged rather than thrown.
            try
            {
                PriroTiaMod mod = PriroTiaMod.Instance;
                // The second null-conditional repeats the first check on mod, so a null mod
                // returns here as well.
                if (mod?.Scheduler == null || mod?.EffectLoader == null)
                {
                    return;
                }
                // A null code is looked up as the empty string instead of being passed on as null.
                if (!mod.EffectLoader.TryGetEffect(effectCode ?? "", out var effect))
                {
                    return;
                }
                // Host-side scheduler needs a positive duration
                var durationField = typeof(EffectRequest).GetField("duration", BindingFlags.Public | BindingFlags.Instance);
                if (durationField != null)
                {
                    var currentVal = durationField.GetValue(effectRequest);
                    if (currentVal == null || (currentVal is int d && d <= 0))
                    {
                        durationField.SetValue(effectRequest, durationMs);
                    }
                }
                // Enqueue runs whether or not a duration was written, including when EffectRequest
                // has no public duration field.
                mod.Scheduler.Enqueue(effectRequest, effect);
                logger?.Msg($"[Host] Enqueued timed effect '{effectCode}' for {durationMs}ms so host Tick runs.");
            }
            catch (Exception ex)
            {
                logger?.Error($"EnqueueTimedEffectOnHost error: {ex}");
            }
        }

        /// <summary>
        /// Send effect notification to player (Host -> All Players)
        /// </summary>
        public static void SendEffectNotificationToPlayer(int targetActorID, string effectName, float durationSeconds, bool isRemoval, ManualLogSource logger)
        {
            // Host-only broadcast of an effect label for one target actor. After the broadcast,
            // the same label is shown directly on the host when the host's own player is the
            // target. A missing room is logged as an error, while a missing relay type or property
            // returns silently.
            try
            {
                if (!GameHelpers.IsHost())
                {
                    return;
                }

                IVroom vRoom = GameHelpers.GetCurrentRoom();
                if (vRoom == null)
                {
                    logger?.Error("SendEffectNotificationToPlayer: Room is null");
                    return;
                }

                // Receivers treat TargetActorID 0 as every player. A positive durationSeconds
                // shows a timed entry, and zero or less shows an instant one.
                PriroTiaEffectNotification notification = new PriroTiaEffectNotification
                {
                    TargetActorID = targetActorID,
                    EffectName = effectName,
                    DurationSeconds = durationSeconds,
                    IsRemoval = isRemoval
                };

                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                if (relayPacketType == null)
                {
                    return;
                }

                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                var packet = new
                {
                    type = "CC_EffectNotification",
                    data = notification
                };

                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                // Uses the same exact-signature lookup as the response senders. The null second
                // argument is again passed for the VActor parameter.
                var sendMethod = typeof(IVroom).GetMethod("SendToAllPlayers", 
                    BindingFlags.Public | BindingFlags.Instance, null, 
                    new Type[] { typeof(IMsg), typeof(VActor) }, null);
                if (sendMethod != null)
                {
                    sendMethod.Invoke(vRoom, new object[] { relayPacket, null });
                    logger?.Msg($"SendEffectNotificationToPlayer: Broadcast {effectName} notification (TargetActorID={targetActorID}, Removal={isRemoval})");
                }
                else
                {
                    logger?.Error("SendEffectNotificationToPlayer: SendToAllPlayers method not found");
                }

                // If notification is for host, display immediately
                ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
                // Display follows the same rules as ProcessEffectNotification: removal clears the
                // label, a positive duration shows a timed notice, and anything else shows an
                // instant one.
                if (localPlayer != null && localPlayer.ActorID == targetActorID)
                {
                    if (isRemoval)
                    {
                        global::PriroTia.Delegates.Effects.EffectUIManager.RemoveEffect(effectName, logger);
                    }
                    else
                    {
                        if (durationSeconds > 0)
                        {
                            global::PriroTia.Delegates.Effects.EffectUIManager.ShowEffectNotification(effectName, durationSeconds, logger);
                        }
                        else
                        {
                            global::PriroTia.Delegates.Effects.EffectUIManager.ShowInstantNotification(effectName, logger);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"SendEffectNotificationToPlayer error: {ex}");
            }
        }

        /// <summary>
        /// Send bind/unbind state to target actor (Host -> All Players).
        /// </summary>
        public static void SendBindStateToPlayer(int targetActorID, bool isRemoval, ManualLogSource logger)
        {
            // Host-only broadcast of a bind or unbind for one actor. When that actor is the host's
            // own player, the change is applied at once through ProcessBindState, which repeats
            // the target check.
            try
            {
                if (!GameHelpers.IsHost())
                {
                    return;
                }

                IVroom vRoom = GameHelpers.GetCurrentRoom();
                if (vRoom == null)
                {
                    logger?.Error("SendBindStateToPlayer: Room is null");
                    return;
                }

                // Receivers decode this in the CC_BindState branch. TargetActorID 0 there binds
                // every peer's local player.
                PriroTiaBindState bindState = new PriroTiaBindState
                {
                    TargetActorID = targetActorID,
                    IsRemoval = isRemoval
                };

                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                if (relayPacketType == null)
                {
                    return;
                }

                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                var packet = new
                {
                    type = "CC_BindState",
                    data = bindState
                };

                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                var sendMethod = typeof(IVroom).GetMethod("SendToAllPlayers",
                    BindingFlags.Public | BindingFlags.Instance, null,
                    new Type[] { typeof(IMsg), typeof(VActor) }, null);
                if (sendMethod != null)
                {
                    sendMethod.Invoke(vRoom, new object[] { relayPacket, null });
                    logger?.Msg($"SendBindStateToPlayer: Broadcast bind state (TargetActorID={targetActorID}, Removal={isRemoval})");
                }
                else
                {
                    logger?.Error("SendBindStateToPlayer: SendToAllPlayers method not found");
                }

                ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
                if (localPlayer != null && localPlayer.ActorID == targetActorID)
                {
                    // The broadcast result does not matter for this step; the host applies the
                    // bind locally even when SendToAllPlayers could not be found.
                    ProcessBindState(bindState);
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"SendBindStateToPlayer error: {ex}");
            }
        }

        /// <summary>
        /// Send scale change request to host (Client -> Host)
        /// </summary>
        public static void SendScaleChangeRequestToHost(int actorID, float scaleMultiplier, bool isRemoval)
        {
            // Client-to-host request for a size change. The host turns it into a CC_ScaleChange
            // broadcast in ProcessRelayPacket. Failures are silent, as with the other client
            // senders.
            try
            {
                // On the host this returns before any work, so a host-side caller needs
                // SendScaleChangeToAllPlayers instead.
                if (GameHelpers.IsHost())
                {
                    // Host should apply directly, not send request
                    return;
                }

                NetworkManagerV2 networkManager = GameHelpers.GetNetworkManager();
                if (networkManager == null)
                {
                    return;
                }

                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                if (relayPacketType == null)
                {
                    return;
                }

                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                // On receivers, ScaleMultiplier applies to the actor's stored original scale, not
                // to its current scale. When IsRemoval is true, the multiplier is ignored.
                var scaleChange = new PriroTiaScaleChange
                {
                    ActorID = actorID,
                    ScaleMultiplier = scaleMultiplier,
                    IsRemoval = isRemoval
                };

                var packet = new
                {
                    type = "CC_ScaleChangeReq",
                    data = scaleChange
                };

                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                var networkManagerType = networkManager.GetType();
                var sendNoCallbackMethod = networkManagerType.GetMethod("SendNoCallback", 
                    BindingFlags.Public | BindingFlags.Instance);
                
                if (sendNoCallbackMethod != null)
                {
                    sendNoCallbackMethod.Invoke(networkManager, new object[] { relayPacket });
                }
            }
            catch (Exception ex)
            {
                // Keep this silent in normal operation
            }
        }

        /// <summary>
        /// Send unfreeze AI request from client to host (e.g. when client leaves dungeon).
        /// </summary>
        public static void SendUnfreezeAIToHost(ManualLogSource logger)
        {
            // Client-only signal asking the host to lift the monster AI freeze. The host branch
            // reads no data, so none is sent. Errors are logged here, unlike the other client
            // senders.
            try
            {
                if (GameHelpers.IsHost())
                {
                    return;
                }

                NetworkManagerV2 networkManager = GameHelpers.GetNetworkManager();
                if (networkManager == null)
                {
                    return;
                }

                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                if (relayPacketType == null)
                {
                    return;
                }

                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                // An anonymous type with only type serializes to {"type":"CC_UnfreezeAI"}.
                var packet = new
                {
                    type = "CC_UnfreezeAI"
                };
                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                var networkManagerType = networkManager.GetType();
                var sendNoCallbackMethod = networkManagerType.GetMethod("SendNoCallback",
                    BindingFlags.Public | BindingFlags.Instance);

                if (sendNoCallbackMethod != null)
                {
                    sendNoCallbackMethod.Invoke(networkManager, new object[] { relayPacket });
                    // Logged only when the send method was found and invoked, not when the packet
                    // arrives.
                    logger?.Msg($"SendUnfreezeAIToHost: sent");
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"SendUnfreezeAIToHost error: {ex}");
            }
        }

        /// <summary>
        /// Send scale change to all players (Host -> All Clients)
        /// </summary>
        public static void SendScaleChangeToAllPlayers(int actorID, float scaleMultiplier, bool isRemoval, ManualLogSource logger = null)
        {
            // Host-only broadcast of a scale change to every player. This method only sends; it
            // does not rescale anything on the host itself. It returns silently without a room,
            // and exceptions are logged.
            try
            {
                if (!GameHelpers.IsHost())
                {
                    return;
                }

                IVroom currentRoom = GameHelpers.GetCurrentRoom();
                if (currentRoom == null)
                {
                    return;
                }

                Type relayPacketType = Type.GetType("RelayPacket, Assembly-CSharp");
                if (relayPacketType == null)
                {
                    return;
                }

                object relayPacket = Activator.CreateInstance(relayPacketType);
                if (relayPacket == null)
                {
                    return;
                }

                var relayBodyJsonProperty = relayPacketType.GetProperty("relayBodyJson", BindingFlags.Public | BindingFlags.Instance);
                if (relayBodyJsonProperty == null)
                {
                    return;
                }

                // The same three values a client sends in CC_ScaleChangeReq, passed through
                // unchanged.
                var scaleChange = new PriroTiaScaleChange
                {
                    ActorID = actorID,
                    ScaleMultiplier = scaleMultiplier,
                    IsRemoval = isRemoval
                };

                var packet = new
                {
                    type = "CC_ScaleChange",
                    data = scaleChange
                };

                string hexString = JsonConvert.SerializeObject(packet);
                relayBodyJsonProperty.SetValue(relayPacket, hexString);

                var sendMethod = typeof(IVroom).GetMethod("SendToAllPlayers", 
                    BindingFlags.Public | BindingFlags.Instance, null, 
                    new Type[] { typeof(IMsg), typeof(VActor) }, null);
                if (sendMethod != null)
                {
                    // Send failures through reflection surface as exceptions and are logged by the
                    // catch below.
                    sendMethod.Invoke(currentRoom, new object[] { relayPacket, null });
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"SendScaleChangeToAllPlayers error: {ex}");
            }
        }

        /// <summary>
        /// Process effect notification on client
        /// </summary>
        private static void ProcessEffectNotification(PriroTiaEffectNotification notification)
        {
            // Shows or clears an effect label on this peer's screen, and only when the local
            // player exists and is the target.
            try
            {
                ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
                if (localPlayer == null)
                {
                    return;
                }

                // TargetActorID == 0 means show on all clients
                if (notification.TargetActorID != 0 && localPlayer.ActorID != notification.TargetActorID)
                {
                    // A nonzero target that differs from the local ActorID means the notification
                    // was for another player.
                    return;
                }

                ManualLogSource logger = PriroTiaMod.Instance?.Logger;

                // Removal is checked first, so a removal message ignores DurationSeconds.
                if (notification.IsRemoval)
                {
                    global::PriroTia.Delegates.Effects.EffectUIManager.RemoveEffect(notification.EffectName, logger);
                }
                else
                {
                    if (notification.DurationSeconds > 0)
                    {
                        global::PriroTia.Delegates.Effects.EffectUIManager.ShowEffectNotification(notification.EffectName, notification.DurationSeconds, logger);
                    }
                    else
                    {
                        global::PriroTia.Delegates.Effects.EffectUIManager.ShowInstantNotification(notification.EffectName, logger);
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Error($"ProcessEffectNotification error: {ex}");
            }
        }

        private static void ProcessBindState(PriroTiaBindState bindState)
        {
            // Applies or lifts a movement bind on the local player only, logging each step for
            // diagnosis.
            try
            {
                ManualLogSource logger = PriroTiaMod.Instance?.Logger;
                ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
                // Without a local player the message is dropped, not kept for later.
                if (localPlayer == null)
                {
                    logger?.Msg("[BIND_DEBUG_V2] ProcessBindState skipped: local player is null");
                    return;
                }

                // Target 0 applies to the local player of every peer that receives it. Any other
                // value must match the local ActorID.
                if (bindState.TargetActorID != 0 && localPlayer.ActorID != bindState.TargetActorID)
                {
                    logger?.Msg($"[BIND_DEBUG_V2] ProcessBindState ignored: local ActorID={localPlayer.ActorID}, target={bindState.TargetActorID}, removal={bindState.IsRemoval}");
                    return;
                }

                logger?.Msg($"[BIND_DEBUG_V2] ProcessBindState handling: local ActorID={localPlayer.ActorID}, target={bindState.TargetActorID}, removal={bindState.IsRemoval}");

                if (bindState.IsRemoval)
                {
                    // Removal undoes both locks set by the apply path: the DontMove flag and the
                    // input block. It uses the same CCForcedStop reason, so this unblock pairs
                    // with that block.
                    localPlayer.CancelDontMove();
                    localPlayer.UnblockInput(InputBlockReason.CCForcedStop);
                    bool removedMoveInputBlocked = localPlayer.IsMoveInputBlocked();
                    logger?.Msg($"[BIND_DEBUG_V2] Bind removed. IsMoveInputBlocked={removedMoveInputBlocked}, dontMoveFlag={localPlayer.dontMoveFlag}");
                    return;
                }

                // The apply path sets the flag and the input block before TrySendMoveStop and
                // InvalidateMoveSyncTarget run. Nothing here counts repeated binds, so one removal
                // message undoes them.
                localPlayer.DontMove();
                localPlayer.BlockInput(InputBlockReason.CCForcedStop);
                bool moveInputBlocked = localPlayer.IsMoveInputBlocked();
                logger?.Msg($"[BIND_DEBUG_V2] Bind applied via BlockInput. IsMoveInputBlocked={moveInputBlocked}, dontMoveFlag={localPlayer.dontMoveFlag}");
                localPlayer.TrySendMoveStop();
                logger?.Msg("[BIND_DEBUG_V2] TrySendMoveStop invoked");
                localPlayer.InvalidateMoveSyncTarget();
                logger?.Msg("[BIND_DEBUG_V2] InvalidateMoveSyncTarget invoked");
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger?.Error($"ProcessBindState error: {ex}");
            }
        }

        /// <summary>
        /// Process scale change on client
        /// </summary>
        private static void ProcessScaleChange(PriroTiaScaleChange scaleChange)
        {
            // Rescales any actor found by ActorID, not only the local player, using
            // OriginalScaleByActorID as the base. Exceptions are logged.
            try
            {
                // An unknown actor makes the message a no-op, and it is not retried.
                ProtoActor protoActor = GameHelpers.GetProtoActorByActorID(scaleChange.ActorID);
                if (protoActor == null)
                {
                    return;
                }

                // Removal restores the stored original and forgets it, so the next scale change
                // records a fresh base.
                if (scaleChange.IsRemoval)
                {
                    if (OriginalScaleByActorID.TryGetValue(scaleChange.ActorID, out Vector3 origScale))
                    {
                        protoActor.transform.localScale = origScale;
                        OriginalScaleByActorID.Remove(scaleChange.ActorID);
                    }
                    else
                    {
                        // With no stored entry, the actor is reset to Vector3.one rather than left
                        // as it is.
                        protoActor.transform.localScale = Vector3.one;
                    }
                }
                else
                {
                    // The first change records the pre-effect scale, and later changes scale from
                    // that record, so multipliers do not compound. For example, with an original
                    // of (1,1,1), a multiplier of 2 gives (2,2,2), and a following 0.5 gives
                    // (0.5,0.5,0.5), not (1,1,1).
                    if (!OriginalScaleByActorID.ContainsKey(scaleChange.ActorID))
                    {
                        OriginalScaleByActorID[scaleChange.ActorID] = protoActor.transform.localScale;
                    }
                    protoActor.transform.localScale = OriginalScaleByActorID[scaleChange.ActorID] * scaleChange.ScaleMultiplier;
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Error($"ProcessScaleChange error: {ex}");
            }
        }

        /// <summary>
        /// Cleanup old processed request entries
        /// </summary>
        private static void TryCleanupOldEntries(DateTime now)
        {
            // Avoid O(n) cleanup on every packet (performance).
            bool shouldCleanup = false;
            // Only the five-second throttle is locked. With sweeps attempted at t=0, t=3 and t=6,
            // the one at t=3 is skipped and the one at t=6 runs.
            lock (CleanupLock)
            {
                if ((now - LastCleanupTime).TotalSeconds >= 5)
                {
                    LastCleanupTime = now;
                    shouldCleanup = true;
                }
            }

            // Most calls end here, so the linear scan over the table happens at most once per
            // five-second window.
            if (!shouldCleanup)
            {
                return;
            }

            // Keys are collected first and removed afterward. ConcurrentDictionary allows
            // enumeration while other threads add entries, and entries added during the sweep are
            // either seen or left for a later sweep.
            List<int> toRemove = new List<int>();
            foreach (var kvp in ProcessedRequests)
            {
                // Only entries strictly older than the limit are removed. An entry stamped at t=0
                // survives a sweep at t=10 and is removed by a sweep at t=15.
                if ((now - kvp.Value).TotalSeconds > ProcessedRequestCleanupSeconds)
                {
                    toRemove.Add(kvp.Key);
                }
            }
            
            // TryRemove does not fail when another sweeper has already removed the key.
            foreach (int key in toRemove)
            {
                ProcessedRequests.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// Extract ItemId from spawnItem_xxx format using string split
        /// </summary>
        private static int? ExtractItemIdFromEffectCode(string effectCode)
        {
            // Null or empty input gives null, and the caller then falls back to 1.
            if (string.IsNullOrEmpty(effectCode))
            {
                return null;
            }

            // Split by underscore: "spawnItem_8003" -> ["spawnItem", "8003"]
            string[] parts = effectCode.Split('_');
            // A code without an underscore yields a single part and returns null.
            if (parts.Length < 2)
            {
                return null; // No parameter, spawn random item
            }

            // Try to parse the last part as integer
            if (int.TryParse(parts[parts.Length - 1], out int itemId))
            {
                // The last part is the one used, so spawnItem_a_8003 gives 8003. A number outside
                // the int range fails to parse and gives null.
                return itemId;
            }

            // A non-numeric tail, as in spawnItem_abc, ends here with null.
            return null;
        }

        /// <summary>
        /// Extract MonsterId from spawnMonster_xxx format using string split
        /// </summary>
        private static int? ExtractMonsterIdFromEffectCode(string effectCode)
        {
            // Follows the same rules as ExtractItemIdFromEffectCode: null or empty input gives
            // null, and so does a non-numeric tail.
            if (string.IsNullOrEmpty(effectCode))
            {
                return null;
            }

            // Split by underscore: "spawnMonster_2003" -> ["spawnMonster", "2003"]
            string[] parts = effectCode.Split('_');
            // A code without an underscore yields a single part and returns null, so the caller
            // uses 1.
            if (parts.Length < 2)
            {
                return null; // No parameter, spawn random monster
            }

            // Try to parse the last part as integer
            if (int.TryParse(parts[parts.Length - 1], out int monsterId))
            {
                // The last part is the one used, so spawnMonster_x_2003 gives 2003, and an
                // out-of-range number gives null.
                return monsterId;
            }

            return null;
        }
    }
}

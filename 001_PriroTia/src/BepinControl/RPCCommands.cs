using System;
using System.Collections.Generic;
using System.Collections;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using HarmonyLib;
using BepinControl.Effects;
using Newtonsoft.Json.Linq;
using System.Reflection;
using PriroTia;

namespace BepinControl
{
    /// <summary>
    /// Routes mod messages between players and the host over a single PhotonView, and carries
    /// request/response bookkeeping keyed by message id.
    /// </summary>
    public class RPCCommands
    {
        /// <summary>
        /// Ids are stored as strings; an id is added when a request is sent and removed when its
        /// response is handled.
        /// </summary>
        internal static HashSet<string> pendingRequestIDs = new HashSet<string>();
        /// <summary>
        /// Callbacks keyed by request id; adding a second responder for the same id replaces the
        /// first.
        /// </summary>
        private static readonly ConcurrentDictionary<int, Action<CrowdResponse.Status>> rspResponders = new ConcurrentDictionary<int, Action<CrowdResponse.Status>>();
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };
        /// <summary>
        /// Guards both cached flags below. A null value means the flag is not yet computed and is
        /// worked out on the next check.
        /// </summary>
        private static readonly object networkLock = new object();
        private static bool? _isNetworkReady = null;
        private static bool? _isViewValid = null;

        /// <summary>
        /// The result is cached until reset, so a view that becomes valid later is only seen after
        /// a level load, room join or Initialize clears the cache.
        /// </summary>
        private static bool IsViewValid()
        {
            lock (networkLock)
            {
                if (_isViewValid.HasValue)
                    return _isViewValid.Value;
                var nv = RPCCommands.MessageHandler.networkView;
                if (nv == null)
                {
                    _isViewValid = false;
                    PriroTiaMod.mls.LogWarning("NetworkView is null");
                    return false;
                }
                // A ViewID of 0 counts as unassigned.
                _isViewValid = nv.ViewID != 0;
                
                return _isViewValid.Value;
            }
        }

        private static bool IsNetworkReady()
        {
            // Singleplayer skips every Photon check, so messages are routed locally even with no
            // room or view.
            if (HelperUtils.IsSingleplayer)
            {
                return true;
            }

            // The lock is re-entrant, so calling IsViewValid while holding it does not deadlock.
            lock (networkLock)
            {
                if (_isNetworkReady.HasValue)
                    return _isNetworkReady.Value;

                bool viewValid = IsViewValid();
                // Cached like the view flag; a false result sticks until something resets it.
                _isNetworkReady = PhotonNetwork.IsConnected && 
                                 PhotonNetwork.InRoom && 
                                 viewValid &&
                                 RPCCommands.MessageHandler.networkView.ObservedComponents != null;
                return _isNetworkReady.Value;
            }
        }

        /// <summary>
        /// Runs after NetworkManager.Start, so the handler exists as soon as the game's networking
        /// starts.
        /// </summary>
        [HarmonyPatch(typeof(NetworkManager))]
        [HarmonyPatch("Start")]
        public class NetworkManagerPatch
        {
            public static void Postfix()
            {
                MessageHandler.Initialize();
            }
        }

        /// <summary>
        /// Uses one Photon view for all mod traffic. Multiplayer messages are queued and sent from
        /// Update; singleplayer messages go to the action queue instead.
        /// </summary>
        public class MessageHandler : MonoBehaviourPunCallbacks, IPunObservable
        {
            public class NetworkMessage
            {
                public string type;
                public int id;
                public int targetActor;
                public int senderID;
                public Dictionary<string, object> payload;
                
                /// <summary>
                /// A null payload becomes an empty dictionary, so handlers can index it without a
                /// null check.
                /// </summary>
                public NetworkMessage(string type, int id = 0, int senderID = 0, int targetActor = 0, Dictionary<string, object> payload = null)
                {
                    this.type = type;
                    this.payload = payload ?? new Dictionary<string, object>();
                    this.id = id;
                    this.senderID = senderID;
                    this.targetActor = targetActor;
                }
            }
            private static ConcurrentQueue<NetworkMessage> messageQueue = new ConcurrentQueue<NetworkMessage>();
            public static MessageHandler instance;

            public static PhotonView networkView;

            public static void Initialize()
            {

                try
                {
                    // Only one handler is created per session; later calls return early until the
                    // instance reference is cleared.
                    if (instance != null)
                        return;

                    PriroTiaMod.mls.LogInfo("Initializing MessageHandler...");
                    
                    // Create a new GameObject for our MessageHandler
                    GameObject handlerObject = new GameObject("MessageHandler");
                    instance = handlerObject.AddComponent<MessageHandler>();
                    
                    // Add and configure PhotonView
                    networkView = handlerObject.AddComponent<PhotonView>();
                    if (networkView != null)
                    {
                        // Configure PhotonView settings
                        networkView.ViewID = 6767;  // Use a high ID that's unlikely to conflict
                        networkView.Synchronization = ViewSynchronization.UnreliableOnChange;
                        networkView.ObservedComponents = new List<Component> { instance };
                        
                        PriroTiaMod.mls.LogInfo($"MessageHandler initialized with PhotonView {networkView.ViewID}");
                    }
                    else
                    {
                        PriroTiaMod.mls.LogError("Failed to add PhotonView to MessageHandler");
                        PriroTiaMod.modActivated = false;
                        return;
                    }
                    
                    // Keeps the handler and its view alive across scene loads; OnLevelWasLoaded
                    // then checks that the view is still present.
                    UnityEngine.Object.DontDestroyOnLoad(handlerObject);
                    
                    // Reset network state
                    lock (networkLock)
                    {
                        // Clears any cached result from before the view existed, so readiness is
                        // checked again.
                        _isNetworkReady = null;
                        _isViewValid = null;
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error in Initialize: {e.Message}");
                    PriroTiaMod.mls.LogError($"Stack trace: {e.StackTrace}");
                }
            }

            private void OnLevelWasLoaded(int level)
            {
                lock (networkLock)
                {
                    _isNetworkReady = null;  // Reset network state on level change
                    _isViewValid = null;
                }

                // Rebuilds the handler only when the view is gone or carries a different id.
                // Initialize still returns early while instance is set.
                if (networkView == null || networkView.ViewID != 6767)
                    Initialize();
            }

            void Update()
            {
                // Sends at most one message per frame, so a burst of messages is spread over
                // several frames.
                if (messageQueue.TryDequeue(out NetworkMessage message))
                {
                    SendQueuedMessage(message);
                }
            }

            private static void SendQueuedMessage(NetworkMessage message)
            {
                // A message taken off the queue while the network is not ready is dropped, not
                // re-queued.
                if (IsNetworkReady())
                {
                    try
                    {
                        string jsonMessage = JsonConvert.SerializeObject(message);
                        Photon.Realtime.Player sender = PhotonNetwork.CurrentRoom.GetPlayer(message.senderID);

                        // Goes to every client including the sender; MatchesSender and IsHost
                        // decide who acts on it.
                        networkView.RPC("OnNetworkMessageRPC", RpcTarget.All, jsonMessage);
                    }
                    catch (Exception e)
                    {
                        PriroTiaMod.mls.LogError($"Failed to send message: {e.Message}");
                        PriroTiaMod.mls.LogError($"Stack trace: {e.StackTrace}");
                    }
                }
            }

            public static void SendMessageToHost(string type, int id = 0, int senderID = 0, int targetActor = 0, Dictionary<string, object> payload = null)
            {
                try
                {
                    // Returns without queuing when not ready, so the message is lost rather than
                    // sent later.
                    if (!IsNetworkReady())
                    {
                        return;
                    }

                    NetworkMessage message = new NetworkMessage(type, id, senderID, targetActor, payload);
                    // Id 0 marks a message that expects no tracked reply.
                    if (id > 0)
                    {
                        lock(pendingRequestIDs)
                        {
                            pendingRequestIDs.Add(id.ToString());
                        }
                    }

                    // Serialized and dispatched on the main-thread queue, so singleplayer follows
                    // the same path as a received RPC.
                    if (HelperUtils.IsSingleplayer)
                    {
                        string jsonMessage = JsonConvert.SerializeObject(message);
                        PriroTiaMod.ActionQueue.Enqueue(() => {
                                Dispatch(jsonMessage);
                            });
                        return;
                    }

                    messageQueue.Enqueue(message);
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogInfo("Failed to queue message: " + e);
                }
            }

            /// <summary>Queues a message that every client, this one included, dispatches.</summary>
            public static void SendMessageToAll(string type, Dictionary<string, object> payload) =>
                SendMessageToHost(type, senderID: HelperUtils.LocalActorNumber, payload: payload);

            public override void OnEnable()
            {
                base.OnEnable();
            }

            public override void OnJoinedRoom()
            {
                base.OnJoinedRoom();
                lock (networkLock)
                {
                    _isNetworkReady = null;  // Reset network state when joining room
                    _isViewValid = null;
                }
                // Only the master client is active on joining; other clients become active when
                // the host's version reply arrives in ProcessResponse.
                PriroTiaMod.modActivated = false;
                if (PhotonNetwork.IsMasterClient)
                    PriroTiaMod.modActivated = true;
            }

            /// <summary>
            /// This overload has no PunRPC attribute, so Photon RPCs use the checked overload
            /// below.
            /// </summary>
            public void OnNetworkMessageRPC(string jsonMessage)
            {
                Dispatch(jsonMessage);
            }

            [PunRPC]
            public void OnNetworkMessageRPC(string jsonMessage, PhotonMessageInfo info)
            {
                if (!MatchesSender(jsonMessage, info.Sender))
                {
                    PriroTiaMod.mls.LogWarning("Ignoring message whose sender does not match the sending player");
                    return;
                }
                Dispatch(jsonMessage);
            }

            /// <summary>
            /// A response is accepted only from the master client. The master may send anything.
            /// Other players must put their own actor number in senderID, and a voice override must
            /// also target themselves. A message that fails to parse is rejected.
            /// </summary>
            private static bool MatchesSender(string jsonMessage, Photon.Realtime.Player sender)
            {
                if (sender == null)
                    return false;
                try
                {
                    NetworkMessage message = JsonConvert.DeserializeObject<NetworkMessage>(jsonMessage);
                    if (message == null)
                        return false;
                    if (message.type == "response")
                        return sender.IsMasterClient;
                    if (sender.IsMasterClient)
                        return true;
                    return message.senderID == sender.ActorNumber &&
                           (message.type != "override_voice" || message.targetActor == sender.ActorNumber);
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Failed to read message sender: {e.Message}");
                    return false;
                }
            }

            private static void Dispatch(string jsonMessage)
            {
                try
                {
                    NetworkMessage message = JsonConvert.DeserializeObject<NetworkMessage>(jsonMessage);
                    if (message == null)
                    {
                        PriroTiaMod.mls.LogError("Failed to deserialize message");
                        return;
                    }
                    // Responses go to the response path on every client; the sender check in
                    // ProcessResponse drops the ones meant for others.
                    if (message.type == "response")
                    {
                        ProcessMessage(jsonMessage);
                        return;
                    }
                        // The version handshake is handled on every client, not only the host.
                        if (message.type == "CC_CONNECT")
                        {
                            ModVersionCheck(message);
                            return;
                        }

                        // Every client applies the voice change, since each one plays the voice
                        // locally. The matching switch case below does nothing so it is not logged
                        // as unknown.
                        if (message.type == "override_voice")
                            PlayerVoiceOverrideEffect.Trigger(message);
                        if (message.type == "storm_visual")
                            PriroTia.Delegates.Effects.Implementations.StormEffect.HandleStormVisualMessage(message.payload);

                        // All effects below change the shared game state, so only the host runs
                        // them.
                        if (!IsHost())
                        {
                            return;
                        }

                        switch (message.type)
                    {
                        case "spawn_collectable":
                            SpawnCollectableEffect.Trigger(message);
                            break;
                        case "spawn_custom":
                            SpawnCustomItemEffect.Trigger(message);
                            break;
                        case "player_heal":
                            PlayerHealEffect.Trigger(message);
                            break;
                        case "player_hurt":
                            PlayerHurtEffect.Trigger(message);
                            break;
                        case "player_revive":
                            PlayerReviveEffect.Trigger(message);
                            break;
                        case "destroy_random_item":
                            DamageRandomValuableEffect.Trigger(message);
                            break;
                        case "player_teleport":
                            PlayerTeleportEffect.Trigger(message);
                            break;
                        case "close_doors":
                            CloseAllDoors.Trigger(message);
                            break;
                        case "update_haul":
                            UpdateHaulGoalEffect.Trigger(message);
                            break;
                        case "upgrade_player":
                            UpgradePlayerEffect.Trigger(message);
                            break;
                        case "spawn_enemy":
                            SpawnEnemyEffect.Trigger(message);
                            break;
                        case "custom_event":
                            CustomEventSystem.Instance.OnCustomEventRequest(Convert.ToString(message.payload["eventName"]), (message.payload.GetValueOrDefault("data") as JObject)?.ToObject<Dictionary<string, object>>(), message.id.ToString(), message.senderID);
                            break;
                        case "storm_visual":
                        case "override_voice":
                            break;
                        default:
                            PriroTiaMod.mls.LogWarning($"Unknown message type: {message.type}");
                            break;
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Failed to process message: {e.Message}");
                    PriroTiaMod.mls.LogError($"Stack trace: {e.StackTrace}");
                }
            }

            public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
            {
                // Connection state is handled through RPCs and callbacks instead
            }

            /// <summary>
            /// Records the sender's version under their Steam id, or "0" when that cannot be read.
            /// The host then replies with its own version.
            /// </summary>
            public static async Task ModVersionCheck(NetworkMessage message)
            {
                string version;
                PlayerAvatar player;
                // Throws if the payload has no "version" key. No caller awaits this task, so the
                // error is not caught by Dispatch.
                version = Convert.ToString(message.payload["version"]);
                player = await HelperUtils.FindPlayerAvatarByNumber(message.senderID, true);
                var field = typeof(PlayerAvatar).GetField("steamID", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                string senderSteamID = (field != null) ? field.GetValue(player) as string ?? "0" : "0";
                PriroTiaMod.PlayerVersions[senderSteamID] = version;



                if (IsHost())
                {
                    // Id 0 makes SendResponse broadcast the reply, and the receiver checks the
                    // version through this payload.
                    SendResponse(0, message.senderID, CrowdResponse.Status.STATUS_SUCCESS, "", new Dictionary<string, object>
                    {
                        { "version", "1.7.0.0" }
                    });
                }
            }

                /// <summary>
                /// Wraps status, message and an optional version into a "response" message whose
                /// targetActor is this client's actor number.
                /// </summary>
                public static void SendResponse(int id, int senderID, CrowdResponse.Status status, string message = "", Dictionary<string, object> payload = null)
                {
                    try
                    {
                        int number = HelperUtils.LocalActorNumber;

                    var t = new Dictionary<string, object>
                    {
                        { "status", status.ToString() },
                        { "message", message.ToString() },
                        { "cmd", "response" }
                    };
                        if (payload != null && payload.ContainsKey("version") && payload["version"] != null)
                        {
                            t["version"] = payload["version"].ToString();
                        }

                        string jsonResponse = JsonConvert.SerializeObject(new NetworkMessage(
                            "response",
                            id,
                            senderID,
                            number,
                            payload: t
                        ));
                        
                        if (HelperUtils.IsSingleplayer)
                        {
                            ProcessMessage(jsonResponse);
                            return;
                        }
                        else
                        {
                            Photon.Realtime.Player actor = PhotonNetwork.CurrentRoom.GetPlayer(senderID);
                            // Id 0 replies go to every client, since the handshake reply has no
                            // pending request. Other ids go only to the requesting actor.
                            if (id == 0)
                                networkView.RPC("OnNetworkMessageRPC", RpcTarget.All, jsonResponse);
                            else
                                networkView.RPC("OnNetworkMessageRPC", actor, jsonResponse);
                        }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogInfo("SEND RESPONSE CRASHED "+ e);
                }
            }

            private IEnumerator SendDelayedResponse(int id, int senderID, bool success)
            {
                yield return new WaitForSeconds(0.1f);
                SendResponse(id, senderID, success ? CrowdResponse.Status.STATUS_SUCCESS : CrowdResponse.Status.STATUS_FAILURE);
            }

            public static bool IsHost()
            {
                return HelperUtils.IsSingleplayer || PhotonNetwork.IsMasterClient;
            }

            /// <summary>
            /// Sends a request straight to the master client, skipping the ready check and the
            /// per-frame queue. The id is recorded as pending before sending.
            /// </summary>
            public static void SendRequest(string type, int id, int senderID, int targetActor, Dictionary<string, object> payload)
            {
                try
                {
                    // Create and populate the request message
                    RequestMessage message = new RequestMessage();
                    message.type = type;
                    message.id = id;
                    message.senderID = senderID;
                    message.targetActor = targetActor;
                    message.payload = payload;

                    // Serialize the message to JSON
                    string jsonMessage = JsonConvert.SerializeObject(message, jsonSettings);

                    if (HelperUtils.IsSingleplayer)
                    {
                        pendingRequestIDs.Add(id.ToString());
                        PriroTiaMod.ActionQueue.Enqueue(() => {
                                Dispatch(jsonMessage);
                            });
                    }
                    else if (networkView != null)
                    {
                        pendingRequestIDs.Add(id.ToString());
                        networkView.RPC("OnNetworkMessageRPC", RpcTarget.MasterClient, jsonMessage);
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogInfo("SEND REQUEST " + e);
                }
            }

            /// <summary>
            /// Uses the ResponseMessage shape, with status at the top level rather than inside the
            /// payload; ProcessMessage reads it from there when the payload has none.
            /// </summary>
            public static void SendResponse(int id, int senderID, CrowdResponse.Status status, Dictionary<string, object> payload)
            {
                try
                {
                    // Create and populate the response message
                    ResponseMessage message = new ResponseMessage();
                    message.id = id;
                    message.senderID = senderID;
                    message.status = status.ToString();
                    message.payload = payload;
                    // Serialize and send the message
                    string jsonResponse = JsonConvert.SerializeObject(message, jsonSettings);
                    
                    if (HelperUtils.IsSingleplayer)
                    {
                        ProcessMessage(jsonResponse);
                        return;
                    }
                    else if (networkView != null)
                    {
                        Photon.Realtime.Player actor = PhotonNetwork.CurrentRoom.GetPlayer(senderID);
                        // Id 0 responses are buffered, so players who join later still receive
                        // them.
                        if (id == 0)
                            networkView.RPC("OnNetworkMessageRPC", RpcTarget.AllBuffered, jsonResponse);
                        else
                            networkView.RPC("OnNetworkMessageRPC", actor, jsonResponse);
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogInfo("SEND RESPONSE2 " + e);
                }
            }

            public static void AddResponder(int msgID, Action<CrowdResponse.Status> responder)
            {
                rspResponders[msgID] = responder;
            }

            public static void RemoveResponder(int msgID)
            {
                Action<CrowdResponse.Status> responder;
                rspResponders.TryRemove(msgID, out responder);
            }

            public static void ProcessMessage(string message)
            {
                try
                {
                    if (string.IsNullOrEmpty(message))
                        return;

                    // JObject.Parse throws on malformed JSON, which the outer catch handles; it
                    // does not return null.
                    JObject response = JObject.Parse(message);

                    if (response == null)
                    {
                        PriroTiaMod.mls.LogWarning("Received malformed message: " + message);
                        return;
                    }

                    string strCmd = response["type"]?.ToString();

                    if (strCmd == "response")
                    {
                        // The fields are read one by one, so a response with missing fields still
                        // builds, using 0 or null defaults.
                        ResponseMessage responseMsg = new ResponseMessage
                        {
                            id = response["id"]?.Value<int>() ?? 0,
                            senderID = response["senderID"]?.Value<int>() ?? 0,
                            targetActor = response["targetActor"]?.Value<int>() ?? 0,
                            payload = response["payload"]?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>(),
                            
                            status = response["payload"]?["status"]?.ToString() ?? response["status"]?.ToString(),
                            version = response["payload"]?["version"]?.ToString()

                        };

                        ProcessResponse(responseMsg);
                        return;
                    }
                    
                    try
                    {
                        RequestMessage requestMsg = JsonConvert.DeserializeObject<RequestMessage>(message, jsonSettings);
                    }
                    catch (Exception e)
                    {
                        PriroTiaMod.mls.LogError($"Error processing message2: {e.Message}");
                    }

                    
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error processing message: {e.Message}");
                    PriroTiaMod.mls.LogError($"Stack trace: {e.StackTrace}");
                }
            }

            private static void ProcessResponse(ResponseMessage message)
            {

                // Responses are broadcast, so each client keeps only the ones addressed to itself.
                if (message.senderID != HelperUtils.LocalActorNumber)
                {
                    return;
                }

                // A matching host version enables the mod on this client. The version string must
                // equal the one the host sends.
                if (message.id == 0 && message.version == "1.7.0.0")
                {
                    PriroTiaMod.modActivated = true;
                }

                // A custom event's answer goes to the requester's callback.
                if (message.payload.ContainsKey("custom_event_response"))
                {
                    CustomEventSystem.Instance.OnEventResponse(Convert.ToString(message.payload["requestId"]), message.status == CrowdResponse.Status.STATUS_SUCCESS.ToString(),
                        Convert.ToString(message.payload.GetValueOrDefault("message")), (message.payload.GetValueOrDefault("data") as JObject)?.ToObject<Dictionary<string, object>>());
                    return;
                }

                Action<CrowdResponse.Status> responder;
                // First check if we have a responder for this ID
                if (!rspResponders.TryGetValue(message.id, out responder))
                {
                    return;
                }

                // Then check if this is a pending request
                if (!pendingRequestIDs.Remove(message.id.ToString()))
                {
                    return;
                }

                CrowdResponse.Status status;
                if (!Enum.TryParse(message.status, out status))
                {
                    return;
                }

                try
                {
                    // Handle the response
                    responder(status);
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogInfo($"Error processing response for message ID {message.id}: {e}");
                }
            }


            private class RequestMessage
            {
                public string type { get; set; }
                public Dictionary<string, object> payload { get; set; }
                public int id { get; set; }
                public int senderID { get; set; }
                public int targetActor { get; set; }
                public bool random { get; set; }
            }
            
            private class ResponseMessage
            {
                public string type { get; set; } = "response";
                public int id { get; set; }
                public int senderID { get; set; }
                public int targetActor { get; set; }
                public string status { get; set; }
                public string message { get; set; }
                public string version { get; set; }
                public Dictionary<string, object> payload { get; set; }
            }
        }

    }
}

using PriroTia;
using BepInEx.Configuration;
using BepinControl;
using static BepinControl.RPCCommands;
using ConnectorLib.JSON;
using HarmonyLib;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// Non-host players send named requests to the host. The host runs its registered handlers on
    /// the main thread and answers each request id, which selects the requester's callback.
    /// </summary>
    public class CustomEventSystem : MonoBehaviourPunCallbacks
    {
        public static bool EnableDebugLogging = false;
        private readonly ConcurrentDictionary<string, CustomEventHandler> _registeredEvents = new ConcurrentDictionary<string, CustomEventHandler>();
        private readonly ConcurrentQueue<EventRequest> _pendingRequests = new ConcurrentQueue<EventRequest>();
        /// <summary>
        /// Keyed by request id. An entry is removed only when a response for that id arrives, so
        /// callbacks for unanswered requests stay here.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<EventResponse>> _responseCallbacks = new ConcurrentDictionary<string, Action<EventResponse>>();
        
        private static CustomEventSystem _instance;
        public static CustomEventSystem Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("CustomEventSystem");
                    // AddComponent runs Awake at once, which sets _instance to this same
                    // component.
                    _instance = go.AddComponent<CustomEventSystem>();
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
                // Made here, on the main thread, before a response from a network thread needs it.
                _ = UnityMainThreadDispatcher.Instance;
            }
            else if (_instance != this)
            {
                // Any second copy destroys its whole GameObject, so only one instance queues and
                // answers requests.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Handlers only run here, on Unity's main thread, in the frame after OnCustomEventRequest
        /// queued them. The queue is drained fully each frame.
        /// </summary>
        private void Update()
        {
            // Only process events on the main thread
            while (_pendingRequests.TryDequeue(out var request))
            {
                ProcessEventRequest(request);
            }
        }

        // Client-side methods
        public bool RegisterEvent(string eventName, CustomEventHandler handler)
        {
            // Only the host keeps handlers. Any other player gets false and nothing is stored.
            if (!PhotonNetwork.IsMasterClient)
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"Cannot register event '{eventName}' - not the host");
                }
                return false;
            }

            // A duplicate name returns false and keeps the first handler.
            if (_registeredEvents.TryAdd(eventName, handler))
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"Registered custom event: {eventName}");
                }
                return true;
            }

            if (EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Event '{eventName}' is already registered");
            }
            return false;
        }

        public bool UnregisterEvent(string eventName)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"Cannot unregister event '{eventName}' - not the host");
                }
                return false;
            }

            if (_registeredEvents.TryRemove(eventName, out _))
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"Unregistered custom event: {eventName}");
                }
                return true;
            }

            if (EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Event '{eventName}' was not registered");
            }
            return false;
        }

        public bool TriggerEvent(string eventName, Dictionary<string, object> data = null, Action<EventResponse> callback = null)
        {
            // Requests always go to the host, so the host itself gets false here.
            if (PhotonNetwork.IsMasterClient)
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"Cannot trigger event '{eventName}' - you are the host");
                }
                return false;
            }

            // The int upper bound of Range is exclusive, so ids run from 1000000 to 9999998. They
            // always have seven digits, which int.Parse in SendEventResponse reads back.
            // Uniqueness is not checked.
            var requestId = UnityEngine.Random.Range(1000000, 9999999);
            var request = new EventRequest
            {
                Id = requestId.ToString(),
                EventName = eventName,
                Data = data ?? new Dictionary<string, object>(),
                SenderId = PhotonNetwork.LocalPlayer.ActorNumber
            };

            // Store callback if provided
            if (callback != null)
            {
                // The indexer overwrites, so a repeated id replaces the earlier callback.
                _responseCallbacks[requestId.ToString()] = callback;
            }

            var payload = new Dictionary<string, object>
            {
                ["eventName"] = eventName,
                ["data"] = data ?? new Dictionary<string, object>()
            };

            if (EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Sending event '{eventName}' to host with payload: {JsonConvert.SerializeObject(payload)}");
            }

            // The id and sender go as separate arguments. Returning true only means the request
            // was sent; the outcome arrives through the callback.
            MessageHandler.SendMessageToHost(
                "custom_event",
                requestId,
                PhotonNetwork.LocalPlayer.ActorNumber,
                targetActor: 0,
                payload: payload);

            if (EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"Triggered custom event: {eventName}");
            }

            return true;
        }

        // Host-side methods
        private void ProcessEventRequest(EventRequest request)
        {
            if (EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Processing event request: {request.EventName}");
                PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Request data: {JsonConvert.SerializeObject(request.Data)}");
            }

            // Checked again because host status can change between queueing and this frame. A
            // former host drops the request without replying.
            if (!PhotonNetwork.IsMasterClient)
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Received event request but not the host");
                }
                return;
            }

            if (!_registeredEvents.TryGetValue(request.EventName, out var handler))
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogError($"[CustomEventSystem] Event '{request.EventName}' not found in registered events");
                    PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Available events: {string.Join(", ", _registeredEvents.Keys)}");
                }
                // Unknown names still get a failure reply, so the requester's callback is
                // consumed.
                SendEventResponse(request.Id, request.SenderId, false, $"Event '{request.EventName}' not found");
                return;
            }

            try
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Executing handler for event: {request.EventName}");
                }
                // Any exception from the handler becomes a failure reply instead of escaping
                // Update. This includes a null result being read below.
                var result = handler(request.Data);
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Handler result: Success={result.Success}, Message={result.Message}");
                }
                SendEventResponse(request.Id, request.SenderId, result.Success, result.Message, result.Data);
            }
            catch (Exception ex)
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogError($"[CustomEventSystem] Error processing event '{request.EventName}': {ex.Message}");
                    PriroTiaMod.Instance.Logger.LogError($"[CustomEventSystem] Stack trace: {ex.StackTrace}");
                }
                SendEventResponse(request.Id, request.SenderId, false, $"Error: {ex.Message}");
            }
        }

        private void SendEventResponse(string requestId, int senderId, bool success, string message = "", Dictionary<string, object> data = null)
        {
            // Success travels only as the status argument. The payload carries the id,
            // message and data, and null data becomes an empty dictionary.
            var payload = new Dictionary<string, object>
            {
                ["custom_event_response"] = true,
                ["requestId"] = requestId,
                ["message"] = message,
                ["data"] = data ?? new Dictionary<string, object>()
            };

            // requestId must be a decimal int string, or int.Parse throws.
            MessageHandler.SendResponse(
                int.Parse(requestId),
                senderId,
                success ? CrowdResponse.Status.STATUS_SUCCESS : CrowdResponse.Status.STATUS_FAILURE,
                payload);
        }

        // Network message handling
        public void OnEventResponse(string requestId, bool success, string message, Dictionary<string, object> data)
        {
            // TryRemove makes each callback fire at most once. Replies for unknown or already
            // answered ids are ignored.
            if (_responseCallbacks.TryRemove(requestId, out var callback))
            {
                var response = new EventResponse
                {
                    Success = success,
                    Message = message,
                    Data = data ?? new Dictionary<string, object>()
                };
                
                // Queue the callback to run on the main thread
                UnityMainThreadDispatcher.Instance.Enqueue(() => callback?.Invoke(response));
            }
        }

        public void OnCustomEventRequest(string eventName, Dictionary<string, object> data, string requestId, int senderId)
        {
            if (EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Received event request: {eventName}");
                PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Request ID: {requestId}");
                PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Sender ID: {senderId}");
                PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Data: {JsonConvert.SerializeObject(data)}");
            }

            var request = new EventRequest
            {
                Id = requestId,
                EventName = eventName,
                Data = data ?? new Dictionary<string, object>(),
                SenderId = senderId
            };

            _pendingRequests.Enqueue(request);
            if (EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"[CustomEventSystem] Queued event request for processing");
            }
        }

        // Utility methods
        public List<string> GetRegisteredEvents()
        {
            return new List<string>(_registeredEvents.Keys);
        }

        /// <summary>
        /// Does not check host status. Pending callbacks and queued requests are left in place.
        /// </summary>
        public void ClearAllEvents()
        {
            _registeredEvents.Clear();
            if (EnableDebugLogging)
            {
                PriroTiaMod.Instance.Logger.LogInfo("Cleared all registered custom events");
            }
        }

        // Event registration lifecycle methods
        public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
        {
            // A player who becomes host registers handlers. One who is no longer host drops them
            // and stops answering requests.
            if (PhotonNetwork.IsMasterClient)
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo("Became host - ready to register custom events");
                }
                // Register handlers when becoming host
                HostEventHandlers.RegisterAllHandlers();
            }
            else
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo("No longer host - clearing registered events");
                }
                // Clear all registered events when no longer host
                ClearAllEvents();
            }
        }

        public override void OnJoinedRoom()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                if (EnableDebugLogging)
                {
                    PriroTiaMod.Instance.Logger.LogInfo("Joined room as host - ready to register custom events");
                }
                // Register handlers when joining as host
                HostEventHandlers.RegisterAllHandlers();
            }
        }
    }
} 

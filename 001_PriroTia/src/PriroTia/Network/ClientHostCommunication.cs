using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Mimic.Actors;
using Newtonsoft.Json;
using UnityEngine;
using ConnectorLib.JSON;

namespace PriroTia.Network
{
    public static class ClientHostCommunication
    {
        /// <summary>
        /// Keyed by request id. For effect and spawn requests this is the viewer's effect request
        /// id itself, or a fresh GUID when there is none; teleport requests always get a fresh
        /// GUID. An entry stays here after it is answered, until RemoveRequest, so a later poll
        /// can still read the result.
        /// </summary>
        private static readonly Dictionary<string, PendingSpawnRequest> PendingRequests = new Dictionary<string, PendingSpawnRequest>();
        // Thread-safe mapping from effectRequestId to requestId for robust lookup
        private static readonly Dictionary<(string effectRequestId, string effectCode), string> EffectRequestToRequestId = new Dictionary<(string, string), string>();
        
        /// <summary>
        /// One outstanding or finished request sent to the host. Result is null while waiting, true
        /// or false once the host answers or the timeout fires. ErrorMessage is only meaningful
        /// when Result is false.
        /// </summary>
        private class PendingSpawnRequest
        {
            public string RequestId { get; set; }
            public string EffectCode { get; set; }
            public string EffectRequestId { get; set; }
            public DateTime RequestTime { get; set; }
            public Action<bool> Callback { get; set; }
            public bool? Result { get; set; }
            public string ErrorMessage { get; set; }
            
            public bool IsPending => Result == null;
        }
        
        /// <summary>
        /// True only while a tracked request for this pair has no result yet. Unknown pairs and
        /// finished requests both return false, so the caller cannot tell "never sent" from "done"
        /// through this method alone.
        /// </summary>
        public static bool IsRequestPending(string effectRequestId, string effectCode)
        {
            // PendingRequests is the single lock for both dictionaries. Every read or write of
            // EffectRequestToRequestId must happen inside it.
            lock (PendingRequests)
            {
                // Check mapping first for efficiency
                var key = (effectRequestId, effectCode);
                if (EffectRequestToRequestId.TryGetValue(key, out string requestId))
                {
                    if (PendingRequests.TryGetValue(requestId, out PendingSpawnRequest pendingRequest))
                    {
                        return pendingRequest.IsPending;
                    }
                    // Mapping exists but request was removed, clean up mapping
                    EffectRequestToRequestId.Remove(key);
                }
                
                // Fallback: search by effectRequestId and effectCode
                foreach (var kvp in PendingRequests)
                {
                    if (kvp.Value.EffectRequestId == effectRequestId && 
                        kvp.Value.EffectCode == effectCode)
                    {
                        // Update mapping for future lookups
                        EffectRequestToRequestId[key] = kvp.Value.RequestId;
                        return kvp.Value.IsPending;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Null means either still pending or not tracked at all. Use IsRequestPending to tell
        /// those apart.
        /// </summary>
        public static bool? GetRequestResult(string effectRequestId, string effectCode)
        {
            lock (PendingRequests)
            {
                // Check mapping first for efficiency
                var key = (effectRequestId, effectCode);
                if (EffectRequestToRequestId.TryGetValue(key, out string requestId))
                {
                    if (PendingRequests.TryGetValue(requestId, out PendingSpawnRequest pendingRequest))
                    {
                        return pendingRequest.Result;
                    }
                    // Mapping exists but request was removed, clean up mapping
                    EffectRequestToRequestId.Remove(key);
                }
                
                // Fallback: search by effectRequestId and effectCode
                foreach (var kvp in PendingRequests)
                {
                    if (kvp.Value.EffectRequestId == effectRequestId && 
                        kvp.Value.EffectCode == effectCode)
                    {
                        // Update mapping for future lookups
                        EffectRequestToRequestId[key] = kvp.Value.RequestId;
                        return kvp.Value.Result;
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Same lookup as GetRequestResult, but also returns the host's error text so a failure
        /// response can carry it to the viewer.
        /// </summary>
        public static (bool? success, string errorMessage) GetRequestResultWithMessage(string effectRequestId, string effectCode)
        {
            lock (PendingRequests)
            {
                // Check mapping first for efficiency
                var key = (effectRequestId, effectCode);
                if (EffectRequestToRequestId.TryGetValue(key, out string requestId))
                {
                    if (PendingRequests.TryGetValue(requestId, out PendingSpawnRequest pendingRequest))
                    {
                        return (pendingRequest.Result, pendingRequest.ErrorMessage);
                    }
                    // Mapping exists but request was removed, clean up mapping
                    EffectRequestToRequestId.Remove(key);
                }
                
                // Fallback: search by effectRequestId and effectCode
                foreach (var kvp in PendingRequests)
                {
                    if (kvp.Value.EffectRequestId == effectRequestId && 
                        kvp.Value.EffectCode == effectCode)
                    {
                        // Update mapping for future lookups
                        EffectRequestToRequestId[key] = kvp.Value.RequestId;
                        return (kvp.Value.Result, kvp.Value.ErrorMessage);
                    }
                }
            }
            return (null, null);
        }
        
        /// <summary>
        /// Called once a final result has been reported. After this, a repeat of the same effect
        /// request id and code is treated as new and is sent to the host again.
        /// </summary>
        public static void RemoveRequest(string effectRequestId, string effectCode)
        {
            lock (PendingRequests)
            {
                // First try lookup via the mapping
                var key = (effectRequestId, effectCode);
                // The mapping path removes only the mapped entry. The scan path below removes
                // every entry matching the pair.
                if (EffectRequestToRequestId.TryGetValue(key, out string mappedRequestId))
                {
                    PendingRequests.Remove(mappedRequestId);
                    EffectRequestToRequestId.Remove(key);
                }
                else
                {
                    // Fallback: search by effectRequestId and effectCode
                    var toRemove = new List<string>();
                    foreach (var kvp in PendingRequests)
                    {
                        if (kvp.Value.EffectRequestId == effectRequestId && 
                            kvp.Value.EffectCode == effectCode)
                        {
                            toRemove.Add(kvp.Key);
                        }
                    }
                    // Keys are collected first because removing from a Dictionary while
                    // enumerating it throws.
                    foreach (var matchedKey in toRemove)
                    {
                        PendingRequests.Remove(matchedKey);
                    }
                }
            }
        }
        
        /// <summary>
        /// On the host, nothing is sent and the callback runs at once with true. On a client, this
        /// returns false without sending when the pair is already mapped, whether or not that
        /// request has finished.
        /// </summary>
        public static bool RequestTeleportFromHost(string effectCode, string effectRequestId, Vector3 position, float rotationYaw, int? targetPlayerActorId, Action<bool> callback)
        {
            if (GameHelpers.IsHost())
            {
                callback?.Invoke(true);
                return true;
            }
            
            // Unlike effect and spawn requests, the tracking key here is a new GUID.
            // HandleEffectResponse can therefore match the host's reply either by this GUID or
            // through the (effectRequestId, effectCode) mapping.
            string requestId = Guid.NewGuid().ToString();
            lock (PendingRequests)
            {
                if (EffectRequestToRequestId.ContainsKey((effectRequestId, effectCode)))
                {
                    return false;
                }
                // No RequestTime and no timeout coroutine are set up on this path. The entry stays
                // pending until a response for it arrives.
                PendingRequests[requestId] = new PendingSpawnRequest
                {
                    RequestId = requestId,
                    EffectRequestId = effectRequestId,
                    EffectCode = effectCode,
                    Callback = callback
                };
                // Update mapping for efficient lookup
                var key = (effectRequestId, effectCode);
                EffectRequestToRequestId[key] = requestId;
            }
            
            SendTeleportRequestToHost(requestId, effectCode, effectRequestId, position, rotationYaw, targetPlayerActorId);
            
            return true;
        }
        
        /// <summary>
        /// Polling entry point for generic effects. A first call sends the request and answers
        /// Retry after 500 ms. Later calls with the same request id report Retry while the request
        /// is pending, then Success or Failure once, and finally drop the entry.
        /// </summary>
        public static EffectResponse HandleClientHostRequest(EffectRequest request, string effectCode, Func<EffectRequest, EffectResponse> hostAction)
        {
            if (GameHelpers.IsHost())
            {
                return hostAction(request);
            }
            
            // A missing requestID gives a null key. ValueTuple equality accepts null, so all such
            // requests for one code share a single slot.
            string effectRequestId = request.requestID?.ToString();
            var (result, errorMessage) = GetRequestResultWithMessage(effectRequestId, effectCode);
            if (result != null)
            {
                // The entry is removed before the response is returned, so each result is reported
                // at most once.
                RemoveRequest(effectRequestId, effectCode);
                return result.Value
                    ? EffectResponse.Success(request.ID)
                    : EffectResponse.Failure(request.ID, errorMessage);
            }
            
            if (IsRequestPending(effectRequestId, effectCode))
            {
                // The 500 ms retry makes the caller poll again soon, which is how the host's
                // answer eventually reaches the viewer.
                return EffectResponse.Retry(request.ID, 500);
            }
            
            // The callback is empty because the result is read by polling, not through the
            // callback.
            bool sent = RequestEffectFromHost(request, effectCode, effectRequestId, (result) =>
            {
            });
            
            // When nothing new was sent because a request was already registered, the retry uses
            // the library's default delay instead of 500 ms.
            return sent ? EffectResponse.Retry(request.ID, 500) : EffectResponse.Retry(request.ID);
        }
        
        /// <summary>
        /// Sends an effect request to the host and registers a callback for the result.
        /// The host will execute the effect and send back the result via SpawnResponse.
        /// </summary>
        public static bool RequestEffectFromHost(EffectRequest request, string effectCode, string effectRequestId, Action<bool> callback)
        {
            if (GameHelpers.IsHost())
            {
                callback?.Invoke(true);
                return true;
            }
            
            lock (PendingRequests)
            {
                // Check mapping first for efficiency
                var key = (effectRequestId, effectCode);
                if (EffectRequestToRequestId.TryGetValue(key, out string existingRequestId))
                {
                    if (PendingRequests.TryGetValue(existingRequestId, out PendingSpawnRequest existing))
                    {
                        if (existing.Result != null)
                        {
                            callback?.Invoke(existing.Result.Value);
                            return true;
                        }
                        else
                        {
                            var originalCallback = existing.Callback;
                            // Callbacks are chained rather than replaced, so every caller waiting
                            // on the same pair hears the single host answer, in registration
                            // order.
                            existing.Callback = (result) =>
                            {
                                originalCallback?.Invoke(result);
                                callback?.Invoke(result);
                            };
                            return false;
                        }
                    }
                    // Mapping exists but request was removed, clean up mapping
                    EffectRequestToRequestId.Remove(key);
                }
            }
            
            // The request id reuses the effect request id when there is one. That lets the host
            // echo it back and HandleEffectResponse find the entry by direct lookup.
            string requestId = effectRequestId ?? Guid.NewGuid().ToString();
            var pendingRequest = new PendingSpawnRequest
            {
                RequestId = requestId,
                EffectCode = effectCode,
                EffectRequestId = effectRequestId,
                RequestTime = DateTime.Now,
                Callback = callback
            };
            
            // The lock is taken again here. Between the check above and this insert, another
            // caller for the same pair could also reach this point; the last writer's entry wins.
            lock (PendingRequests)
            {
                PendingRequests[requestId] = pendingRequest;
                // Create mapping from effectRequestId to requestId for efficient lookup
                var key = (effectRequestId, effectCode);
                EffectRequestToRequestId[key] = requestId;
            }
            
            SendEffectRequestToHost(requestId, effectCode, effectRequestId, request);
            
            // Any live MonoBehaviour is borrowed just to run the coroutine. If none is found, no
            // timeout is scheduled and the request waits for the host's reply only.
            var coroutineStart = UnityEngine.Object.FindAnyObjectByType<MonoBehaviour>();
            // After 5 seconds without an answer, the request is marked failed and its callback
            // gets false.
            coroutineStart?.StartCoroutine(TimeoutRequest(requestId, 5f));
            return true;
        }
        
        /// <summary>
        /// Same registration and chaining rules as RequestEffectFromHost. This method also scans
        /// entries when the mapping is missing, before deciding to send.
        /// </summary>
        public static bool RequestSpawnFromHost(string effectCode, string effectRequestId, int? itemId, int? monsterId, int? currencyAmount, float? speedMultiplier, long? staminaAmount, Action<bool> callback)
        {
            if (GameHelpers.IsHost())
            {
                callback?.Invoke(true);
                return true;
            }
            
            lock (PendingRequests)
            {
                // Check mapping first for efficiency
                var key = (effectRequestId, effectCode);
                if (EffectRequestToRequestId.TryGetValue(key, out string existingRequestId))
                {
                    if (PendingRequests.TryGetValue(existingRequestId, out PendingSpawnRequest existing))
                    {
                        if (existing.Result != null)
                        {
                            callback?.Invoke(existing.Result.Value);
                            return true;
                        }
                        else
                        {
                            var originalCallback = existing.Callback;
                            existing.Callback = (result) =>
                            {
                                originalCallback?.Invoke(result);
                                callback?.Invoke(result);
                            };
                            return false;
                        }
                    }
                    // Mapping exists but request was removed, clean up mapping
                    EffectRequestToRequestId.Remove(key);
                }
                
                // Fallback: search by effectRequestId and effectCode
                foreach (var kvp in PendingRequests)
                {
                    if (kvp.Value.EffectRequestId == effectRequestId && 
                        kvp.Value.EffectCode == effectCode)
                    {
                        // Update mapping for future lookups
                        EffectRequestToRequestId[key] = kvp.Value.RequestId;
                        if (kvp.Value.Result != null)
                        {
                            callback?.Invoke(kvp.Value.Result.Value);
                            return true;
                        }
                        else
                        {
                            var originalCallback = kvp.Value.Callback;
                            kvp.Value.Callback = (result) =>
                            {
                                originalCallback?.Invoke(result);
                                callback?.Invoke(result);
                            };
                            return false;
                        }
                    }
                }
            }
            
            // As with effect requests, the tracking id equals the effect request id when there is one.
            string requestId = effectRequestId ?? Guid.NewGuid().ToString();
            var pendingRequest = new PendingSpawnRequest
            {
                RequestId = requestId,
                EffectCode = effectCode,
                EffectRequestId = effectRequestId,
                RequestTime = DateTime.Now,
                Callback = callback
            };
            
            lock (PendingRequests)
            {
                PendingRequests[requestId] = pendingRequest;
                // Create mapping from effectRequestId to requestId for efficient lookup
                var key = (effectRequestId, effectCode);
                EffectRequestToRequestId[key] = requestId;
            }
            
            SendSpawnRequestToHost(requestId, effectCode, effectRequestId, itemId, monsterId, currencyAmount, speedMultiplier, staminaAmount);
            
            var coroutineStart = UnityEngine.Object.FindAnyObjectByType<MonoBehaviour>();
            coroutineStart?.StartCoroutine(TimeoutRequest(requestId, 5f));
            return true;
        }
        
        // Delegates to HandleEffectResponse
        public static void HandleSpawnResponse(string requestId, string effectRequestId, string effectCode, bool success, string errorMessage = null)
        {
            HandleEffectResponse(requestId, effectRequestId, effectCode, success, errorMessage);
        }
        
        /// <summary>
        /// Responses that match no tracked request are ignored. A response arriving after the
        /// timeout still overwrites Result, so a late success replaces the timeout's false. Each
        /// response runs the callback again.
        /// </summary>
        public static void HandleEffectResponse(string requestId, string effectRequestId, string effectCode, bool success, string errorMessage = null)
        {
            PendingSpawnRequest pendingRequest = null;
            lock (PendingRequests)
            {
                // First try direct lookup by requestId
                if (!PendingRequests.TryGetValue(requestId, out pendingRequest))
                {
                    // Fallback: search by effectRequestId and effectCode
                    // Try using the mapping first for efficiency
                    if (!string.IsNullOrEmpty(effectRequestId) && !string.IsNullOrEmpty(effectCode))
                    {
                        var key = (effectRequestId, effectCode);
                        if (EffectRequestToRequestId.TryGetValue(key, out string mappedRequestId))
                        {
                            if (PendingRequests.TryGetValue(mappedRequestId, out pendingRequest))
                            {
                                // Found via mapping
                            }
                        }
                    }
                }

                if (pendingRequest != null)
                {
                    pendingRequest.Result = success;
                    pendingRequest.ErrorMessage = errorMessage;
                    
                    if (pendingRequest.Callback != null)
                    {
                        // The callback runs while the lock is held. Monitor locks are re-entrant,
                        // so a callback may call back into this class on the same thread. A
                        // throwing callback does not stop Result from being recorded.
                        try
                        {
                            pendingRequest.Callback.Invoke(success);
                        }
                        catch (Exception)
                        {
                            // Ignore callback errors
                        }
                    }
                }
            }
        }
        
        private static void SendSpawnRequestToHost(string requestId, string effectCode, string effectRequestId, int? itemId, int? monsterId, int? currencyAmount, float? speedMultiplier, long? staminaAmount)
        {
            try
            {
                var localPlayer = GameHelpers.GetLocalPlayer();
                if (localPlayer == null) return;
                
                // The requester's current position is sent so the host can spawn near this player.
                // Indoor state travels with it.
                var currentPos = GameHelpers.GetCurrentPosition(localPlayer);
                bool isIndoors = GameHelpers.IsIndoor(localPlayer);
                
                // Any effect code not matched below is sent as "item". A null effectCode throws at
                // StartsWith and ends in the error log without sending.
                var spawnType = "item";
                if (effectCode == "spawnRandomItem" || effectCode.StartsWith("spawnItem_"))
                    spawnType = "item";
                else if (effectCode == "spawnMonster" || effectCode.StartsWith("spawnMonster_"))
                    spawnType = "monster";
                else if (effectCode == "addCurrency" || effectCode == "removeCurrency")
                    spawnType = "currency";
                else if (effectCode == "speedBoost" || effectCode == "slowDown")
                    spawnType = "speed";
                else if (effectCode == "restoreStamina" || effectCode == "drainStamina" || 
                         effectCode == "infiniteStamina" || effectCode == "noStamina")
                    spawnType = "stamina";
                
                var spawnRequest = new PriroTiaSpawnReq
                {
                    RequestId = requestId,
                    EffectCode = effectCode,
                    EffectRequestId = effectRequestId,
                    RequesterActorId = localPlayer.ActorID,
                    RequesterVoiceUID = GameHelpers.GetLocalVoiceUID(),
                    SpawnType = spawnType,
                    ItemId = itemId,
                    MonsterId = monsterId,
                    CurrencyAmount = currencyAmount,
                    SpeedMultiplier = speedMultiplier,
                    StaminaAmount = staminaAmount,
                    PositionX = currentPos.x,
                    PositionY = currentPos.y,
                    PositionZ = currentPos.z,
                    IsIndoor = isIndoors
                };
                
                PriroTiaMod.Instance.Logger.Msg($"[Client] Sending spawn request to host: EffectCode={effectCode}, SpawnType={spawnType}, ItemId={itemId}, MonsterId={monsterId}, Position=({currentPos.x}, {currentPos.y}, {currentPos.z})");
                PriroTiaNetworkHandler.SendSpawnRequest(spawnRequest);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Error($"SendSpawnRequestToHost error: {ex}");
            }
        }

        /// <summary>
        /// Teleports reuse the spawn message with SpawnType "teleport". The target position comes
        /// from the caller, not from the local player.
        /// </summary>
        private static void SendTeleportRequestToHost(string requestId, string effectCode, string effectRequestId, Vector3 position, float rotationYaw, int? targetPlayerActorId)
        {
            try
            {
                var localPlayer = GameHelpers.GetLocalPlayer();
                // Without a local player, nothing is sent. With no timeout on this path, the
                // tracked entry then stays pending.
                if (localPlayer == null) return;
                
                bool isIndoors = GameHelpers.IsIndoor(localPlayer);
                
                var spawnRequest = new PriroTiaSpawnReq
                {
                    RequestId = requestId,
                    EffectCode = effectCode,
                    EffectRequestId = effectRequestId,
                    RequesterActorId = localPlayer.ActorID,
                    RequesterVoiceUID = GameHelpers.GetLocalVoiceUID(),
                    SpawnType = "teleport",
                    PositionX = position.x,
                    PositionY = position.y,
                    PositionZ = position.z,
                    RotationYaw = rotationYaw,
                    TargetPlayerActorId = targetPlayerActorId,
                    IsIndoor = isIndoors
                };
                
                PriroTiaNetworkHandler.SendSpawnRequest(spawnRequest);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Error($"SendTeleportRequestToHost error: {ex}");
            }
        }
        
        private static void SendEffectRequestToHost(string requestId, string effectCode, string effectRequestId, EffectRequest request)
        {
            try
            {
                // Get the actual EffectRequest JSON string by serializing the request
                // The request contains actual code and arguments (not [id] format)
                string effectRequestJson;
                try
                {
                    // Use reflection to access the arguments field specifically
                    var argumentsField = typeof(ConnectorLib.JSON.EffectRequest).GetField("arguments", 
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (argumentsField != null)
                    {
                        var argumentsValue = argumentsField.GetValue(request);
                        PriroTiaMod.Instance.Logger.Msg($"[Client] SendEffectRequestToHost: EffectCode={effectCode}, RequestCode={request.code}, Arguments={JsonConvert.SerializeObject(argumentsValue)}");
                    }
                }
                catch (Exception ex)
                {
                    PriroTiaMod.Instance.Logger.Msg($"[Client] SendEffectRequestToHost: EffectCode={effectCode}, RequestCode={request.code}, Error logging arguments: {ex.Message}");
                }
                // The whole EffectRequest is serialized so the host can rebuild it with its
                // original code and arguments.
                effectRequestJson = JsonConvert.SerializeObject(request);
                
                var effectRequest = new PriroTiaEffectReq
                {
                    RequestId = requestId,
                    RequesterActorId = GameHelpers.GetLocalPlayer()?.ActorID,
                    RequesterVoiceUID = GameHelpers.GetLocalVoiceUID(),
                    EffectCode = effectCode,
                    EffectRequestId = effectRequestId,
                    EffectRequestJson = effectRequestJson
                };
                
                PriroTiaNetworkHandler.SendEffectRequest(effectRequest);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Error($"SendEffectRequestToHost error: {ex}");
            }
        }

        /// <summary>
        /// Runs on the Unity main thread through a coroutine. It changes only requests that are
        /// still pending, so an answer received within the timeout is never overwritten.
        /// </summary>
        private static System.Collections.IEnumerator TimeoutRequest(string requestId, float timeout)
        {
            yield return new UnityEngine.WaitForSeconds(timeout);
            
            lock (PendingRequests)
            {
                if (PendingRequests.TryGetValue(requestId, out PendingSpawnRequest pendingRequest))
                {
                    if (pendingRequest.IsPending)
                    {
                        pendingRequest.Result = false;
                        // Unlike the response path, a throwing callback here is not caught inside
                        // the coroutine.
                        pendingRequest.Callback?.Invoke(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles effect request on host/client. On client, sends request to host and waits for result.
        /// On host, executes locally immediately.
        /// </summary>
        public static EffectResponse HandleClientHostSpawnRequest(EffectRequest request, string effectCode, Func<EffectRequest, EffectResponse> hostAction, 
            int? itemId = null, int? monsterId = null)
        {
            if (GameHelpers.IsHost())
            {
                return hostAction(request);
            }
            
            string effectRequestId = request.requestID?.ToString();
            var (result, errorMessage) = GetRequestResultWithMessage(effectRequestId, effectCode);
            if (result != null)
            {
                RemoveRequest(effectRequestId, effectCode);
                return result.Value
                    ? EffectResponse.Success(request.ID)
                    : EffectResponse.Failure(request.ID, errorMessage);
            }
            
            if (IsRequestPending(effectRequestId, effectCode))
            {
                return EffectResponse.Retry(request.ID, 500);
            }
            
            bool sent = RequestSpawnFromHost(effectCode, effectRequestId, itemId, monsterId, null, null, null, (result) =>
            {
            });
            
            return sent ? EffectResponse.Retry(request.ID, 500) : EffectResponse.Retry(request.ID);
        }
        
        /// <summary>
        /// Handles teleport request on host/client. On client, sends request to host and waits for result.
        /// On host, executes locally immediately.
        /// </summary>
        public static EffectResponse HandleClientHostTeleportRequest(EffectRequest request, string effectCode, Func<EffectRequest, EffectResponse> hostAction, (UnityEngine.Vector3 position, float rotationYaw, int? targetPlayerActorId) teleportParams)
        {
            if (GameHelpers.IsHost())
            {
                return hostAction(request);
            }
            
            // With no requestID, a new GUID is made on every call. Such a call never matches an
            // earlier teleport and always sends a new one.
            string effectRequestId = request.requestID?.ToString() ?? Guid.NewGuid().ToString();
            var (result, errorMessage) = GetRequestResultWithMessage(effectRequestId, effectCode);
            if (result != null)
            {
                RemoveRequest(effectRequestId, effectCode);
                return result.Value
                    ? EffectResponse.Success(request.ID)
                    : EffectResponse.Failure(request.ID, errorMessage);
            }
            
            if (IsRequestPending(effectRequestId, effectCode))
            {
                return EffectResponse.Retry(request.ID, 500);
            }
            
            // Whether a new teleport is sent depends only on whether the pair is already mapped.
            // On a repeat this returns false and the poll falls back to the default retry delay.
            bool sent = RequestTeleportFromHost(effectCode, effectRequestId, teleportParams.position, teleportParams.rotationYaw, teleportParams.targetPlayerActorId, (result) =>
            {
            });
            
            return sent ? EffectResponse.Retry(request.ID, 500) : EffectResponse.Retry(request.ID);
        }
    }
}

using System;
using ConnectorLib.JSON;
using PriroTia.Common;
using PriroTia.Network;
using BepInEx.Logging;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Makes a player giant (2x size) for 10 seconds
    /// </summary>
    [Effect(new[] { "giant", "giant_.*" }, 10f, true)]
    public class Giant : Effect
    {
        // Hardcode scale multiplier for initial size
        // The scaling system will preserve this (captures actual scale at start)
        private const float ScaleMultiplier = 2f;
        
        private Vector3 _originalScale = Vector3.one;
        private int _targetActorID = -1;
        private bool _isTargetLocal = false;

        public Giant(PriroTiaMod mod, NetworkClient client) 
            : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // This effect can be stacked (different target players)
            string? targetVoiceUID = GameHelpers.GetTargetVoiceUIDFromRequest(request);
            // Requests without a target voice UID are keyed to the local player, so two such
            // requests count as the same target.
            string? uidForQueue = targetVoiceUID ?? GameHelpers.GetLocalVoiceUID();

            // Check if this specific target is already giant
            if (Mod.Scheduler.IsEffectActiveForTarget("giant", uidForQueue))
            {
                // Only one Giant per target at a time. A second request for the same player waits
                // instead of stacking a 4x scale.
                return EffectResponse.Retry(request.ID);
            }

            // Check if we're the host
            if (!GameHelpers.IsHost())
            {
                // Try to send request to host
                return ClientHostCommunication.HandleClientHostRequest(
                    request,
                    request.code ?? "giant",
                    (req) => EffectExecutor.ExecuteGiant(req, Mod.Logger));
            }

            // isZeroLatency is read here but not used anywhere else in Start.
            ProtoActor? targetPlayer = GameHelpers.GetTargetPlayer(request, out bool isZeroLatency, Mod.Logger);
            if (targetPlayer == null)
            {
                return EffectResponse.Failure(request.ID, "Target player not found.");
            }

            // Check if actor is dead - retry later
            if (targetPlayer.dead)
            {
                // A dead actor gets Retry rather than Failure, so the effect can still fire once
                // the player is alive again.
                return EffectResponse.Retry(request.ID);
            }

            var localPlayer = GameHelpers.GetLocalPlayer();
            // Cached for Stop. -1 means nothing was applied, and Stop then takes the fallback
            // path.
            _targetActorID = targetPlayer.ActorID;
            _isTargetLocal = (localPlayer != null && localPlayer.ActorID == targetPlayer.ActorID);

            try
            {
                // Store original scale
                _originalScale = targetPlayer.transform.localScale;

                // Double the size (2x)
                Vector3 newScale = _originalScale * ScaleMultiplier;
                // The host scales its own copy of the actor first. The broadcast below carries
                // only the multiplier, not this absolute scale.
                targetPlayer.transform.localScale = newScale;

                // Store original scale for restoration by NetworkPlayerController.Update()
                // This is needed because NetworkPlayerController.Update() interpolates remote players every frame
                PriroTia.Network.PriroTiaNetworkHandler.StoreOriginalScaleForActor(_targetActorID, _originalScale);

                // Send scale change to all players via network (host will apply to local player too)
                PriroTia.Network.PriroTiaNetworkHandler.SendScaleChangeToAllPlayers(_targetActorID, ScaleMultiplier, false, Mod.Logger);

                // The log text says 10 seconds. The actual length comes from the Effect attribute,
                // not from this line.
                Mod.Logger.Msg($"Giant: Made player (ActorID={_targetActorID}) giant for 10 seconds");

                // Show UI notification ONLY to the affected player (using effect type key for icon)
                if (_isTargetLocal)
                {
                    // Target is the host/local player - use local UI manager (ActorID already checked for "host")
                    EffectUIManager.ShowEffectNotification("Giant", 10f, Mod.Logger);
                }
                else
                {
                    // Target is another player - send network notification to that specific player
                    PriroTia.Network.PriroTiaNetworkHandler.SendEffectNotificationToPlayer(_targetActorID, "Giant", 10f, false, Mod.Logger);
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"Giant error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Stop can run without a successful Start, for example after a Retry or Failure.
                // In that case the ID is still -1 and nothing is restored here.
                if (_targetActorID >= 0)
                {
                    if (GameHelpers.IsHost())
                    {
                        // Host: Remove effect from local player using ActorID and send removal to all players via network
                        ProtoActor? targetPlayer = GameHelpers.GetProtoActorByActorID(_targetActorID);
                        if (targetPlayer != null)
                        {
                            // Restore original scale using tracked original scale (preserves custom scales)
                            Vector3 originalScaleToRestore;
                            // The tracked scale takes priority over _originalScale, which holds
                            // only this instance's value and defaults to (1,1,1) if Start never
                            // reached the capture.
                            if (PriroTiaNetworkHandler.TryGetStoredOriginalScale(_targetActorID, out originalScaleToRestore))
                            {
                                targetPlayer.transform.localScale = originalScaleToRestore;
                            }
                            else
                            {
                                // Fallback: use captured original scale if not tracked
                                targetPlayer.transform.localScale = _originalScale;
                            }
                        }

                        // The entry is cleared even when the actor is gone, so a stale scale can't
                        // be restored onto a later Giant for the same ActorID.
                        PriroTiaNetworkHandler.ClearStoredOriginalScale(_targetActorID);
                        // A multiplier of 0 together with the remove flag set to true means
                        // "restore", not "scale to zero".
                        PriroTiaNetworkHandler.SendScaleChangeToAllPlayers(_targetActorID, 0f, true, Mod.Logger);
                    }
                    else
                    {
                        // Client: Send removal request to host
                        PriroTiaNetworkHandler.SendScaleChangeRequestToHost(_targetActorID, 0f, true);
                    }

                    // Hide UI notification ONLY for the affected player
                    var localPlayer = GameHelpers.GetLocalPlayer();
                    if (localPlayer != null && localPlayer.ActorID == _targetActorID)
                    {
                        // This is the local player, hide UI locally (ActorID check works for host, no special "host" case)
                        EffectUIManager.RemoveEffect("Giant", Mod.Logger);
                    }
                    else
                    {
                        // This is another player, send network request to hide their UI
                        PriroTia.Network.PriroTiaNetworkHandler.SendEffectNotificationToPlayer(_targetActorID, "Giant", 0f, true, Mod.Logger);
                    }

                    // Resetting the ID makes a repeated Stop on this instance a no-op for this
                    // branch.
                    _targetActorID = -1;
                }
                else
                {
                    // Fallback: try remove-specific request if we didn't cache target
                    if (!GameHelpers.IsHost() && request?.code != null)
                    {
                        // 6 is the length of "giant_". For example, "giant_abc" becomes
                        // "giantRemove_abc", while a bare "giant" becomes plain "giantRemove".
                        string removeCode = request.code.StartsWith("giant_")
                            ? "giantRemove_" + request.code.Substring(6)
                            : "giantRemove";
                        ClientHostCommunication.HandleClientHostRequest(CloneRequestWithCode(request, removeCode), removeCode,
                            (req) => EffectExecutor.ExecuteGiantRemove(req, Mod.Logger));
                    }
                }
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"Giant Stop error: {ex}");
            }

            // Finished is returned even after an exception, so the scheduler always releases the
            // effect.
            return EffectResponse.Finished(request.ID);
        }

        // Builds a request that differs only in its code. Start and Stop use it to forward a
        // removal to the host under the remove code.
        public static EffectRequest CloneRequestWithCode(EffectRequest request, string code)
        {
            var cloned = new EffectRequest
            {
                id = request.id,
                code = code,
                requestID = request.requestID,
                duration = request.duration
            };
            // The arguments field is accessed by reflection. If EffectRequest has no public
            // instance field with that name, the clone is sent without arguments.
            var argsField = typeof(EffectRequest).GetField("arguments", 
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (argsField != null)
            {
                var argsValue = argsField.GetValue(request);
                if (argsValue != null)
                {
                    // The same arguments object is assigned to the clone, so the original and the
                    // clone share one instance.
                    argsField.SetValue(cloned, argsValue);
                }
            }
            return cloned;
        }
    }
}

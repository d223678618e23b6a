using UnityEngine;
using ConnectorLib.JSON;
using Mimic.Actors;
using PriroTia.Network;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new[] { "small", "small_.*" }, 10f, true)]
    public class Small : Effect
    {
        private const float ScaleMultiplier = 0.5f; // 50% size
        private Vector3 _originalScale = Vector3.one;
        private int _targetActorID = -1;
        private bool _isTargetLocal = false;

        public Small(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // Debounce: if this same effect is already active (started by either effect or effectVariations path), retry
            string targetUID = GameHelpers.GetTargetVoiceUIDFromRequest(request) ?? GameHelpers.GetLocalVoiceUID();
            // The check uses the base code "small", so a variant such as "small_x" is also retried
            // while the effect is running on the same target.
            if (Mod.Scheduler.IsEffectActiveForTarget("small", targetUID))
            {
                return EffectResponse.Retry(request.ID);
            }

            // Check if request needs to be sent to host (for non-host players)
            if (!GameHelpers.IsHost())
            {
                // A non-host hands the request to the host and returns the host's result, and no
                // local state is set, so Stop on this instance later takes the -1 path.
                return ClientHostCommunication.HandleClientHostRequest(request, request.code ?? "small", (req) => 
                    EffectExecutor.ExecuteSmall(req, Mod.Logger));
            }
            
            // Get target player (host knows where players actually are)
            ProtoActor? targetPlayer = GameHelpers.GetTargetPlayer(request, out bool isRandom, Mod.Logger);
            if (targetPlayer == null)
            {
                return EffectResponse.Failure(request.ID, "Target player not found.");
            }

            // Check if target is dead
            if (targetPlayer.dead)
            {
                // A dead target gets Retry rather than Failure, so the request is attempted again
                // later.
                return EffectResponse.Retry(request.ID); // Try again later
            }
            
            // Check if target is local player
            ProtoActor? localPlayer = GameHelpers.GetLocalPlayer();
            // These fields are set before the try block, so if scaling throws, Stop still clears
            // using this actor ID.
            _targetActorID = targetPlayer.ActorID;
            // This is false when there is no local player, so the notice is then sent over the
            // network.
            _isTargetLocal = localPlayer != null && localPlayer.ActorID == targetPlayer.ActorID;

            try
            {
                // Store original scale
                _originalScale = targetPlayer.transform.localScale;
                
                // Scale player to 50% size
                targetPlayer.transform.localScale = _originalScale * ScaleMultiplier;
                
                // Store original scale for this actor (for potential restoration)
                PriroTiaNetworkHandler.StoreOriginalScaleForActor(_targetActorID, _originalScale);
                
                // Broadcast scale change to all players so they can see it
                PriroTiaNetworkHandler.SendScaleChangeToAllPlayers(_targetActorID, ScaleMultiplier, isRemoval: false, Mod.Logger);
                Mod.Logger.Msg($"Small: Made player (ActorID={_targetActorID}) small for 10 seconds");
                
                // Show UI (only if this is the local player)
                if (_isTargetLocal)
                {
                    EffectUIManager.ShowEffectNotification("Small", 10f, Mod.Logger);
                }
                else
                {
                    // Send notification to specific remote player
                    PriroTiaNetworkHandler.SendEffectNotificationToPlayer(_targetActorID, "Small", 10f, isRemoval: false, Mod.Logger);
                }
                
                return EffectResponse.Success(request.ID);
            }
            catch (System.Exception ex)
            {
                Mod.Logger.Error($"Small error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            // Clear using stored actor ID (works even if player left)
            try
            {
                // -1 means Start never picked a target on this instance, either because it
                // returned early or because it forwarded the request to the host.
                if (_targetActorID >= 0)
                {
                    if (GameHelpers.IsHost())
                    {
                        // Restore from stored original scale
                        ProtoActor? targetPlayer = GameHelpers.GetProtoActorByActorID(_targetActorID);
                        if (targetPlayer != null)
                        {
                            // The value stored by actor ID is tried first, and the instance field
                            // is used only when nothing is stored for this actor.
                            if (PriroTiaNetworkHandler.TryGetStoredOriginalScale(_targetActorID, out Vector3 restoredScale))
                            {
                                targetPlayer.transform.localScale = restoredScale;
                            }
                            else
                            {
                                targetPlayer.transform.localScale = _originalScale; // Fallback (e.g. stored from Start)
                            }
                        }
                        // The stored scale is cleared and the reset is broadcast even when the
                        // actor is no longer found, so other players do not keep the half-size
                        // scale.
                        PriroTiaNetworkHandler.ClearStoredOriginalScale(_targetActorID);
                        PriroTiaNetworkHandler.SendScaleChangeToAllPlayers(_targetActorID, 0f, isRemoval: true, Mod.Logger);
                    }
                    else
                    {
                        PriroTiaNetworkHandler.SendScaleChangeRequestToHost(_targetActorID, 0f, isRemoval: true);
                    }
                    
                    // Clear UI (only if this was the local player)
                    ProtoActor? localPlayer = GameHelpers.GetLocalPlayer();
                    if (localPlayer != null && localPlayer.ActorID == _targetActorID)
                    {
                        EffectUIManager.RemoveEffect("Small", Mod.Logger);
                    }
                    else
                    {
                        // A remote target gets a clear message, with 0 as the duration because
                        // clearNotification is true.
                        PriroTiaNetworkHandler.SendEffectNotificationToPlayer(_targetActorID, "Small", 0f, isRemoval: true, Mod.Logger);
                    }
                    
                    // This is reset so a second Stop does not restore or broadcast again.
                    _targetActorID = -1; // Clear stored actor ID
                }
                else
                {
                    // Fallback: if targetActorID is -1, request might need to go to host
                    // This shouldn't happen if target was found, but handle it gracefully
                    if (!GameHelpers.IsHost() && request != null && request.code != null)
                    {
                        // Substring(6) drops the six-character "small_" prefix, so "small_abc"
                        // becomes "smallRemove_abc"; any other code becomes plain "smallRemove".
                        string removeRequestCode = request.code.StartsWith("small_") 
                            ? "smallRemove_" + request.code.Substring(6) 
                            : "smallRemove";
                        ClientHostCommunication.HandleClientHostRequest(Giant.CloneRequestWithCode(request, removeRequestCode), removeRequestCode, (req) => 
                            EffectExecutor.ExecuteSmallRemove(req, Mod.Logger));
                    }
                    // If we're host and targetActorID is -1, target was not found, so nothing to clear
                }
            }
            catch (System.Exception ex)
            {
                Mod.Logger.Error($"Small Stop error: {ex}");
            }
            
            // Finished is returned even after an error is logged, so the effect always ends.
            return EffectResponse.Finished(request.ID); // Effect duration ended
        }
    }
}

using ConnectorLib.JSON;
using PriroTia.Network;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    // Effect: Bind
    // Bind effect - prevents the target player from moving
    // Duration: 5 seconds
    [EffectAttribute("bind", 5f)]
    public class Bind : Effect
    {
        public Bind(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Starts the Bind effect.
        /// Die Host/Client-Entscheidung erfolgt über HandleClientHostRequest.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            string handlerCode = request.code ?? "bind";
            // This matches the 5f passed to the attribute.
            float durationSeconds = 5f; // Bind Effekt dauert 5 Sekunden

            return PriroTia.Network.ClientHostCommunication.HandleClientHostRequest(
                request,
                handlerCode,
                (req) => EffectExecutor.ExecuteBind(req, durationSeconds, Mod.Logger));
        }

        /// <summary>
        /// Stops the Bind effect.
        /// </summary>
        public override EffectResponse Stop(EffectRequest request)
        {
            // Any exception in the stop path is logged, and the request still reports Finished.
            try
            {
                // Check network context
                if (!GameHelpers.IsHost())
                {
                    // Client-side: Stop request from timer; remove bind locally
                    ProtoActor targetPlayerClient = GameHelpers.GetTargetPlayer(request, out bool isNearbyCopyClient, Mod.Logger);
                    ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
                    
                    // A client only releases its own player. If the target is someone else,
                    // nothing is undone locally, but the host is still notified below.
                    if (targetPlayerClient != null && localPlayer != null && targetPlayerClient.ActorID == localPlayer.ActorID)
                    {
                        // Unbind sofort
                        localPlayer.CancelDontMove();
                        localPlayer.UnblockInput(InputBlockReason.SystemMenu);
                        EffectUIManager.RemoveEffect("Bind", Mod.Logger);
                        Mod.Logger?.Msg($"[BIND_DEBUG_V2] Bind Stop (client-local): Removed bind immediately for ActorID={localPlayer.ActorID}");
                    }
                    
                    // Notify Host about timer expiration for cleanup
                    if (request != null && request.code != null)
                    {
                        // Substring(5) strips the "bind_" prefix, so "bind_3" becomes
                        // "bindRemove_3". Any other code becomes plain "bindRemove".
                        string handlerCode = request.code.StartsWith("bind_") ? "bindRemove_" + request.code.Substring(5) : "bindRemove";
                        // The request is cloned with the remove code so the host routes it to the
                        // remove handler instead of bind.
                        PriroTia.Network.ClientHostCommunication.HandleClientHostRequest(
                            Giant.CloneRequestWithCode(request, handlerCode),
                            handlerCode,
                            (req) => EffectExecutor.ExecuteBindRemove(req, Mod.Logger));
                    }
                    
                    // A client returns here, so the host-side removal below never runs on a
                    // client.
                    return EffectResponse.Finished(request.ID, null);
                }

                // Host-side: Find target player and remove bind
                ProtoActor thisActor = GameHelpers.GetTargetPlayer(request, out bool isNearbyCopy, Mod.Logger);
                
                if (thisActor != null)
                {
                    // Without a VActor, nothing is dispelled and no update is sent. The request
                    // still finishes.
                    VActor vActor = GameHelpers.GetVActor(thisActor) as VActor;
                    if (vActor != null)
                    {
                        // Remove bind
                        StatusEffectHelper.DispelCCEffect(vActor, "Bind", Mod.Logger);
                        Mod.Logger?.Msg($"[BIND_DEBUG_V2] Bind Stop: Removing bind from ActorID={thisActor.ActorID}");
                        
                        // Sende Update an alle Multiplayer-Clients für den betroffenen Spieler
                        PriroTia.Network.PriroTiaNetworkHandler.SendBindStateToPlayer(
                            thisActor.ActorID, true, Mod.Logger);
                        
                        // Prüfe ob es der lokale Spieler ist
                        ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
                        // UI removal depends on who was bound. The host clears its own UI, and a
                        // remote target gets a notification with a duration of 0.
                        if (localPlayer != null && localPlayer.ActorID == thisActor.ActorID)
                        {
                            // Host ist der Target - UI-Update lokal
                            EffectUIManager.RemoveEffect("Bind", Mod.Logger);
                        }
                        else
                        {
                            // Remote-Spieler (Client): UI-Update per Benachrichtigung
                            PriroTia.Network.PriroTiaNetworkHandler.SendEffectNotificationToPlayer(
                                thisActor.ActorID, "Bind", 0f, true, Mod.Logger);
                        }
                    }
                }
            }
            catch (Exception ex) 
            { 
                Mod.Logger.Error($"Bind Stop error: {ex}"); 
            }
            
            // Stop always reports Finished, even when no target was found or an error was logged.
            return EffectResponse.Finished(request.ID, null);
        }
    }
}

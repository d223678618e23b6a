using System;
using System.Linq;
using HarmonyLib;
using Mimic.Actors;
using UnityEngine;
using ConnectorLib.JSON;
using System.Reflection;
using ReluProtocol.C2S;
using BepInEx.Logging;
using System.Collections.Generic;
using PriroTia.Helpers;

namespace PriroTia.Harmony
{
    /// <summary>
    /// Target chosen at runtime through GetTargetMethod, because OnPacket is non-public and
    /// overloaded by packet type.
    /// </summary>
    [HarmonyPatch]
    public static class PlayerJoinPatch
    {
        [HarmonyTargetMethod]
        private static MethodBase? GetTargetMethod()
        {
            // Target GameMainBase.OnPacket(JoinServerSig) - handles C2S player join packets (server side)
            Type? gameMainBaseType = typeof(GameMainBase);
            if (gameMainBaseType == null) {
                return null;
            }

            // The parameter type array selects the JoinServerSig overload; without it the lookup
            // on an overloaded name could be ambiguous.
            MethodBase? method = gameMainBaseType.GetMethod("OnPacket", 
                BindingFlags.NonPublic | BindingFlags.Instance, 
                null, new Type[] { typeof(JoinServerSig) }, null);
            
            return method;
        }
        
        /// <summary>
        /// Runs after the game has handled the join, so the player is already known to the game
        /// when effects are registered.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(JoinServerSig sig)
        {
            if (sig == null) {
                return;
            }
            
            // Exceptions are caught and logged so a failure here cannot break the game's own join
            // handling.
            try {
                long playerUID = sig.playerUID;
                ulong steamID = sig.steamID;
                string playerName = sig.nickName ?? "Unknown";
                string voiceUID = sig.voiceUID ?? "Unknown";
                
                // Skip if effects were already created for this player
                if (PriroTiaMod.Instance != null && 
                    PriroTiaMod.Instance.HasCreatedEffectsForPlayer(voiceUID))
                {
                    return;
                }
                
                // Skip if this is the local player
                if (PriroTiaMod.Instance != null && 
                    PriroTiaMod.Instance.IsLocalPlayer(steamID))
                {
                    return;
                }
                
                // Send the player's effects to PriroTia
                PlayerEventHelpers.SendPlayerJoinEvent(voiceUID, playerName, playerUID);
                
                // Add player to tracking
                if (PriroTiaMod.Instance != null)
                {
                    PriroTiaMod.Instance.AddPlayerToTracking(voiceUID, steamID, playerName);
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Error($"PlayerJoinPatch error: {ex}");
            }
        }
    }

    [HarmonyPatch]
    public static class PlayerLeavePatch
    {
        [HarmonyTargetMethod]
        private static MethodBase? GetTargetMethod()
        {
            // Target GameMainBase.OnPacket(LeaveServerSig) - handles C2S player leave packets (server side)
            Type? gameMainBaseType = typeof(GameMainBase);
            if (gameMainBaseType == null) {
                return null;
            }

            // The LeaveServerSig overload of the same OnPacket method that the join patch uses.
            MethodBase? method = gameMainBaseType.GetMethod("OnPacket", 
                BindingFlags.NonPublic | BindingFlags.Instance, 
                null, new Type[] { typeof(LeaveServerSig) }, null);
            
            return method;
        }
        
        [HarmonyPostfix]
        private static void Postfix(LeaveServerSig sig)
        {
            if (sig == null) {
                return;
            }
            
            try {
                ulong steamID = sig.steamID;
                string playerName = sig.nickName ?? "Unknown";
                
                // Try to get voiceUID from the signal using reflection since we don't know the exact field name
                string voiceUID = "Unknown";
                
                // voiceUID is read by reflection, as a field first and then a property, and stays
                // "Unknown" if neither exists.
                System.Reflection.FieldInfo? voiceUIDField = sig.GetType().GetField("voiceUID", BindingFlags.Public | BindingFlags.Instance);
                if (voiceUIDField != null) {
                    voiceUID = voiceUIDField.GetValue(sig)?.ToString() ?? "Unknown";
                } else {
                    // Try property if not a field
                    System.Reflection.PropertyInfo? voiceUIDProperty = sig.GetType().GetProperty("voiceUID", BindingFlags.Public | BindingFlags.Instance);
                    if (voiceUIDProperty != null) {
                        voiceUID = voiceUIDProperty.GetValue(sig)?.ToString() ?? "Unknown";
                    }
                }
                
                PriroTiaMod.Instance?.Logger.Msg($"[Player Leave] Name: '{playerName}', SteamID: {steamID}, VoiceUID: '{voiceUID}'");
                
                // If voiceUID is still unknown, try to get it from the SteamID mapping
                if (voiceUID == "Unknown" && PriroTiaMod.Instance != null) {
                    voiceUID = PriroTiaMod.Instance!.GetVoiceUIDFromSteamID(steamID);
                    if (voiceUID != "Unknown") {
                        PriroTiaMod.Instance?.Logger.Msg($"[Player Leave] Found VoiceUID from SteamID mapping: {voiceUID}");
                    }
                }
                
                // Only send remove event if we have a valid voiceUID (effects were actually created)
                if (voiceUID != "Unknown") {
                    PlayerEventHelpers.SendPlayerLeaveEvent(voiceUID, playerName);
                    
                    // Remove player from tracking
                    if (PriroTiaMod.Instance != null) {
                        PriroTiaMod.Instance!.RemovePlayerFromTracking(voiceUID, steamID);
                    }
                } else {
                    PriroTiaMod.Instance?.Logger.Warning($"PlayerLeavePatch: Could not get VoiceUID for {playerName} (SteamID: {steamID}), effects may not be removed");
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Error($"PlayerLeavePatch error: {ex}");
            }
        }
    }

    internal static class PlayerEventHelpers
    {
        /// <summary>
        /// Builds the full effect list for one player. The leave path rebuilds the same list so
        /// removal sends ids matching those added, provided tracking has not changed in between.
        /// </summary>
        internal static List<Dictionary<string, object>> CreatePlayerEffects(string voiceUID, string playerName)
        {
            var effects = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    // Effect ids are "<clone>_<voiceUID>", so each player's copy of a base effect
                    // has its own id.
                    ["effectID"] = $"healPlayer_{voiceUID}",
                    ["name"] = $"Heal {playerName}",
                    ["clone"] = "healPlayer",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"damagePlayer_{voiceUID}",
                    ["name"] = $"Damage {playerName}",
                    ["clone"] = "damagePlayer",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"fullHealPlayer_{voiceUID}",
                    ["name"] = $"Full Heal {playerName}",
                    ["clone"] = "fullHealPlayer",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"giant_{voiceUID}",
                    ["name"] = $"Giant {playerName}",
                    ["clone"] = "giant",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"small_{voiceUID}",
                    ["name"] = $"Small {playerName}",
                    ["clone"] = "small",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"restoreStamina_{voiceUID}",
                    ["name"] = $"Restore Stamina {playerName}",
                    ["clone"] = "restoreStamina",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"drainStamina_{voiceUID}",
                    ["name"] = $"Drain Stamina {playerName}",
                    ["clone"] = "drainStamina",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"infiniteStamina_{voiceUID}",
                    ["name"] = $"Infinite Stamina {playerName}",
                    ["clone"] = "infiniteStamina",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"noStamina_{voiceUID}",
                    ["name"] = $"No Stamina {playerName}",
                    ["clone"] = "noStamina",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"speedBoostPlayer_{voiceUID}",
                    ["name"] = $"Speed Boost {playerName}",
                    ["clone"] = "speedBoostPlayer",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                },
                new Dictionary<string, object>
                {
                    ["effectID"] = $"slowDownPlayer_{voiceUID}",
                    ["name"] = $"Slow Down {playerName}",
                    ["clone"] = "slowDownPlayer",
                    ["args"] = new Dictionary<string, object?>
                    {
                        ["voiceUID"] = voiceUID
                    }
                }
            };

            // Create teleport effects in both directions between the new player
            // and every currently tracked player.
            var trackedPlayerNames = PriroTiaMod.Instance?.GetTrackedPlayerNamesSnapshot() ?? new Dictionary<string, string>();

            string localVoiceUID = GameHelpers.GetLocalVoiceUID();
            ProtoActor? localPlayer = GameHelpers.GetLocalPlayer();
            string? localName = localPlayer?.nickName
                ?? localPlayer?.netSyncActorData?.actorName
                ?? localPlayer?.gameObject?.name;

            // The local player is added as a teleport target unless it is the player being built.
            if (!string.IsNullOrWhiteSpace(localVoiceUID) && localVoiceUID != voiceUID)
            {
                trackedPlayerNames[localVoiceUID] = string.IsNullOrWhiteSpace(localName) ? localVoiceUID : localName;
            }

            // With no other players the list keeps only the 11 personal effects. Each other player
            // adds 2 teleports: with 3 others, 11 + 6 = 17.
            if (trackedPlayerNames.Count > 0)
            {
                foreach (KeyValuePair<string, string> target in trackedPlayerNames)
                {
                    // Empty keys and the player's own key are skipped, so no one teleports to
                    // themselves.
                    if (string.IsNullOrEmpty(target.Key) || target.Key == voiceUID)
                    {
                        continue;
                    }

                    string targetName = string.IsNullOrWhiteSpace(target.Value) ? target.Key : target.Value;

                    // Both directions are added so either player can be sent to the other.
                    effects.Add(CreateTeleportPairEffect(voiceUID, playerName, target.Key, targetName));
                    effects.Add(CreateTeleportPairEffect(target.Key, targetName, voiceUID, playerName));
                }
            }

            return effects;
        }

        /// <summary>
        /// The id holds both voiceUIDs, source first, so A-to-B and B-to-A stay distinct.
        /// </summary>
        private static Dictionary<string, object> CreateTeleportPairEffect(string sourceVoiceUID, string sourceName, string destinationVoiceUID, string destinationName)
        {
            return new Dictionary<string, object>
            {
                ["effectID"] = $"teleportPlayerToPlayer_{sourceVoiceUID}_{destinationVoiceUID}",
                ["name"] = $"Teleport {sourceName} to {destinationName}",
                ["clone"] = "teleportPlayerToPlayer",
                ["args"] = new Dictionary<string, object?>
                {
                    ["sourceVoiceUID"] = sourceVoiceUID,
                    ["destinationVoiceUID"] = destinationVoiceUID
                }
            };
        }

        internal static void SendPlayerJoinEvent(string voiceUID, string playerName, long playerUID)
        {
            try {
                // When not connected the event is dropped, not queued; a later reconnect does not
                // resend it.
                if (PriroTiaMod.Instance?.Client == null || !PriroTiaMod.Instance.Client.Connected)
                {
                    PriroTiaMod.Instance?.Logger.Warning($"[Player Join Event] Cannot send event for {playerName} - Client is null or not connected");
                    return;
                }

                List<Dictionary<string, object>> effects = CreatePlayerEffects(voiceUID, playerName);
                PriroTiaMod.Instance?.Logger.Msg($"[Player Join Event] Creating {effects.Count} effects for player {playerName} (VoiceUID: {voiceUID})");

                // Create an RPC request for addEffects
                var rpcRequest = new RpcRequest
                {
                    type = ResponseType.RPC,
                    method = "addEffects",
                    args = new object[] {
                        new Dictionary<string, object>
                        {
                            // The "internal" flag travels with the effects payload in the
                            // addEffects call.
                            ["internal"] = true,
                            ["effects"] = effects
                        }
                    },
                };

                // Send the event through the client
                PriroTiaMod.Instance.Client.Send(rpcRequest);
                
                PriroTiaMod.Instance?.Logger.Msg($"[Player Join Event] Successfully sent createEffect event for {playerName}");
            }
            catch (Exception ex) {
                PriroTiaMod.Instance?.Logger.Error($"SendPlayerJoinEvent error for {playerName}: {ex}");
            }
        }

        internal static void SendPlayerLeaveEvent(string voiceUID, string playerName) 
        {
            try {
                // When not connected, removal is skipped without logging, unlike the join path.
                if (PriroTiaMod.Instance?.Client == null || !PriroTiaMod.Instance.Client.Connected)
                {
                    return;
                }

                // The effect list is rebuilt from current tracking, so teleport pairs with players
                // who left in the meantime are not in this removal list.
                List<Dictionary<string, object>> effects = CreatePlayerEffects(voiceUID, playerName);
                    
                // Create an RPC request for removeEffect
                var rpcRequest = new RpcRequest
                {
                    type = ResponseType.RPC,
                    method = "removeEffect",
                    args = new object[] {
                        new Dictionary<string, object>
                        {
                            ["internal"] = true,
                            ["effects"] = effects
                        }
                    },
                };

                // Send the event through the client
                PriroTiaMod.Instance.Client.Send(rpcRequest);
            }
            catch (Exception ex) {
                PriroTiaMod.Instance?.Logger.Error($"SendPlayerLeaveEvent error: {ex}");
            }
        }
    }
}

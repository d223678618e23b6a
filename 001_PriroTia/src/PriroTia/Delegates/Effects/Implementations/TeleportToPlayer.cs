using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using PriroTia.Network;
using Mimic.Actors;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// The pattern entry matches the pair codes that GetPlayerKeyFromPairCode parses.
    /// </summary>
    [EffectAttribute("teleportToPlayer", "teleportPlayerToPlayer", "teleportPlayerToPlayer_.*")]
    public class TeleportToPlayer : Effect
    {
        public TeleportToPlayer(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // A request with a null code is handled under the plain teleportToPlayer name.
            return ClientHostCommunication.HandleClientHostRequest(
                request,
                request.code ?? "teleportToPlayer",
                ProcessTeleportToPlayer
            );
        }

        private EffectResponse ProcessTeleportToPlayer(EffectRequest request)
        {
            try
            {
                // The source player (who will be teleported) - get from arguments or use requester
                ProtoActor sourcePlayer = ResolvePlayerArgument(request, "sourceVoiceUID")
                                       ?? GameHelpers.GetRequesterPlayer(request, Mod.Logger)
                                       ?? GameHelpers.GetLocalPlayer();

                // A missing or dead source returns Retry rather than Failure, so the request can
                // be tried again later.
                if (sourcePlayer == null || sourcePlayer.dead)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // The destination player (where to teleport to) - get from arguments or use random player
                ProtoActor destinationPlayer = ResolvePlayerArgument(request, "destinationVoiceUID");

                // A destination that was named but could not be resolved also ends up here, so it
                // quietly becomes a random pick.
                if (destinationPlayer == null)
                {
                    // fall back to random player if no destination specified
                    List<ProtoActor> validTargets = GameHelpers.GetAllPlayers()
                        .Where(p => p != null && p.ActorID != sourcePlayer.ActorID && !p.dead)
                        .ToList();

                    if (validTargets.Count == 0)
                    {
                        Mod.Logger.Msg("TeleportToPlayer: No valid destination players found");
                        return EffectResponse.Failure(request.ID, "No other players found");
                    }

                    // Pick random destination player
                    destinationPlayer = validTargets[UnityEngine.Random.Range(0, validTargets.Count)];
                }

                // This is only reachable for a named destination, because random picks already
                // exclude dead players.
                if (destinationPlayer == null || destinationPlayer.dead)
                {
                    return EffectResponse.Failure(request.ID, "Destination player not found");
                }

                // The random pool never contains the source, so this guards named pairs that
                // resolve to the same player.
                if (destinationPlayer.ActorID == sourcePlayer.ActorID)
                {
                    return EffectResponse.Failure(request.ID, "Source and destination players must be different");
                }

                // Get the destination player's current position using VActor
                VActor destinationVActor = GameHelpers.GetVActor(destinationPlayer) as VActor;
                if (destinationVActor == null)
                {
                    Mod.Logger.Error("TeleportToPlayer: Destination player VActor is null");
                    return EffectResponse.Failure(request.ID, "Destination player not found");
                }

                VActor sourceVActor = GameHelpers.GetVActor(sourcePlayer) as VActor;
                if (sourceVActor == null)
                {
                    Mod.Logger.Error("TeleportToPlayer: Source player VActor is null");
                    return EffectResponse.Failure(request.ID, "Source player not found");
                }

                // Get destination position (no offset)
                ReluProtocol.PosWithRot destinationPosition = destinationVActor.Position.Clone();

                // Teleport the source player to the destination player's position
                sourceVActor.Teleport(destinationPosition, TeleportReason.Teleporting);

                Mod.Logger.Msg($"TeleportToPlayer: Teleported ActorID={sourcePlayer.ActorID} to ActorID={destinationPlayer.ActorID} at ({destinationPosition.x}, {destinationPosition.y}, {destinationPosition.z})");

                // Show notification to the source player (who was teleported)
                ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
                // The teleported player is notified directly when it is this client. Any other
                // player is notified by RPC.
                if (localPlayer != null && localPlayer.ActorID == sourcePlayer.ActorID)
                {
                    EffectUIManager.ShowInstantNotification("Teleport To Player", Mod.Logger);
                }
                else
                {
                    // Send RPC to source player to show notification
                    PriroTiaNetworkHandler.SendEffectNotificationToPlayer(sourcePlayer.ActorID, "Teleport To Player", 0f, false, Mod.Logger);
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"TeleportToPlayer error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        private ProtoActor ResolvePlayerArgument(EffectRequest request, string argumentName)
        {
            JToken arguments = GameHelpers.GetArgumentsFromRequest(request);
            string voiceUid = null;

            if (arguments is JObject jsonArgs)
            {
                voiceUid = jsonArgs[argumentName]?.ToString();
            }

            // An explicit argument takes priority over the key in the code. Blank or
            // whitespace-only values count as missing.
            if (string.IsNullOrWhiteSpace(voiceUid))
            {
                voiceUid = GetPlayerKeyFromPairCode(request?.code, argumentName);
            }

            if (string.IsNullOrWhiteSpace(voiceUid))
            {
                return null;
            }

            // Prefer VoiceUID lookup, then fall back to display name from CC UI selections.
            ProtoActor resolvedPlayer = GameHelpers.GetPlayerByVoiceUID(voiceUid);
            if (resolvedPlayer == null)
            {
                resolvedPlayer = GameHelpers.GetPlayerByDisplayName(voiceUid);
            }

            return resolvedPlayer;
        }

        private string GetPlayerKeyFromPairCode(string effectCode, string argumentName)
        {
            if (string.IsNullOrWhiteSpace(effectCode) || !effectCode.StartsWith("teleportPlayerToPlayer_"))
            {
                return null;
            }

            // Pair codes have the form teleportPlayerToPlayer_<source>_<destination> and are split
            // at the first underscore, so a source key cannot contain an underscore but a
            // destination key can. For example, "teleportPlayerToPlayer_ab_cd_e" gives source "ab"
            // and destination "cd_e".
            string payload = effectCode.Substring("teleportPlayerToPlayer_".Length);
            int separatorIndex = payload.IndexOf('_');
            // Rejects a payload with no underscore (-1), an empty source (0) or an empty
            // destination (underscore as the last character).
            if (separatorIndex <= 0 || separatorIndex >= payload.Length - 1)
            {
                return null;
            }

            string sourceKey = payload.Substring(0, separatorIndex);
            string destinationKey = payload.Substring(separatorIndex + 1);

            if (string.Equals(argumentName, "sourceVoiceUID", StringComparison.Ordinal))
            {
                return sourceKey;
            }

            if (string.Equals(argumentName, "destinationVoiceUID", StringComparison.Ordinal))
            {
                return destinationKey;
            }

            // Any other argument name has no key in the code.
            return null;
        }
    }
}

/*
 * Host-side halves of two effects, each working on the requesting player or, if none is found, the
 * local player. RandomTeleport moves that player to a random teleporter in the same indoor or
 * outdoor setting, and PuppetSwap trades positions with a matching puppet.
 */
using ConnectorLib.JSON;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    public partial class RandomTeleport
    {
        /// <summary>Host: moves the requester (else the local player) to a random teleporter, else up to 10 away.</summary>
        private EffectResponse ProcessRandomTeleport(EffectRequest request)
        {
            ProtoActor player = GameHelpers.GetRequesterPlayer(request, Mod.Logger) ?? GameHelpers.GetLocalPlayer();
            // A missing or dead player is answered with Retry, not Failure, so the request can be
            // tried again.
            if (player == null || player.dead) return EffectResponse.Retry(request.ID);
            var teleporters = GameHelpers.GetTeleporterPositions(GameHelpers.IsIndoor(player));
            // With no teleporters, the player moves by a random offset of up to 10 on each
            // horizontal axis and keeps the same height.
            Vector3 target = teleporters.Count > 0 ? teleporters[UnityEngine.Random.Range(0, teleporters.Count)]
                : player.transform.position + new Vector3(UnityEngine.Random.Range(-10f, 10f), 0f, UnityEngine.Random.Range(-10f, 10f));
            GameHelpers.TeleportPlayer(player, target);
            return EffectResponse.Success(request.ID);
        }
    }

    public partial class PuppetSwap
    {
        /// <summary>Host: the requester (else the local player) and its best-matching puppet trade places.</summary>
        private EffectResponse ProcessPuppetSwapAsHost(EffectRequest request)
        {
            ProtoActor player = GameHelpers.GetRequesterPlayer(request, Mod.Logger) ?? GameHelpers.GetLocalPlayer();
            ProtoActor puppet = player == null ? null : FindMatchingPuppet(player);
            // This covers both a missing player and a player with no matching puppet.
            if (puppet == null) return EffectResponse.Failure(request.ID);
            // The position is read before the teleport, so the puppet goes to where the player
            // stood.
            Vector3 from = player.transform.position;
            GameHelpers.TeleportPlayer(player, puppet.transform.position);
            puppet.transform.position = from;
            // The swapped puppet is kept in swappedPuppet after the swap.
            swappedPuppet = puppet;
            return EffectResponse.Success(request.ID);
        }
    }
}

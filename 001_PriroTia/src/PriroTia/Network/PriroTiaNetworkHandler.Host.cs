using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;
using UnityEngine;

namespace PriroTia.Network
{
    public static partial class PriroTiaNetworkHandler
    {
        /// <summary>
        /// Host: runs a client's spawn or teleport request as that client's effect (a bare teleport
        /// moves the requester to the sent position) and answers the client with the result.
        /// </summary>
        private static void ProcessSpawnRequestOnHost(PriroTiaSpawnReq request)
        {
            var effectRequest = new EffectRequest { code = request.EffectCode, requestID = request.EffectRequestId };
            GameHelpers.SetRequesterIdentityOnRequest(effectRequest, request.RequesterActorId, request.RequesterVoiceUID);
            var requester = GameHelpers.GetPlayerByActorID(request.RequesterActorId ?? 0);
            EffectResponse response = request.SpawnType == "teleport" && request.TargetPlayerActorId == null && requester != null
                ? Teleport(requester, new Vector3(request.PositionX, request.PositionY, request.PositionZ), effectRequest)
                : PriroTiaMod.Instance.EffectLoader.TryGetEffect(request.EffectCode, out Effect effect) ? effect.Start(effectRequest) : null;
            SendSpawnResponse(new PriroTiaSpawnRes { RequestId = request.RequestId, EffectRequestId = request.EffectRequestId, EffectCode = request.EffectCode, Success = response?.status == EffectStatus.Success, ErrorMessage = response?.message, ActorId = request.RequesterActorId });
        }

        private static EffectResponse Teleport(Mimic.Actors.ProtoActor player, Vector3 position, EffectRequest request)
        {
            GameHelpers.TeleportPlayer(player, position);
            return EffectResponse.Success(request.ID);
        }
    }
}

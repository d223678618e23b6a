using System;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using System.Threading.Tasks;

namespace BepinControl.Effects
{
    /// <summary>
    /// Moves the local player above a randomly chosen extraction point, through the same host
    /// "player_teleport" message as the player-to-player teleport.
    /// </summary>
    public class PlayerTeleportToExtractionEffect : BaseEffect
    {
        public PlayerTeleportToExtractionEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        public override CrowdResponse Execute()
        {
            bool isRandom = request.code.ToLowerInvariant().Contains("random");

            int localActor = HelperUtils.LocalActorNumber;

            PlayerAvatar localAvatar = HelperUtils.FindPlayerAvatarByNumber(localActor, false, isRandom).Result;
            if (localAvatar == null)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Player is unable to be teleported.");
            }

            PhotonView localPV = localAvatar.GetComponent<PhotonView>();
            if (localPV == null)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Player is unable to be teleported.");
            }

            int localActorId = HelperUtils.ActorNumberOf(localPV);

            var tcs = new TaskCompletionSource<CrowdResponse.Status>();

            // Registered before the extraction point lookup, so every return after this point must
            // remove it, including the one for no extraction point.
            RPCCommands.MessageHandler.AddResponder(request.id, (status) => {
                tcs.SetResult(status);
            });

            try
            {
                ExtractionPoint extractionPoint = HelperUtils.FindRandomExtractionPoint().Result;

                if (extractionPoint == null)
                {
                    RPCCommands.MessageHandler.RemoveResponder(request.id);
                    return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "No Extraction Points found.");
                }

                Vector3 pos = extractionPoint.transform.position;
                // Lifted 5 units above the point, so an extraction point at y=2 sends the player
                // to y=7, above its geometry.
                pos.y += 5f;

                // Teleport the player through RPC to the host
                RPCCommands.MessageHandler.SendMessageToHost("player_teleport", request.id, localActor, localActorId, new()
                {
                    {"position", new { x = pos.x, y = pos.y, z = pos.z } }
                });

                // Blocks for up to SERVER_TIMEOUT. With no reply the request returns RETRY, and
                // the host may still move the player afterwards.
                if (!tcs.Task.Wait(CrowdDelegates.SERVER_TIMEOUT))
                {
                    RPCCommands.MessageHandler.RemoveResponder(request.id);
                    return CreateResponse(CrowdResponse.Status.STATUS_RETRY, "");
                }

                CrowdResponse.Status result = tcs.Task.Result;

                if (result == CrowdResponse.Status.STATUS_SUCCESS)
                {
                    // The notice is queued to the game thread because MissionUI is a Unity object.
                    PriroTiaMod.ActionQueue.Enqueue(() =>
                    {
                        MissionUI missionUI = MyBox.Singleton<MissionUI>.Instance;
                        if (isRandom)
                        {
                            missionUI?.MissionText("CC Teleported " + HelperUtils.OwnerNameOf(localPV) + " to Extractor!", Color.red, Color.red, 1f);
                        }
                    });
                }

                RPCCommands.MessageHandler.RemoveResponder(request.id);

                return CreateResponse(result, "");
            }
            catch (Exception)
            {
                RPCCommands.MessageHandler.RemoveResponder(request.id);
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Failed to heal player");
            }
        }
    }
}

using System;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Reflection;

namespace BepinControl.Effects
{
    /// <summary>
    /// Viewer effect that moves the local player to another player's position, with the move itself
    /// carried out on the host.
    /// </summary>
    public class PlayerTeleportEffect : BaseEffect
    {
        public PlayerTeleportEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        /// <summary>
        /// Host-side handler for a "player_teleport" message; it always answers the sender through
        /// SendResponse, with failure on any exception.
        /// </summary>
        public static async Task Trigger(RPCCommands.MessageHandler.NetworkMessage message)
        {
            try
            {
                int num = message.targetActor;

                // Expects payload["position"] to be an object with x, y and z; a missing key or a
                // non-numeric value throws and is reported as failure.
                var position = (JObject)message.payload["position"];
                Vector3 target = new Vector3(
                   (float)position["x"],
                   (float)position["y"],
                   (float)position["z"]
               );

                // TaskCompletionSource to wait for game thread logic
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                // Looked up off the game thread, so the reflection reads below run here and the
                // captured values go into the queued actions.
                PlayerAvatar playerAvatar = await HelperUtils.FindPlayerAvatarByNumber(num, false, false);
                if (playerAvatar == null)
                {
                    RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE, "Player could not be teleported.");
                    return;
                }

                // Read the private isDisabled field via reflection
                FieldInfo isDeadField = typeof(PlayerAvatar).GetField("isDisabled", BindingFlags.Instance | BindingFlags.NonPublic);
                // A missing field counts as alive, so only the avatar is spawned and the death
                // head stays where it is.
                bool isDead = isDeadField != null && (bool)isDeadField.GetValue(playerAvatar);

                FieldInfo field = typeof(PlayerAvatar).GetField("playerDeathHead", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                PlayerDeathHead deathHead = field?.GetValue(playerAvatar) as PlayerDeathHead;

                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        // A disabled player also has a death head object, which is moved along
                        // with the avatar so both end up at the target.
                        if (isDead && deathHead != null)
                        {
                            PhysGrabObject phys = deathHead.GetComponent<PhysGrabObject>();
                            if (phys != null)
                            {
                                phys.Teleport(target, playerAvatar.transform.rotation);
                            }
                        }

                        // Spawn runs on the game thread through ActionQueue because Unity objects
                        // must not be touched from this async context.
                        playerAvatar.Spawn(target, playerAvatar.transform.rotation, false);
                        // TrySetResult lets a second completion on the same tcs pass without
                        // throwing; only the first result counts.
                        tcs.TrySetResult(true);  // success!
                    }
                    catch (Exception ex)
                    {
                        PriroTiaMod.mls.LogError($"Error reviving player: {ex}");
                        tcs.TrySetResult(false);
                    }
                });

                // Same teleport is queued a second time; tcs already holds the first result, so
                // this run changes nothing in the response.
                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        if (isDead && deathHead != null)
                        {
                            PhysGrabObject phys = deathHead.GetComponent<PhysGrabObject>();
                            if (phys != null)
                            {
                                phys.Teleport(target, playerAvatar.transform.rotation);
                            }
                        }

                        playerAvatar.Spawn(target, playerAvatar.transform.rotation, false);
                        tcs.TrySetResult(true);  // success!
                    }
                    catch (Exception ex)
                    {
                        PriroTiaMod.mls.LogError($"Error reviving player: {ex}");
                        tcs.TrySetResult(false);
                    }
                });

                // Wait for the game thread result
                bool success = await tcs.Task;

                RPCCommands.MessageHandler.SendResponse(
                    message.id,
                    message.senderID,
                    success ? CrowdResponse.Status.STATUS_SUCCESS : CrowdResponse.Status.STATUS_FAILURE,
                    ""
                );
            }
            catch (Exception ex)
            {
                // Any failure before the queue, such as a bad payload, ends up here and the sender
                // still gets a failure reply.
                PriroTiaMod.mls.LogInfo($"Failed to revive player: {ex}");
                RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE, "");
            }
        }

        /// <summary>
        /// Runs on the requesting client; it blocks while it waits for the host's reply and returns
        /// RETRY if none arrives within SERVER_TIMEOUT.
        /// </summary>
        public override CrowdResponse Execute()
        {
            // Any effect code that contains "random" in any letter case turns on the on-screen
            // notice and is also passed to the avatar lookup.
            bool isRandom = request.code.ToLowerInvariant().Contains("random");

            // -------------------------------
            // Get Avatars
            // -------------------------------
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

            // Picks a target other than the local actor id; with no other player it returns null
            // and the request fails.
            PlayerAvatar targetAvatar = HelperUtils.FindRandomAvatar(localActorId).Result;
            if (targetAvatar == null)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Player is unable to be teleported.");
            }

            PhotonView targetPV = targetAvatar.GetComponent<PhotonView>();
            if (targetPV == null)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Player is unable to be teleported.");
            }


            // The position is read now, so the player is sent to where the target stood at request
            // time, not where it is on arrival.
            Vector3 pos = targetAvatar.transform.position;

            var tcs = new TaskCompletionSource<CrowdResponse.Status>();

            // The responder is registered before the message is sent so that a quick host reply
            // cannot come back with no handler. Every exit path removes it again.
            RPCCommands.MessageHandler.AddResponder(request.id, (status) => {
                // SetResult throws if a second response arrives for the same id, so the responder
                // must be removed after the first one.
                tcs.SetResult(status);
            });

            try
            {
                // Teleport the player through RPC to the host
                RPCCommands.MessageHandler.SendMessageToHost("player_teleport", request.id, localActor, localActorId, new()
                {
                    {"position", new { x = pos.x, y = pos.y, z = pos.z } }
                });

                // On timeout the responder is removed and RETRY lets the request be sent again
                // later. The host may still carry out the move.
                if (!tcs.Task.Wait(CrowdDelegates.SERVER_TIMEOUT))
                {
                    RPCCommands.MessageHandler.RemoveResponder(request.id);
                    return CreateResponse(CrowdResponse.Status.STATUS_RETRY, "");
                }

                CrowdResponse.Status result = tcs.Task.Result;

                if (result == CrowdResponse.Status.STATUS_SUCCESS)
                {
                    // The notice is shown only after the host confirms success, and only for
                    // random requests.
                    PriroTiaMod.ActionQueue.Enqueue(() =>
                    {
                        MissionUI missionUI = MyBox.Singleton<MissionUI>.Instance;
                        if (isRandom)
                        {
                            missionUI?.MissionText("CC Teleported " + HelperUtils.OwnerNameOf(localPV) + " to " + HelperUtils.OwnerNameOf(targetPV) + "!", Color.red, Color.red, 1f);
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

using Newtonsoft.Json;
using Photon.Pun;
using static BepinControl.RPCCommands;
using System;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Status = BepinControl.CrowdResponse.Status;

namespace BepinControl.Effects
{
    /// <summary>
    /// Revives a dead player. Execute sends "player_revive" to the host, and Trigger performs the
    /// revive there.
    /// </summary>
    public class PlayerReviveEffect : BaseEffect
    {
        public PlayerReviveEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        /// <summary>
        /// Runs on the host. It revives the avatar and then queues two full heals. The response
        /// reflects only the Revive call.
        /// </summary>
        public static async Task Trigger(MessageHandler.NetworkMessage message)
        {
            try
            {
                int targetPlayerNumber = message.targetActor;
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                // Looked up with the same false flag that Execute uses. A null result is answered
                // with FAILURE.
                var playerAvatar = await HelperUtils.FindPlayerAvatarByNumber(targetPlayerNumber, false, false);
                if (playerAvatar == null)
                {
                    MessageHandler.SendResponse(message.id, message.senderID, Status.STATUS_FAILURE, "Player is not dead.");
                    return;
                }

                // The revive is queued before the heal actions, so with the queue run in order the
                // heals come after it.
                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        playerAvatar.Revive(true);
                        tcs.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        PriroTiaMod.mls.LogError($"Error reviving player: {ex}");
                        tcs.TrySetResult(false);
                    }
                });

                // Health is looked up after the revive is queued, so this can return before the
                // revive action has run.
                var playerHealth = await HelperUtils.FindPlayerHealthByAvatarNumber(targetPlayerNumber);

                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        if (playerHealth != null)
                        {
                            // Access private health via reflection
                            var healthField = typeof(PlayerHealth).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance);
                            var maxHealthField = typeof(PlayerHealth).GetField("maxHealth", BindingFlags.NonPublic | BindingFlags.Instance);
                            int healthValue = (int)healthField.GetValue(playerHealth);
                            int maxHealthValue = (int)maxHealthField.GetValue(playerHealth);
                            // The heal amount is maxHealth, enough to refill from zero.
                            playerHealth.HealOther(maxHealthValue, true);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                });

                // A second identical heal, queued after the first. Errors in either heal are
                // swallowed and do not change the response.
                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        if (playerHealth != null)
                        {
                            // Access private health via reflection
                            var healthField = typeof(PlayerHealth).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance);
                            var maxHealthField = typeof(PlayerHealth).GetField("maxHealth", BindingFlags.NonPublic | BindingFlags.Instance);
                            int healthValue = (int)healthField.GetValue(playerHealth);
                            int maxHealthValue = (int)maxHealthField.GetValue(playerHealth);
                            playerHealth.HealOther(maxHealthValue, true);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                });

                // Only the revive outcome decides SUCCESS. The heals are not awaited.
                bool success = await tcs.Task;
                MessageHandler.SendResponse(message.id, message.senderID, success ? Status.STATUS_SUCCESS : Status.STATUS_FAILURE);
            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogInfo($"Failed to revive player: {ex}");
                MessageHandler.SendResponse(message.id, message.senderID, Status.STATUS_FAILURE);
            }
        }

        /// <summary>
        /// Runs on the client. It blocks until the host answers or SERVER_TIMEOUT passes.
        /// </summary>
        public override CrowdResponse Execute()
        {
            bool random = request.code.ToLowerInvariant().Contains("random");
            var desiredTarget = HelperUtils.LocalActorNumber;

            var ownerPV = HelperUtils.FindPlayerAvatarByNumber(desiredTarget, false, random).Result;
            if (ownerPV == null)
            {
                return CreateResponse(Status.STATUS_FAILURE, "Failed to find player, are they alive?");
            }

            var photonView = ownerPV.GetComponent<PhotonView>();
            if (photonView == null)
            {
                return CreateResponse(Status.STATUS_FAILURE, "Failed to find player, are they alive?");
            }

            // An active, enabled PhotonView is treated as a living player, so the revive is
            // refused.
            if (photonView.isActiveAndEnabled)
            {
                return CreateResponse(Status.STATUS_FAILURE, "Player is not dead. Cannot revive the living.");
            }

            int targetActor = HelperUtils.ActorNumberOf(photonView);

            // block until host responds or timeout
            var tcs = new TaskCompletionSource<Status>();
            // The responder is registered before sending, so an early host reply is not lost.
            MessageHandler.AddResponder(request.id, (Status s) => { tcs.SetResult(s); });

            try
            {
                // No payload is sent. The host needs only the target actor.
                MessageHandler.SendMessageToHost("player_revive", request.id, desiredTarget, targetActor);

                if (!tcs.Task.Wait(CrowdDelegates.SERVER_TIMEOUT))
                {
                    MessageHandler.RemoveResponder(request.id);
                    return CreateResponse(Status.STATUS_RETRY);
                }

                Status result = tcs.Task.Result;
                MessageHandler.RemoveResponder(request.id);

                // show mission HUD for random target
                if (random)
                {
                    // A revive of the local player shows no HUD text.
                    PriroTiaMod.ActionQueue.Enqueue(() =>
                    {
                        var mui = MyBox.Singleton<MissionUI>.Instance;
                        mui?.MissionText("CC Revived " + HelperUtils.OwnerNameOf(photonView), Color.green, Color.green, 1f);
                    });
                }

                return CreateResponse(result);
            }
            catch (Exception e)
            {
                MessageHandler.RemoveResponder(request.id);
                return CreateResponse(Status.STATUS_FAILURE, "Failed to revive player");
            }
        }
    }
}

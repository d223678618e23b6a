using Photon.Pun;
using Photon.Realtime;
using static BepinControl.RPCCommands;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static BepinControl.CrowdResponse;
using Status = BepinControl.CrowdResponse.Status;
using System.Threading.Tasks;

namespace BepinControl.Effects
{
    /// <summary>
    /// Heals a player by a fixed amount. Execute runs on the requesting client and sends
    /// "player_heal" to the host, and Trigger runs on the host and applies the heal.
    /// </summary>
    public class PlayerHealEffect : BaseEffect
    {
        public PlayerHealEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        /// <summary>
        /// Runs on the host. Every path ends by sending a response to message.senderID under
        /// message.id, so the requester's waiting task can complete.
        /// </summary>
        public static async Task Trigger(MessageHandler.NetworkMessage message)
        {
            try
            {
                // The payload carries a float (Execute sends 100.0f), and Convert.ToInt32 turns it
                // into an int, so 100.0 becomes 100.
                int amount = Convert.ToInt32(message.payload["amount"]);
                int targetPlayerNumber = message.targetActor;
                // RunContinuationsAsynchronously keeps the code after "await tcs.Task" from
                // running inline inside the queued action when it sets the result.
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                string responseMessage = "";
                try
                {
                    var playerHealth = await HelperUtils.FindPlayerHealthByAvatarNumber(targetPlayerNumber);

                    if (playerHealth != null)
                    {
                        // Health is read and changed only inside the queued action, and the
                        // outcome comes back through tcs.
                        PriroTiaMod.ActionQueue.Enqueue(() =>
                        {
                            try
                            {
                                // Access private health via reflection
                                var healthField = typeof(PlayerHealth).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance);
                                var maxHealthField = typeof(PlayerHealth).GetField("maxHealth", BindingFlags.NonPublic | BindingFlags.Instance);
                                int healthValue = (int)healthField.GetValue(playerHealth);
                                int maxHealthValue = (int)maxHealthField.GetValue(playerHealth);
                                // A player already at full health gets FAILURE with a reason, not
                                // SUCCESS for a heal that changes nothing.
                                if (maxHealthValue != healthValue)
                                {
                                    playerHealth.HealOther(amount, true);
                                    tcs.TrySetResult(true);
                                }
                                else
                                {
                                    responseMessage = "Player is already at full health.";
                                    tcs.TrySetResult(false);
                                }
                                return;
                            }
                            catch (Exception ex)
                            {
                                PriroTiaMod.mls.LogError($"PlayerHealEffect error: {ex}");
                                tcs.TrySetResult(false);
                            }
                        });

                        bool success = await tcs.Task;
                        MessageHandler.SendResponse(message.id, message.senderID, success ? Status.STATUS_SUCCESS : Status.STATUS_FAILURE, responseMessage);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"PlayerHealEffect error: {ex}");
                }

                // Reached when no PlayerHealth was found for the target actor, or when the lookup
                // or queueing threw.
                MessageHandler.SendResponse(message.id, message.senderID, Status.STATUS_FAILURE);
            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError("Player Heal error: " + ex.Message + "\n" + ex.StackTrace);
                // message itself may be null here, so id and senderID fall back to 0.
                MessageHandler.SendResponse(message?.id ?? 0, message?.senderID ?? 0, Status.STATUS_FAILURE);
            }
        }

        /// <summary>
        /// Runs on the client. It blocks until the host answers or SERVER_TIMEOUT passes, and a
        /// timeout returns RETRY.
        /// </summary>
        public override CrowdResponse Execute()
        {
            // A code containing "random" is passed to the avatar lookup, and the HUD text then
            // names the healed player.
            bool random = request.code.ToLowerInvariant().Contains("random");
            var desiredTarget = HelperUtils.LocalActorNumber;
            var ownerPV = HelperUtils.FindPlayerAvatarByNumber(desiredTarget, true, random).Result;
            if (ownerPV == null)
            {
                return CreateResponse(Status.STATUS_FAILURE, "Player is unable to be healed.");
            }

            var photonView = ownerPV.GetComponent<PhotonView>();
            if (photonView == null)
            {
                return CreateResponse(Status.STATUS_FAILURE, "Player is unable to be healed.");
            }
            // The host finds the PlayerHealth to heal by this actor, not by desiredTarget.
            int targetActor = HelperUtils.ActorNumberOf(photonView);

            var tcs = new TaskCompletionSource<Status>();
            // The responder is registered before sending, so a fast host reply still finds a
            // listener.
            MessageHandler.AddResponder(request.id, s => tcs.SetResult(s));

            try
            {
                MessageHandler.SendMessageToHost("player_heal", request.id, desiredTarget, targetActor, new Dictionary<string, object>
                {
                    { "amount", 100.0f }
                });

                if (!tcs.Task.Wait(CrowdDelegates.SERVER_TIMEOUT))
                {
                    // The responder is removed on every exit path so nothing stays registered
                    // under request.id.
                    MessageHandler.RemoveResponder(request.id);
                    return CreateResponse(Status.STATUS_RETRY);
                }

                Status result = tcs.Task.Result;
                if (result == Status.STATUS_SUCCESS)
                {
                    // The HUD text goes through the action queue, like the other game-object
                    // access.
                    PriroTiaMod.ActionQueue.Enqueue(() =>
                    {
                        if (random)
                        {
                            var ui = MyBox.Singleton<MissionUI>.Instance;
                            ui?.MissionText("CC Healed " + HelperUtils.OwnerNameOf(photonView) + "!", Color.red, Color.red, 1f);
                        }
                        else
                        {
                            var ui = MyBox.Singleton<MissionUI>.Instance;
                            ui?.MissionText("CC Healed", Color.green, Color.green, 1f);
                        }
                    });
                }

                MessageHandler.RemoveResponder(request.id);
                return CreateResponse(result);
            }
            catch (Exception e)
            {
                MessageHandler.RemoveResponder(request.id);
                return CreateResponse(Status.STATUS_FAILURE, "Failed to heal player");
            }
        }
    }
}

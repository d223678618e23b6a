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
    /// Deals a fixed amount of damage. Execute sends "player_hurt" to the host, and Trigger applies
    /// it there.
    /// </summary>
    public class PlayerHurtEffect : BaseEffect
    {
        public PlayerHurtEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        public static async Task Trigger(MessageHandler.NetworkMessage message)
        {
            try
            {
                // Execute sends 25.0f, which becomes the int 25 here.
                int amount = Convert.ToInt32(message.payload["amount"]);
                int targetPlayerNumber = message.targetActor;
                string responseMessage = "";

                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                try
                {
                    var playerHealth = await HelperUtils.FindPlayerHealthByAvatarNumber(targetPlayerNumber);

                    if (playerHealth != null)
                    {
                        PriroTiaMod.ActionQueue.Enqueue(() =>
                        {
                            try
                            {
                                // Access private health via reflection
                                var healthField = typeof(PlayerHealth).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance);
                                int curHealth = (int)healthField.GetValue(playerHealth);
                                // Damage is applied only if the player keeps at least 1 health, so
                                // this effect never kills. At 30 health a hit of 25 leaves 5 and
                                // goes through. At 25 health it is refused.
                                if (curHealth - amount >= 1)
                                {
                                    playerHealth.HurtOther(amount, playerHealth.transform.position, false, -1);
                                    tcs.TrySetResult(true);
                                }
                                else
                                {
                                    responseMessage = "Player requires at least 26 health.";
                                    tcs.TrySetResult(false);
                                }
                            }
                            catch (Exception ex)
                            {
                                PriroTiaMod.mls.LogError($"Error healing player: {ex}");
                                // Setting false here still lets the awaiting code send a FAILURE
                                // response, instead of leaving it waiting.
                                tcs.TrySetResult(false);
                            }
                            return;
                        });

                        bool success = await tcs.Task;
                        MessageHandler.SendResponse(message.id, message.senderID, success ? Status.STATUS_SUCCESS : Status.STATUS_FAILURE, responseMessage);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"PlayerHurtEffect error: {ex}");
                }

                // Reached when no PlayerHealth was found, or when the lookup or queueing threw.
                MessageHandler.SendResponse(message.id, message.senderID, Status.STATUS_FAILURE);
            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError("Player Hurt error: " + ex.Message + "\n" + ex.StackTrace);
                // message may be null here, so id and senderID fall back to 0.
                MessageHandler.SendResponse(message?.id ?? 0, message?.senderID ?? 0, Status.STATUS_FAILURE);
            }
        }

        public override CrowdResponse Execute()
        {
            bool random = request.code.ToLowerInvariant().Contains("random");
            var desiredTarget = HelperUtils.LocalActorNumber;
            // Only the local-player form checks the INVINCIBLE timer. Random targets go to the
            // host without this check.
            if (!random)
            {
                if (TimedThread.isRunning(TimedType.INVINCIBLE))
                {
                    return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE);
                }
            }

            var ownerPV = HelperUtils.FindPlayerAvatarByNumber(desiredTarget, true, random).Result;
            if (ownerPV == null)
            {
                return CreateResponse(Status.STATUS_FAILURE, "Player is unable to be hurt.");
            }

            var photonView = ownerPV.GetComponent<PhotonView>();
            if (photonView == null)
            {
                return CreateResponse(Status.STATUS_FAILURE, "Player is unable to be hurt.");
            }
            // The host resolves the target's PlayerHealth from this actor number.
            int targetActor = HelperUtils.ActorNumberOf(photonView);

            var tcs = new TaskCompletionSource<Status>();
            // The responder is registered before sending, so an early host reply is not lost.
            MessageHandler.AddResponder(request.id, s => tcs.SetResult(s));

            try
            {
                MessageHandler.SendMessageToHost("player_hurt", request.id, desiredTarget, targetActor, new Dictionary<string, object>
                {
                    { "amount", 25.0f }
                });

                if (!tcs.Task.Wait(CrowdDelegates.SERVER_TIMEOUT))
                {
                    // On timeout the responder is removed and RETRY lets the request be tried
                    // again.
                    MessageHandler.RemoveResponder(request.id);
                    return CreateResponse(Status.STATUS_RETRY);
                }

                Status result = tcs.Task.Result;
                if (result == Status.STATUS_SUCCESS)
                {
                    PriroTiaMod.ActionQueue.Enqueue(() =>
                    {
                        if (random)
                        {
                            var ui = MyBox.Singleton<MissionUI>.Instance;
                            ui?.MissionText("CC Damage " + HelperUtils.OwnerNameOf(photonView) + "!", Color.red, Color.red, 1f);
                        }
                        else
                        {
                            var ui = MyBox.Singleton<MissionUI>.Instance;
                            ui?.MissionText("CC Damage Taken", Color.red, Color.red, 1f);
                        }
                    });
                }

                MessageHandler.RemoveResponder(request.id);
                return CreateResponse(result);
            }
            catch (Exception e)
            {
                MessageHandler.RemoveResponder(request.id);
                return CreateResponse(Status.STATUS_FAILURE, "Failed to hurt player");
            }
        }
    }
}

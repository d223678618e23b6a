using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static BepinControl.RPCCommands;
using UnityEngine;
using System;
using Photon.Pun;

namespace BepinControl.Effects
{
    /// <summary>
    /// This effect damages a random valuable.
    /// </summary>
    public class DamageRandomValuableEffect : BaseEffect
    {
        // Constructor for handling destroy requests
        public DamageRandomValuableEffect(ControlClient client, CrowdRequest request)
            : base(client, request)
        {
        }
        /// <summary>
        /// Runs on the host: breaks one random valuable within 5 units of the target player and
        /// answers the sender.
        /// </summary>
        public static async Task Trigger(MessageHandler.NetworkMessage message)
        {
            try
            {
                int targetActor = message.targetActor;
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                string responseMessage = "";

                PlayerHealth playerHealth = await HelperUtils.FindPlayerHealthByAvatarNumber(targetActor);
                if (playerHealth == null)
                {
                    RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE, "Unable to find valuable to damage.");
                    return;
                }

                PhotonView targetPhotonView = playerHealth.GetComponent<PhotonView>();

                // The health component found must belong to the requested actor; otherwise the
                // request fails before anything is queued.
                if (targetPhotonView == null || HelperUtils.ActorNumberOf(targetPhotonView) != targetActor)
                {
                    RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE, "Unable to find valuable to damage.");
                    return;
                }

                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        // Collects the colliders in the sphere; a valuable with several colliders
                        // is added once because the set holds each root object only once.
                        Collider[] itemColliders = Physics.OverlapSphere(playerHealth.transform.position, 5f);

                        HashSet<GameObject> itemObjects = new HashSet<GameObject>();
                        foreach (Collider collider in itemColliders)
                        {
                            // Only grabbable objects whose root name contains "Valuable" count as
                            // valuables.
                            if (collider.CompareTag("Phys Grab Object"))
                            {
                                Transform rootTransform = collider.transform.root;

                                if (rootTransform.name.Contains("Valuable"))
                                {
                                    itemObjects.Add(rootTransform.gameObject);
                                }
                            }
                        }

                        if (itemObjects.Count > 0)
                        {
                            List<GameObject> itemList = itemObjects.ToList();
                            // The upper bound is exclusive for integers, so every index from 0 to
                            // Count - 1 can be chosen.
                            int randomIndex = UnityEngine.Random.Range(0, itemList.Count);
                            GameObject randomItem = itemList[randomIndex];

                            PhysGrabObjectImpactDetector impactDetector = randomItem.GetComponent<PhysGrabObjectImpactDetector>();
                            if (impactDetector != null)
                            {
                                impactDetector.BreakHeavy(randomItem.transform.position, false);
                                tcs.TrySetResult(true);
                            }
                            else
                            {
                                // A valuable without an impact detector cannot be broken and gives
                                // a plain failure.
                                tcs.TrySetResult(false);
                            }
                        }
                        else
                        {
                            // Set before the result so the reply after the await carries this
                            // message.
                            responseMessage = "Unable to find valuable to damage.";
                            tcs.TrySetResult(false);
                        }
                    }
                    catch (Exception e)
                    {
                        PriroTiaMod.mls.LogError($"Error damaging valuable: {e}");
                        tcs.TrySetResult(false);
                    }
                });

                bool result = await tcs.Task;
                // Reads responseMessage only after the await, so it sees any value the queued
                // action wrote.
                RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, result ? CrowdResponse.Status.STATUS_SUCCESS : CrowdResponse.Status.STATUS_FAILURE, responseMessage);
            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogInfo($"Failed to process damage effect: {e}");
                RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE);
            }
        }

        public override CrowdResponse Execute()
        {
            // randomPlayer is not used; the target is always the caller.
            bool randomPlayer = request.code.ToLowerInvariant().Contains("random_");
            int callerActorNumber = HelperUtils.LocalActorNumber;
            int targetActorNumber = callerActorNumber;

            try
            {
                var responseTask = new TaskCompletionSource<CrowdResponse.Status>();
                RPCCommands.MessageHandler.AddResponder(request.id, (status) => responseTask.SetResult(status));

                RPCCommands.MessageHandler.SendMessageToHost("destroy_random_item", request.id, callerActorNumber, targetActorNumber);

                // A timed-out reply returns RETRY, and the responder is removed on both paths.
                if (responseTask.Task.Wait(CrowdDelegates.SERVER_TIMEOUT))
                {
                    var result = responseTask.Task.Result;
                    RPCCommands.MessageHandler.RemoveResponder(request.id);
                    return CreateResponse(result);
                }

                RPCCommands.MessageHandler.RemoveResponder(request.id);
                return CreateResponse(CrowdResponse.Status.STATUS_RETRY);
            }
            catch (Exception)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Unable to destory item.");
            }
        }
    }
}

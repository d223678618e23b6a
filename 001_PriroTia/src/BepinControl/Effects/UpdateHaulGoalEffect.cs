using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Photon.Pun;
using static BepinControl.RPCCommands;
using UnityEngine;
using MyBox;

namespace BepinControl.Effects
{
    /// <summary>
    /// This effect adjusts the current haul goal by ±10%.
    /// </summary>
    public class UpdateHaulGoalEffect : BaseEffect
    {
        // Constructor for handling update haul goal requests
        public UpdateHaulGoalEffect(ControlClient client, CrowdRequest request)
            : base(client, request)
        { }

        /// <summary>
        /// Runs on the host: moves the haul goal of one extraction point by 10% up or down.
        /// </summary>
        public static async Task Trigger(MessageHandler.NetworkMessage message)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        // Determine if we should decrease or increase
                        bool bIsDecrease = Convert.ToString(message.payload["decrease"]).ToLower() == "true";

                        // Grab all live ExtractionPoints
                        ExtractionPoint[] allExtractionPoints = UnityEngine.Object.FindObjectsOfType<ExtractionPoint>();

                        // Find “active” one too
                        FieldInfo stateField = typeof(ExtractionPoint).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance);
                        // Falls back to every extraction point when the state field is missing or
                        // none is Active or Success.
                        IEnumerable<ExtractionPoint> candidates = allExtractionPoints;

                        if (stateField != null)
                        {
                            var activePOIs = allExtractionPoints
                                .Where(ep => 
                                {
                                    object curr = stateField.GetValue(ep);
                                    // The field holds a boxed enum, so it is compared with Equals
                                    // rather than ==.
                                    return curr != null && (curr.Equals(ExtractionPoint.State.Active) || curr.Equals(ExtractionPoint.State.Success));
                                })
                                .ToArray();

                            if (activePOIs.Length > 0)
                            {
                                candidates = activePOIs;
                            }
                        }

                        // Finally, skip any zone with no goal (value == 0)
                        ExtractionPoint extractionPoint = candidates.FirstOrDefault(ep => ep.haulGoal != 0);

                        // If something isn’t initialized, fail
                        if (extractionPoint == null)
                        {
                            // This sends the failure reply; nothing more is sent after the await
                            // below.
                            RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE);
                            tcs.TrySetResult(false);
                            return;
                        }
                        // Cannot be true after the filter above.
                        if (extractionPoint.haulGoal == 0)
                        {
                            RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE, "Extraction Goal not set yet!");
                            tcs.TrySetResult(false);
                            return;
                        }

                        // Compute ±10%
                        const float percent = 0.1f;
                        // The step is rounded up to at least 1; for a goal of 1234 it is 124,
                        // giving 1358 up or 1110 down.
                        int delta = Mathf.CeilToInt(extractionPoint.haulGoal * percent) * (bIsDecrease ? -1 : 1);
                        // Max keeps the goal from going below 0; the bounds check below then
                        // rejects 0.
                        int newGoal = Mathf.Max(0, extractionPoint.haulGoal + delta);

                        // force to bounds
                        if (newGoal < 1 || newGoal >= 100000000)
                        {
                            // A rejected goal leaves the current one unchanged.
                            RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE, bIsDecrease ? "Cannot decrease the goal past $1" : "Cannot increase the goal past $100,000,000");
                            tcs.TrySetResult(false);
                            return;
                        }

                        // Set the goal through the private setter, or the RPC if it is missing
                        var haulGoalSetMethod = typeof(ExtractionPoint).GetMethod("HaulGoalSet",BindingFlags.NonPublic | BindingFlags.Instance);
                        // Calls the private setter when it is present and falls back to the RPC
                        // method otherwise.
                        if (haulGoalSetMethod != null)
                            haulGoalSetMethod.Invoke(extractionPoint, new object[] { newGoal });
                        else
                            extractionPoint.HaulGoalSetRPC(newGoal, default);

                        tcs.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        PriroTiaMod.mls.LogError("Error updating extraction goal: " + ex.Message);
                        RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE);
                        tcs.TrySetResult(false);
                    }
                });
            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError("Unexpected error in extraction goal trigger: " + ex.Message);
                RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE);
                // Only exceptions thrown while queueing reach here, since the queued action
                // catches its own.
                tcs.TrySetResult(false);
            }

            bool result = await tcs.Task;
            if (result)
                RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_SUCCESS);
        }

        /// <summary>
        /// Runs on the client: sends the direction to the host and shows a banner on success.
        /// </summary>
        public override CrowdResponse Execute()
        {
            bool randomPlayer = request.code.ToLowerInvariant().Contains("random_");
            // A code containing "decrease_" lowers the goal; any other code raises it.
            bool decrease = request.code.ToLowerInvariant().Contains("decrease_");
            int callerActorNumber = HelperUtils.LocalActorNumber;
            int targetActorNumber = callerActorNumber;

            try
            {
                var responseTask = new TaskCompletionSource<CrowdResponse.Status>();
                RPCCommands.MessageHandler.AddResponder(request.id, status => responseTask.SetResult(status));
                RPCCommands.MessageHandler.SendMessageToHost("update_haul", request.id, callerActorNumber, targetActorNumber, new Dictionary<string, object> { ["decrease"] = decrease });

                if (responseTask.Task.Wait(CrowdDelegates.SERVER_TIMEOUT))
                {
                    var result = responseTask.Task.Result;
                    RPCCommands.MessageHandler.RemoveResponder(request.id);

                    if (result == CrowdResponse.Status.STATUS_SUCCESS)
                    {
                        PriroTiaMod.ActionQueue.Enqueue(() => 
                        { 
                            // A lower goal shows in green and a higher one in red.
                            MyBox.Singleton<MissionUI>.Instance?.MissionText(decrease ? "CC Haul Goal Decreased!" : "CC Haul Goal Increased!", decrease ? Color.green : Color.red, decrease ? Color.green : Color.red, 1.0f);
                        });
                    }

                    return CreateResponse(result);
                }

                RPCCommands.MessageHandler.RemoveResponder(request.id);
                return CreateResponse(CrowdResponse.Status.STATUS_RETRY);
            }
            catch (Exception)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Unable to update haul goal.");
            }
        }
    }
}

using System;
using System.Threading.Tasks;
using MyBox;

namespace BepinControl.Effects
{
    /// <summary>
    /// This control effect drains the player's energy.
    /// </summary>
    public class PlayerDrainEnergyEffect : BaseEffect
    {
        public PlayerDrainEnergyEffect(ControlClient client, CrowdRequest request)
            : base(client, request)
        {
        }

        /// <summary>
        /// An instant effect: it sets energy to zero once and starts no timer.
        /// </summary>
        public override CrowdResponse Execute()
        {
            // Refused while infinite energy is active, since the drain would not last.
            if(TimedThread.isRunning(TimedType.INFINITE_STAMINA))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Cannot drain energy while Infinite Energy is active.");
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            string responseMessage = "";

            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                if (tcs.Task.IsCompleted) return;

                try
                {
                    PlayerController playerController = MyBox.Singleton<PlayerController>.Instance;

                    // Energy already at zero is reported as already drained, not as a success.
                    if (playerController != null && playerController.EnergyCurrent != 0 && playerController.gameObject.activeInHierarchy)
                    {
                        playerController.EnergyCurrent = 0;
                        MissionUI missionUI = MyBox.Singleton<MissionUI>.Instance;
                        if (missionUI != null)
                        {
                            missionUI.MissionText("CC Energy Drained", UnityEngine.Color.red, UnityEngine.Color.red, 1f);
                        }

                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        // The same message is also given when the controller is missing or
                        // inactive.
                        responseMessage = "Energy is already drained.";
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error Drained Energy: {e}");
                    tcs.TrySetResult(false);
                }
            });

            if (!HelperUtils.WaitForMainThread(tcs, out bool result))
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_RETRY);

            // The message is read after the wait, once the queued action has set it.
            return new CrowdResponse(request.GetReqID(), result ? CrowdResponse.Status.STATUS_SUCCESS : CrowdResponse.Status.STATUS_FAILURE, responseMessage);
        }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using MyBox;

namespace BepinControl.Effects
{
    /// <summary>
    /// This control effect applies the player's feather.
    /// </summary>
    public class PlayerFeatherEffect : BaseEffect
    {
        public PlayerFeatherEffect(ControlClient client, CrowdRequest request)
            : base(client, request)
        {
        }

        /// <summary>
        /// Milliseconds become whole seconds, 30 by default, with the remainder dropped.
        /// </summary>
        public override CrowdResponse Execute()
        {
            int duration = 30;

            if (request.duration > 0)
            {
                duration = request.duration / 1000;
            }

            if (TimedThread.isRunning(TimedType.FEATHER))
            {
                // Unlike the other timed effects, a repeat returns RETRY, so the request is tried
                // again later rather than refused.
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_RETRY, "Low Gravity is already active.");
            }

            if (TimedThread.isRunning(TimedType.DISABLE_INPUT))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Cannot activate Low Gravity while Disabled Input is active.");
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                // Skips the action when the result is already set.
                if (tcs.Task.IsCompleted) return;

                try
                {
                    PlayerController playerController = MyBox.Singleton<PlayerController>.Instance;

                    if (playerController != null && playerController.gameObject.activeInHierarchy)
                    {
                        playerController.Feather(duration);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error FEATHER: {e}");
                    tcs.TrySetResult(false);
                }
            });

            // A timeout gives RETRY and starts no timer.
            if (!HelperUtils.WaitForMainThread(tcs, out bool result))
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_RETRY);
            
            if (!result)
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE);

            // Starts the timer only after the effect is applied, keeping the FEATHER flag set for
            // the duration.
            Thread thread = new Thread(new TimedThread(request.GetReqID(), TimedType.FEATHER, duration * 1000).Run) { IsBackground = true };
            thread.Start();

            return new TimedResponse(request.GetReqID(), duration * 1000);
        }
    }
}

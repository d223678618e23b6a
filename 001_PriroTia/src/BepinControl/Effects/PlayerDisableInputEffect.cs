using System;
using System.Threading;
using System.Threading.Tasks;
using MyBox;

namespace BepinControl.Effects
{
    public class PlayerDisableInputEffect : BaseEffect
    {
        public PlayerDisableInputEffect(ControlClient client, CrowdRequest request) 
            : base(client, request)
        {
        }

        /// <summary>
        /// Milliseconds become whole seconds, 30 by default; a request under 1000 ms gives 0
        /// seconds.
        /// </summary>
        public override CrowdResponse Execute()
        {
            int duration = 30;
            if (request.duration > 0)
            {
                duration = request.duration / 1000;
            }

            // Only one input disable runs at a time; the other player effects check this same flag
            // before starting.
            if (TimedThread.isRunning(TimedType.DISABLE_INPUT))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Disable input is already active.");
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            
            // Queue input disable using the game's proper method
            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                // Skips the action when the result is already set.
                if (tcs.Task.IsCompleted) return;

                try
                {
                    PlayerController playerController = MyBox.Singleton<PlayerController>.Instance;
                    if (playerController != null && playerController.gameObject.activeInHierarchy)
                    {
                        // Use the game's method to properly disable all player controls
                        playerController.InputDisable(duration);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error DISABLE_INPUT: {e}");
                    tcs.TrySetResult(false);
                }
            });

            // Wait for the main-thread action with a safe timeout
            if (!HelperUtils.WaitForMainThread(tcs, out bool result))
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_RETRY);
            
            if (!result)
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE);

            // The timer keeps DISABLE_INPUT flagged as running, which blocks anti-gravity, low
            // gravity and crouch disable until it ends.
            new Thread(new TimedThread(request.GetReqID(), TimedType.DISABLE_INPUT, duration * 1000).Run) { IsBackground = true }.Start();
            
            return new TimedResponse(request.GetReqID(), duration * 1000);
        }
    }
}

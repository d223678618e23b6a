using System;
using System.Threading;
using System.Threading.Tasks;
using MyBox;

namespace BepinControl.Effects
{
    /// <summary>
    /// This control effect enables anti-gravity for the player.
    /// </summary>
    public class PlayerAntiGravityEffect : BaseEffect
    {
        public PlayerAntiGravityEffect(ControlClient client, CrowdRequest request)
            : base(client, request)
        {
        }

        /// <summary>
        /// Request durations are in milliseconds; the effect works in whole seconds and defaults to
        /// 30.
        /// </summary>
        public override CrowdResponse Execute()
        {
            int duration = 30;

            if (request.duration > 0)
            {
                // Integer division drops the remainder, so 1500 ms becomes 1 second and anything
                // under 1000 ms becomes 0.
                duration = request.duration / 1000;
            }

            if (TimedThread.isRunning(TimedType.ANTI_GRAVITY))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Anti-Gravity is already active.");
            }

            // Refused while input is disabled, since the two effects are not run together.
            if (TimedThread.isRunning(TimedType.DISABLE_INPUT))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Cannot enable Anti-Gravity while Disable Input is active.");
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
                        playerController.AntiGravity(duration);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error ANTI_GRAVITY: {e}");
                    tcs.TrySetResult(false);
                }
            });

            // If the main thread does not run the action in time, RETRY is returned and no timer
            // starts.
            if (!HelperUtils.WaitForMainThread(tcs, out bool result))
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_RETRY, "");

            if (!result)
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE);

            // The timer thread is started only after the effect is applied, and it marks
            // anti-gravity as running for the duration.
            Thread thread = new Thread(new TimedThread(request.GetReqID(), TimedType.ANTI_GRAVITY, duration * 1000).Run) { IsBackground = true };
            thread.Start();

            // The duration goes back in milliseconds, rounded to whole seconds.
            return new TimedResponse(request.GetReqID(), duration * 1000);
        }
    }
}

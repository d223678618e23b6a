using System;
using System.Threading;
using System.Threading.Tasks;
using MyBox;

namespace BepinControl.Effects
{
    public class PlayerDisableCrouchEffect : BaseEffect
    {
        public PlayerDisableCrouchEffect(ControlClient client, CrowdRequest request) : base(client, request)
        {
        }

        /// <summary>
        /// The duration is given in milliseconds and used in whole seconds, 30 by default; the
        /// remainder is dropped.
        /// </summary>
        public override CrowdResponse Execute()
        {
            int duration = 30;
            if (request.duration > 0)
            {
                duration = request.duration / 1000;
            }

            if (TimedThread.isRunning(TimedType.DISABLE_CROUCH))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Disable Crouch is already enabled.");
            }

            // Refused while input is disabled, since that already covers crouching.
            if (TimedThread.isRunning(TimedType.DISABLE_INPUT))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Cannot disable Crouch when Disable Input is active.");
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            
            // Queue crouch disable using the game's proper method
            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                // Skips the action when the result is already set.
                if (tcs.Task.IsCompleted) return;

                try
                {
                    PlayerController playerController = MyBox.Singleton<PlayerController>.Instance;
                    if (playerController != null && playerController.gameObject.activeInHierarchy)
                    {
                        // Block disabling crouch if crouched
                        if (playerController.Crouching)
                        {
                            // Refused while the player is crouched, so a request never applies the
                            // effect mid-crouch.
                            tcs.TrySetResult(false);
                            return;
                        }

                        // Use the game's method to properly disable crouch
                        playerController.CrouchDisable(duration);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error DISABLE_CROUCH: {e}");
                    tcs.TrySetResult(false);
                }
            });

            // Wait for the main-thread action with a safe timeout
            if (!HelperUtils.WaitForMainThread(tcs, out bool result))
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_RETRY);
            
            // A refusal or a missing player gives FAILURE with no message.
            if (!result)
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE);

            // Marks the effect as running so repeat requests are refused until the timer ends.
            new Thread(new TimedThread(request.GetReqID(), TimedType.DISABLE_CROUCH, duration * 1000).Run) { IsBackground = true }.Start();
            
            return new TimedResponse(request.GetReqID(), duration * 1000);
        }
    }
}

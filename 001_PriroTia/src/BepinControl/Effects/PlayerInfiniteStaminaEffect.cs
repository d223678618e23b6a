using Photon.Pun;
using static BepinControl.RPCCommands;
using System;
using System.Threading.Tasks;
using UnityEngine;
using Status = BepinControl.CrowdResponse.Status;

namespace BepinControl.Effects
{
    /// <summary>
    /// Grants infinite stamina for a window tracked by a TimedThread of type INFINITE_STAMINA.
    /// Nothing is sent to the host.
    /// </summary>
    public class PlayerInfiniteStaminaEffect : BaseEffect
    {
        public PlayerInfiniteStaminaEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        public override CrowdResponse Execute()
        {
            // The default is 30 s. request.duration is in milliseconds and is truncated to whole
            // seconds, so 45500 becomes 45, which is sent back as 45000.
            int duration = 30;
            if (request.duration > 0)
            {
                duration = request.duration / 1000;
            }

            if (TimedThread.isRunning(TimedType.KILL))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Player is dead, unable to process effect.");
            }

            // A LocalActorNumber of -1 is reported the same way as a running KILL timer.
            if (HelperUtils.LocalActorNumber == -1)
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Player is dead, unable to process effect.");
            }

            if (TimedThread.isRunning(TimedType.INFINITE_STAMINA))
            {
                // A second request while one is active gets RETRY, not FAILURE.
                return new CrowdResponse(request.GetReqID(), Status.STATUS_RETRY); // already running
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                if (tcs.Task.IsCompleted) return;
                try
                {
                    var player = MyBox.Singleton<PlayerController>.Instance;
                    // This check changes nothing. It only confirms that the local player object
                    // exists and is active.
                    if (player != null && player.gameObject.activeInHierarchy)
                    {
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetResult(false);
                }
            });

            bool success;
            // A false return means the queued check did not finish in time, and the request gets
            // RETRY.
            if (!HelperUtils.WaitForMainThread(tcs, out success))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_RETRY); // did not finish
            }

            if (!success)
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Player is dead, unable to process effect.");

            // The thread is a background thread so it does not keep the process alive. The
            // response reports the same millisecond duration as the timer.
            var thread = new System.Threading.Thread(new TimedThread(request.GetReqID(), TimedType.INFINITE_STAMINA, duration * 1000).Run)
            {
                IsBackground = true
            };
            thread.Start();
            return new TimedResponse(request.GetReqID(), duration * 1000, Status.STATUS_SUCCESS);
        }
    }
}

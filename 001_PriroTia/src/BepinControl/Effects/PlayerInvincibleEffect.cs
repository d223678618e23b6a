using Photon.Pun;
using static BepinControl.RPCCommands;
using System;
using System.Threading.Tasks;
using UnityEngine;
using Status = BepinControl.CrowdResponse.Status;

namespace BepinControl.Effects
{
    /// <summary>
    /// Grants invincibility for a window tracked by the INVINCIBLE timer. PlayerHurtEffect refuses
    /// local hurts while it runs.
    /// </summary>
    public class PlayerInvincibleEffect : BaseEffect
    {
        public PlayerInvincibleEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        public override CrowdResponse Execute()
        {
            // The default is 30 s. request.duration is in milliseconds, truncated to whole
            // seconds, so 12999 becomes 12.
            int duration = 30;
            if (request.duration > 0)
            {
                duration = request.duration / 1000;
            }

            if (TimedThread.isRunning(TimedType.KILL))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Cannot make player invincible when they are dead.");
            }

            if (HelperUtils.LocalActorNumber == -1)
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Cannot make player invincible when they are dead.");
            }

            // An overlapping request gets RETRY rather than stacking a second timer.
            if (TimedThread.isRunning(TimedType.INVINCIBLE))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_RETRY); // already running
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                if (tcs.Task.IsCompleted) return;
                try
                {
                    var player = MyBox.Singleton<PlayerController>.Instance;
                    // Nothing is changed here. The action only confirms that the local player
                    // object exists and is active.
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
            // If the queued check does not complete in time, RETRY is returned.
            if (!HelperUtils.WaitForMainThread(tcs, out success))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_RETRY); // did not finish
            }

            if (!success)
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Cannot make player invincible when they are dead.");

            // Background thread. The timer and the TimedResponse both use duration * 1000 ms.
            var thread = new System.Threading.Thread(new TimedThread(request.GetReqID(), TimedType.INVINCIBLE, duration * 1000).Run)
            {
                IsBackground = true
            };
            thread.Start();
            return new TimedResponse(request.GetReqID(), duration * 1000, Status.STATUS_SUCCESS);
        }
    }
}

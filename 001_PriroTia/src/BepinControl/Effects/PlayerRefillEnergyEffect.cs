using Photon.Pun;
using static BepinControl.RPCCommands;
using System;
using System.Threading.Tasks;
using UnityEngine;
using Status = BepinControl.CrowdResponse.Status;

namespace BepinControl.Effects
{
    /// <summary>
    /// Sets energy straight back to EnergyStart. Nothing is sent to the host.
    /// </summary>
    public class PlayerRefillEnergyEffect : BaseEffect
    {
        public PlayerRefillEnergyEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        public override CrowdResponse Execute()
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            if (TimedThread.isRunning(TimedType.INFINITE_STAMINA))
            {
                // Refused with RETRY while infinite stamina is running.
                return new CrowdResponse(request.GetReqID(), Status.STATUS_RETRY);
            }

            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                if (tcs.Task.IsCompleted) return;
                try
                {
                    var player = MyBox.Singleton<PlayerController>.Instance;
                    // Full energy (EnergyCurrent equal to EnergyStart) fails, as does a missing or
                    // inactive player.
                    if (player != null && player.EnergyStart != player.EnergyCurrent && player.gameObject.activeInHierarchy)
                    {
                        player.EnergyCurrent = player.EnergyStart;
                        var ui = MyBox.Singleton<MissionUI>.Instance;
                        ui?.MissionText("CC Energy Refilled", Color.green, Color.green, 1f);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"Error Energy Refilled: {ex}");
                    tcs.TrySetResult(false);
                }
            });

            bool success;
            // If the queued action does not complete in time, the request gets RETRY.
            if (!HelperUtils.WaitForMainThread(tcs, out success))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_RETRY); // did not finish
            }

            // The message text describes only the full-energy case, though a missing player and an
            // exception also fail.
            return new CrowdResponse(request.GetReqID(), success ? Status.STATUS_SUCCESS : Status.STATUS_FAILURE, "Cannot refill energy when it is full.");
        }
    }
}

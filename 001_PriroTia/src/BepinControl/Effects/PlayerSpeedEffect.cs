using Photon.Pun;
using static BepinControl.RPCCommands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Status = BepinControl.CrowdResponse.Status;

namespace BepinControl.Effects
{
    /// <summary>
    /// Raises speed for dur seconds through OverrideSpeed, tracked by the SPEED timer. With other
    /// players present it also asks the host to raise the voice pitch.
    /// </summary>
    public class PlayerSpeedEffect : BaseEffect
    {
        public PlayerSpeedEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        public override CrowdResponse Execute()
        {
            // The default is 30 s. request.duration is in milliseconds, truncated to whole
            // seconds, so 20500 becomes 20.
            int dur = 30;
            if (request.duration > 0)
            {
                dur = request.duration / 1000;
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Conflicts with SLOW, SPEED or DISABLE_INPUT return FAILURE, not RETRY.
            if (TimedThread.isRunning(TimedType.SLOW))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Cannot Increase Speed while Decrease Speed is active.");
            }

            if (TimedThread.isRunning(TimedType.SPEED))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Increse Player Speed is already active.");
            }

            if (TimedThread.isRunning(TimedType.DISABLE_INPUT))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Cannot Increase Speed while Disable Input is active.");
            }

            var localPlayer = HelperUtils.LocalActorNumber;

            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                if (tcs.Task.IsCompleted) return;
                try
                {
                    var player = MyBox.Singleton<PlayerController>.Instance;
                    if (player != null && player.gameObject.activeInHierarchy)
                    {
                        // dur is in seconds here, while the timer below takes milliseconds.
                        player.OverrideSpeed(2.5f, dur, -1f);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"Error OverrideSpeed: {ex}");
                    tcs.TrySetResult(false);
                }
            });

            bool success;
            if (!HelperUtils.WaitForMainThread(tcs, out success))
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_RETRY);
            }

            if (!success)
            {
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE);
            }

            // The voice override is sent only when others are present. Request id 0 is used and no
            // responder is registered for it.
            if (ControlClient.playerCount > 1)
            {
                try
                {
                    MessageHandler.SendMessageToHost("override_voice", 0, localPlayer, localPlayer, new Dictionary<string, object>
                    {
                        { "pitch", "high"},
                        { "duration", dur }
                    });
                }
                catch (Exception ex)
                {
                    // A failed voice message is only logged, and the speed effect still succeeds.
                    PriroTiaMod.mls.LogError($"Error sending message to host: {ex}");
                }
            }

            // Background thread, so the timer does not keep the process alive. It runs for dur *
            // 1000 ms.
            var thread = new System.Threading.Thread(new TimedThread(request.GetReqID(), TimedType.SPEED, dur * 1000).Run)
            {
                IsBackground = true
            };
            thread.Start();

            return new TimedResponse(request.GetReqID(), dur * 1000, Status.STATUS_SUCCESS);
        }
    }
}

using HarmonyLib;
using Photon.Pun;
using System.Collections.Generic;
using System;
using System.Collections.Concurrent;
using UnityEngine;
using Photon.Realtime;
using System.Threading.Tasks;
using System.Threading;
using Object = UnityEngine.Object;
using Newtonsoft.Json.Linq;
using MyBox;
using static BepinControl.CrowdResponse;

namespace BepinControl.Effects
{
    /// <summary>
    /// Slows the local player for a timed period and, when others are present, lowers their voice
    /// pitch for the same number of seconds.
    /// </summary>
    public class PlayerSpeedSlowEffect : BaseEffect
    {
        public PlayerSpeedSlowEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        public override CrowdResponse Execute()
        {
            int duration = 30;
            // The request duration is in milliseconds and is cut to whole seconds, e.g. 15500
            // gives 15. A value below 1000 gives 0.
            if (request.duration > 0)
                duration = request.duration / 1000;
            if (TimedThread.isRunning(TimedType.SPEED))
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Cannot Decrease Speed while Increase Speed is active.");
            if (TimedThread.isRunning(TimedType.SLOW))
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Decrease Player Speed is already active.");
            if (TimedThread.isRunning(TimedType.DISABLE_INPUT))
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE, "Cannot Increase Speed while Disable Input is active.");
            
            // Completed on the main thread. If it has already finished or timed out, the queued
            // action does nothing.
            var queueTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            int number = HelperUtils.LocalActorNumber;
            // Blocks this thread until the lookup completes; the result is not used here.
            PlayerAvatar player = HelperUtils.FindPlayerAvatarByNumber(number, false).Result;


            PriroTiaMod.ActionQueue.Enqueue(() => {
                if (queueTask.Task.IsCompleted) return;
                try
                {
                    PlayerController playerController = Singleton<PlayerController>.Instance;
                    if (playerController != null && playerController.gameObject.activeInHierarchy)
                    {
                        playerController.OverrideSpeed(0.5f, duration, -1);
                        playerController.OverrideLookSpeed(0.5f, 2, 1, duration);
                        playerController.OverrideAnimationSpeed(0.2f, 1, 2, duration);
                        playerController.OverrideTimeScale(0.1f, duration);
                        queueTask.TrySetResult(true);
                    }
                    else
                    {
                        queueTask.TrySetResult(false);
                    }
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error OverrideSpeed: {e}");
                    queueTask.TrySetResult(false);
                }
            });

            // A main-thread timeout asks for a retry, while a missing or inactive controller is a
            // plain failure.
            if (!HelperUtils.WaitForMainThread(queueTask, out var attempt))
                return new CrowdResponse(request.GetReqID(), Status.STATUS_RETRY);
            if (!attempt)
                return new CrowdResponse(request.GetReqID(), Status.STATUS_FAILURE);

            // The voice change is only sent when other players are present; it is sent after the
            // slow has been applied.
            if (ControlClient.playerCount > 1)
            {
                try
                {
                    var payload = new Dictionary<string, object>
                {
                    { "pitch", "low" },
                    { "duration", duration }
                };
                    RPCCommands.MessageHandler.SendMessageToHost("override_voice", 0, number, number, payload);
                }
                catch (Exception e)
                {
                        PriroTiaMod.mls.LogError($"Error sending message to host: {e}");
                    }
            }



            // Marks SLOW as running for the duration, which blocks the other speed and pitch
            // effects from starting.
            Thread thread = new Thread(new TimedThread(request.GetReqID(), TimedType.SLOW, duration * 1000).Run);
            thread.IsBackground = true;
            thread.Start();

            // The seconds are turned back into milliseconds, so a 15500 ms request reports 15000.
            return new TimedResponse(request.GetReqID(), duration * 1000, Status.STATUS_SUCCESS);
        }
    }
}

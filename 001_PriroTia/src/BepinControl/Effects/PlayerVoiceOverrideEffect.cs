using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Photon.Realtime;
using static BepinControl.RPCCommands.MessageHandler;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;

namespace BepinControl.Effects
{
    /// <summary>
    /// Changes a player's voice pitch for a time. Execute runs on the requesting client; Trigger
    /// runs on every client that receives the message.
    /// </summary>
    public class PlayerVoiceOverrideEffect : BaseEffect
    {
        public PlayerVoiceOverrideEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        /// <summary>
        /// Throws inside its own catch if the payload lacks "pitch" or "duration", so a bad message
        /// is only logged.
        /// </summary>
        public static async Task Trigger(NetworkMessage message)
        {
            
            try
            {
                var actor = message.targetActor;
                string pitch = Convert.ToString(message.payload["pitch"]);
                // Any pitch text that contains "low" gives 0.65; anything else gives 1.35.
                float voicePitch = pitch.Contains("low") ? 0.65f : 1.35f;
                float duration = Convert.ToInt32(message.payload["duration"]);
                PlayerAvatar player = await HelperUtils.FindPlayerAvatarByNumber(actor);
                
                
                if (player == null)
                    return;

                PriroTiaMod.ActionQueue.Enqueue(() => { 
                    try
                    {
                        if (player != null)
                        {
                            // The voice chat is reached through a private field, so a missing
                            // field skips the change without an error.
                            FieldInfo fieldInfo = typeof(PlayerAvatar).GetField("voiceChat", BindingFlags.NonPublic | BindingFlags.Instance);
                            if (fieldInfo != null)
                            {
                                ((PlayerVoiceChat)fieldInfo.GetValue(player)).OverridePitch(voicePitch, 1f, 2f, duration, 0, 0);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        PriroTiaMod.mls.LogError($"Error overriding voice: {e}");
                    }
                });
                
                
                
            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"Error overriding voice: {e}!");
            }
        }



        public override CrowdResponse Execute()
            {
                int duration = 30;
                if (request.duration > 0)
                    duration = request.duration / 1000;
                string pitch;
                if (TimedThread.isRunning(TimedType.SPEED))
                    return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Cannot change pitch while Fast Player is active.");
                if (TimedThread.isRunning(TimedType.SLOW))
                    return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Cannot change pitch while Slow Player is active.");
                if (TimedThread.isRunning(TimedType.PITCH))
                    return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE, "Cannot change pitch while it is already active.");
                else
                    pitch = request.code.ToLowerInvariant().Contains("high") ? "high" : "low";


                int number = HelperUtils.LocalActorNumber;
                PlayerAvatar player = HelperUtils.FindPlayerAvatarByNumber(number, false).Result;


                try
                {
                    var payload = new Dictionary<string, object>
                {
                    { "pitch", pitch },
                    { "duration", duration }
                };
                    // Sent even in singleplayer; SendMessageToHost then dispatches it locally, so
                    // the pitch change reaches this client too.
                    RPCCommands.MessageHandler.SendMessageToHost("override_voice", 0, number, number, payload);
                }
                catch (Exception e)
                {
                    PriroTiaMod.mls.LogError($"Error sending message to host: {e}");
                }


                // PITCH stays marked as running for the duration, which blocks a second pitch
                // change.
                Thread thread = new Thread(new TimedThread(request.GetReqID(), TimedType.PITCH, duration * 1000).Run);
                thread.IsBackground = true;
                thread.Start();

                return new TimedResponse(request.GetReqID(), duration * 1000, CrowdResponse.Status.STATUS_SUCCESS);
            }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Photon.Pun;

namespace BepinControl.Effects
{
    /// <summary>
    /// Timed effect lasting 3000 ms that makes the local player say a random praise line in chat
    /// and show crossed eyes.
    /// </summary>
    public class PraisePriroTiaEffect : BaseEffect
    {
        public PraisePriroTiaEffect(ControlClient client, CrowdRequest request) : base(client, request) { }

        public override CrowdResponse Execute()
        {
            // Not started while a KILL or PRAISE timer is running; RETRY asks for the request to
            // be sent again once the timer has ended.
            if (TimedThread.isRunning(TimedType.KILL))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_RETRY);
            }
            if (TimedThread.isRunning(TimedType.PRAISE))
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_RETRY);
            }

            bool success = false;

            int localActor = HelperUtils.LocalActorNumber;
            // -1 means there is no local actor, usually because the player is not in a room.
            if (localActor == -1)
            {
                return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE);
            }

            try
            {
                PlayerHealth playerHealth = HelperUtils.FindPlayerHealthByAvatarNumber(localActor).Result;
                if (playerHealth == null)
                {
                    return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE);
                }

                // An inactive PlayerHealth means the player cannot show the effect, so the request
                // fails instead of doing half of it.
                if (!playerHealth.isActiveAndEnabled)
                {
                    return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE);
                }

                PhotonView photonView = playerHealth.GetComponent<PhotonView>();
                if (photonView == null)
                {
                    return new CrowdResponse(request.GetReqID(), CrowdResponse.Status.STATUS_FAILURE);
                }

                List<string> possessWords = new List<string>
                {
                    "I LOVE PRIROTIA!",
                    "PRIROTIA IS THE BEST!",
                    "THANK YOU PRIROTIA!",
                    "PRIROTIA MAKES THIS GAME SO MUCH BETTER!",
                    "I CAN'T PLAY WITHOUT PRIROTIA!",
                    "PRIROTIA IS AMAZING!"
                };

                // Range with int arguments excludes the maximum, so the index is always between 0
                // and Count-1.
                string word = possessWords[UnityEngine.Random.Range(0, possessWords.Count)];

                if (ChatManager.instance != null)
                {
                    // The possess line has to sit between ScheduleStart and ScheduleEnd for it to
                    // be played.
                    ChatManager.instance.PossessChatScheduleStart(2);

                    ChatManager.instance.PossessChat(ChatManager.PossessChatID.Look, word, 1f, Color.magenta);

                    ChatManager.instance.PossessChatScheduleEnd();
                }


                playerHealth?.EyeMaterialOverride(PlayerHealth.EyeOverrideState.Cross, 0.25f, 0);
                // The first call crosses the eyes locally, and the RPC call shows the same state
                // to the other clients.
                playerHealth?.EyeMaterialOverrideRPC(PlayerHealth.EyeOverrideState.Cross, true);

                success = true;
            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError($"Error executing PraisePriroTiaEffect: {ex.Message}");
                success = false;
            }

            // The PRAISE timer starts even when the effect failed, so a failed request still
            // blocks another praise for 3000 ms.
            Thread newThread = new(new ThreadStart(new TimedThread(request.GetReqID(), TimedType.PRAISE, 3000).Run))
            {
                IsBackground = true
            };
            newThread.Start();

            return new TimedResponse(request.GetReqID(), 3000, success ? CrowdResponse.Status.STATUS_SUCCESS : CrowdResponse.Status.STATUS_FAILURE, "");
        }
    }
}

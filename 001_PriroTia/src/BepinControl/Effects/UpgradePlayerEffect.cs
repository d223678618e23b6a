using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using static BepinControl.RPCCommands;
using Photon.Pun;
using MyBox;
using Random = System.Random;

namespace BepinControl.Effects
{
    /// <summary>
    /// This effect upgrades the players attributes.
    /// </summary>
    public class UpgradePlayerEffect : BaseEffect
    {
        // Constructor for handling upgrade requests
        public UpgradePlayerEffect(ControlClient client, CrowdRequest request)
            : base(client, request)
        {
        }

        /// <summary>
        /// Runs on the host for an "upgrade_player" message and always answers the sender with
        /// success or failure, including when an exception is thrown.
        /// </summary>
        public static async Task Trigger(MessageHandler.NetworkMessage message)
        {
            try
            {
                // The key is matched case-insensitively below, so "Health" and "health" pick the
                // same upgrade.
                string upgradeType = Convert.ToString(message.payload["upgrade"]);
                PlayerAvatar targetAvatar = await HelperUtils.FindPlayerAvatarByNumber(message.targetActor, true);
                if (targetAvatar == null)
                {
                    RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE);
                    return;
                }

                // Retrieve the steamID via reflection from the field "steamID".
                FieldInfo steamIDField = typeof(PlayerAvatar).GetField("steamID", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // The upgrade calls are keyed by steamID, so an avatar without one cannot be
                // upgraded and is reported as a failure.
                if (steamIDField == null || steamIDField.GetValue(targetAvatar) == null)
                {
                    RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE);
                    return;
                }

                string steamID = steamIDField.GetValue(targetAvatar).ToString();
                // RunContinuationsAsynchronously keeps the code after the await off the main
                // thread that completes this source inside the queued action.
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                // Queue the upgrade action on the main thread.
                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        // The singleton and the upgrade calls are touched only from the queued
                        // action, which runs on the main thread.
                        PunManager punManager = MyBox.Singleton<PunManager>.Instance;
                        Dictionary<string, Action> actions = new Dictionary<string, Action>
                        {
                            ["energy"] = () => punManager.UpgradePlayerEnergy(steamID, 1),
                            ["health"] = () => punManager.UpgradePlayerHealth(steamID, 1),
                            ["map"] = () => punManager.UpgradeMapPlayerCount(steamID, 1),
                            ["jump"] = () => punManager.UpgradePlayerExtraJump(steamID, 1),
                            ["grabrange"] = () => punManager.UpgradePlayerGrabRange(steamID, 1),
                            ["grabstrength"] = () => punManager.UpgradePlayerGrabStrength(steamID, 1),
                            ["sprint"] = () => punManager.UpgradePlayerSprintSpeed(steamID, 1),
                            ["throw"] = () => punManager.UpgradePlayerThrowStrength(steamID, 1),
                            ["tumble"] = () => punManager.UpgradePlayerTumbleLaunch(steamID, 1)
                        };

                        // A key missing from this table fails the request instead of throwing, and
                        // the type name is logged.
                        if (actions.TryGetValue(upgradeType.ToLower(), out Action upgradeAction))
                        {
                            upgradeAction();
                            tcs.TrySetResult(true);
                        }
                        else
                        {
                            PriroTiaMod.mls.LogError($"Unknown upgrade type: {upgradeType}");
                            tcs.TrySetResult(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        PriroTiaMod.mls.LogError($"Error applying upgrade: {ex.Message}");
                        tcs.TrySetResult(false);
                    }
                });

                // Every path in the queued action sets a result, so this await ends once the queue
                // has run the action.
                bool upgradeResult = await tcs.Task;
                RPCCommands.MessageHandler.SendResponse(message.id, message.senderID,
                    upgradeResult ? CrowdResponse.Status.STATUS_SUCCESS : CrowdResponse.Status.STATUS_FAILURE);
            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"Player upgrade error: {e.Message}");
                RPCCommands.MessageHandler.SendResponse(message.id, message.senderID, CrowdResponse.Status.STATUS_FAILURE);
            }
        }

        /// <summary>
        /// Runs on the requesting client: it asks the host to apply the upgrade and waits for the
        /// host's reply.
        /// </summary>
        public override CrowdResponse Execute()
        {
            // Any code containing "random" has the target picked at random instead of the local
            // player.
            bool randomPlayer = request.code.ToLowerInvariant().Contains("random");
            int callerActorNumber = HelperUtils.LocalActorNumber;

            // Blocks on the lookup task; this method is synchronous and expects to be called off
            // the main thread.
            PlayerAvatar targetAvatar = HelperUtils.FindPlayerAvatarByNumber(callerActorNumber, true, randomPlayer).Result;
            
            if (targetAvatar == null)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Player is unable to be upgraded.");
            }

            var targetPhotonView = targetAvatar.GetComponent<PhotonView>();
            if (targetPhotonView == null)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Player is unable to be upgraded.");
            }

            // The upgrade key is the second underscore-separated part, so "upgrade_health" gives
            // "health"; a code with no underscore fails here.
            var parts = request.code.Split('_');
            string upgradeType = parts.Length > 1 ? parts[1] : string.Empty;
            if(upgradeType == string.Empty)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Invalid upgrade type");
            }

            int targetActorNumber = HelperUtils.ActorNumberOf(targetPhotonView);

            Dictionary<string, string> humanizedUpgradeTypes = new Dictionary<string, string>
            {
                ["energy"] = "Energy",
                ["health"] = "Health",
                ["map"] = "Map Power",
                ["jump"] = "Jumps",
                ["grabrange"] = "Pick-up Range",
                ["grabstrength"] = "Strength",
                ["sprint"] = "Sprint Speed",
                ["throw"] = "Throw Power",
                ["tumble"] = "Tumble Distance"
            };

            // This table must keep the same keys as the host's action table, or a request is
            // rejected here or on the host.
            if (!humanizedUpgradeTypes.TryGetValue(upgradeType, out string upgradeDescription))
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Invalid upgrade type");
            }

            try
            {
                var responseTask = new TaskCompletionSource<CrowdResponse.Status>();
                // The responder is registered before the message is sent so a quick host reply is
                // not missed.
                RPCCommands.MessageHandler.AddResponder(request.id, (status) => responseTask.SetResult(status));

                var payload = new Dictionary<string, object> { ["upgrade"] = upgradeType };
                RPCCommands.MessageHandler.SendMessageToHost("upgrade_player", request.id, callerActorNumber, targetActorNumber, payload);

                // On timeout the responder is removed and RETRY is returned so the request can be
                // sent again.
                if (responseTask.Task.Wait(CrowdDelegates.SERVER_TIMEOUT))
                {
                    var result = responseTask.Task.Result;
                    RPCCommands.MessageHandler.RemoveResponder(request.id);

                    if (result == CrowdResponse.Status.STATUS_SUCCESS)
                    {
                        // The banner goes through the action queue because it touches Unity UI.
                        PriroTiaMod.ActionQueue.Enqueue(() => 
                        {
                            MyBox.Singleton<MissionUI>.Instance?.MissionText(($"CC Upgraded {upgradeDescription}" + (randomPlayer ? " on " + HelperUtils.OwnerNameOf(targetPhotonView) + "!" : "")), Color.green, Color.green, 1.0f);
                        });
                    }

                    return CreateResponse(result);
                }

                RPCCommands.MessageHandler.RemoveResponder(request.id);
                return CreateResponse(CrowdResponse.Status.STATUS_RETRY);
            }
            catch (Exception)
            {
                return CreateResponse(CrowdResponse.Status.STATUS_FAILURE, "Unable to update haul goal.");
            }
        }
    }
}

using System;
using System.Threading.Tasks;
using UnityEngine;
using static BepinControl.RPCCommands;
using Status = BepinControl.CrowdResponse.Status;

namespace BepinControl.Effects
{
    /// <summary>
    /// Runs on the host for a "spawn_collectable" message: spawns the payload's "path" resource at
    /// the target player and answers the sender.
    /// </summary>
    public static class SpawnCollectableEffect
    {
        public static Task Trigger(MessageHandler.NetworkMessage message) => SpawnAtTarget(message);

        /// <summary>
        /// Spawns the payload's "path" resource where the target player stands, on the game
        /// thread, and answers the sender with whether it was spawned.
        /// </summary>
        internal static async Task SpawnAtTarget(MessageHandler.NetworkMessage message)
        {
            try
            {
                string path = Convert.ToString(message.payload["path"]);
                PlayerAvatar playerAvatar = await HelperUtils.FindPlayerAvatarByNumber(message.targetActor, true);
                if (playerAvatar == null)
                {
                    MessageHandler.SendResponse(message.id, message.senderID, Status.STATUS_FAILURE, "Player could not be found.");
                    return;
                }

                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                PriroTiaMod.ActionQueue.Enqueue(() =>
                {
                    try
                    {
                        tcs.TrySetResult(HelperUtils.SpawnResource(path, playerAvatar.transform.position, playerAvatar.transform.rotation) != null);
                    }
                    catch (Exception ex)
                    {
                        PriroTiaMod.mls.LogError($"Error spawning {path}: {ex}");
                        tcs.TrySetResult(false);
                    }
                });

                bool success = await tcs.Task;
                MessageHandler.SendResponse(message.id, message.senderID, success ? Status.STATUS_SUCCESS : Status.STATUS_FAILURE);
            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError($"Spawn error: {ex}");
                MessageHandler.SendResponse(message.id, message.senderID, Status.STATUS_FAILURE);
            }
        }
    }

    /// <summary>Runs on the host for a "spawn_custom" message, as SpawnCollectableEffect does.</summary>
    public static class SpawnCustomItemEffect
    {
        public static Task Trigger(MessageHandler.NetworkMessage message) => SpawnCollectableEffect.SpawnAtTarget(message);
    }

    /// <summary>Runs on the host for a "spawn_enemy" message, as SpawnCollectableEffect does.</summary>
    public static class SpawnEnemyEffect
    {
        public static Task Trigger(MessageHandler.NetworkMessage message) => SpawnCollectableEffect.SpawnAtTarget(message);
    }

    /// <summary>
    /// Runs on the host for a "close_doors" message. The game types the mod knows hold no doors,
    /// so the sender is answered with a failure.
    /// </summary>
    public static class CloseAllDoors
    {
        public static void Trigger(MessageHandler.NetworkMessage message) =>
            MessageHandler.SendResponse(message.id, message.senderID, Status.STATUS_FAILURE, "There are no doors to close.");
    }
}

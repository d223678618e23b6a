using BepInEx.Logging;
using MyBox;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Img = UnityEngine.UI.Image;
using Random = UnityEngine.Random;
using HarmonyLib;
using TMPro;

namespace BepinControl
{
    /// <summary>
    /// Game-thread lookups and spawning that work the same way in single-player and Photon
    /// multiplayer.
    /// </summary>
    public class HelperUtils
    {
        public const int SingleplayerActorNumber = 1;

        // True when REPO is running in single-player mode.
        // We use this to fall back to PhotonNetwork-free paths.
        public static bool IsSingleplayer => GameManager.instance != null && !SemiFunc.IsMultiplayer();

        // The number identifying the local player.
        // In single-player, returning 1 keeps the lookup code consistent
        // without needing a real Photon connection.
        public static int LocalActorNumber => IsSingleplayer ? SingleplayerActorNumber : PhotonNetwork.LocalPlayer?.ActorNumber ?? -1;

        /// <summary>Returns the actor number owning a PhotonView, or SingleplayerActorNumber in singleplayer.</summary>
        public static int ActorNumberOf(PhotonView photonView)
        {
            // Returns -1 when the view or its owner is missing in multiplayer, so a missing owner
            // never matches a real actor number.
            return IsSingleplayer ? SingleplayerActorNumber : photonView?.Owner?.ActorNumber ?? -1;
        }

        /// <summary>Returns the display name of the PhotonView's owner. Falls back to the avatar's name otherwise.</summary>
        public static string OwnerNameOf(PhotonView photonView)
        {
            // In single-player Photon owners are not meaningful, so the name comes from the avatar
            // instead; an empty string means no avatar was found.
            if (!IsSingleplayer && photonView?.Owner != null)
                return photonView.Owner.NickName;

            var avatar = photonView != null ? photonView.GetComponent<PlayerAvatar>() : null;
            return avatar != null ? SemiFunc.PlayerGetName(avatar) : "";
        }

        /// <summary>
        /// Spawns a network object appropriate for the current mode.
        /// In singleplayer we fall back to a plain Unity instantiate.
        /// </summary>
        public static GameObject SpawnResource(string resourcePath, Vector3 position, Quaternion rotation)
        {
            // Room objects are owned by the room rather than a player, so they stay when the
            // spawning client leaves.
            if (!IsSingleplayer)
                return PhotonNetwork.InstantiateRoomObject(resourcePath, position, rotation);

            // Single-player: Resources.Load + Instantiate without network registration.
            var prefab = Resources.Load<GameObject>(resourcePath);
            if (prefab == null)
            {
                PriroTiaMod.mls.LogError($"SpawnResource: no prefab at '{resourcePath}'");
                return null;
            }
            return UnityEngine.Object.Instantiate(prefab, position, rotation);
        }

        /// <summary>
        /// Waits for a game-thread result for at most SERVER_TIMEOUT; on timeout the source is
        /// completed with null, so callers get null rather than an exception. A late game-thread
        /// result is then dropped because TrySetResult fails.
        /// </summary>
        private static async Task<T> AwaitMainThread<T>(TaskCompletionSource<T> tcs) where T : class
        {
            var timeout = Task.Delay(CrowdDelegates.SERVER_TIMEOUT);
            if (await Task.WhenAny(tcs.Task, timeout) != tcs.Task)
            {
                tcs.TrySetResult(null);
            }
            return await tcs.Task;
        }

        public static async Task<PlayerHealth> FindPlayerHealthByAvatarNumber(int targetActor)
        {
            // Continuations run asynchronously so the game thread that completes the source does
            // not go on to run the caller's continuation.
            var tcs = new TaskCompletionSource<PlayerHealth>(TaskCreationOptions.RunContinuationsAsynchronously);
            await Task.Yield(); // Ensure we are on a background thread before enqueueing
            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                try
                {
                    // FindObjectsOfType is a Unity API and must run on the main thread, which is
                    // why the body is queued rather than run here.
                    var allPlayers = UnityEngine.Object.FindObjectsOfType<PlayerHealth>();

                    System.Collections.Generic.List<PlayerHealth> foundPlayers = new System.Collections.Generic.List<PlayerHealth>();
                    if (allPlayers == null)
                    {
                        tcs.TrySetResult(null);
                        return;
                    }

                    foreach (PlayerHealth player in allPlayers)
                    {
                        var photonView = player.GetComponent<PhotonView>();
                        if (photonView != null && ActorNumberOf(photonView) == targetActor)
                        {
                            foundPlayers.Add(player);
                        }
                    }

                    // If several components share the actor number, the first found wins; null
                    // when none match.
                    tcs.TrySetResult(foundPlayers.FirstOrDefault());
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"Error in FindPlayerHealthByAvatarNumber: {ex.Message}");
                    tcs.TrySetResult(null);
                }
            });

            return await AwaitMainThread(tcs);
        }

        public static async Task<PlayerDeathHead> FindPlayerDeathHeadByAvatarNumber(int targetActor)
        {
            var tcs = new TaskCompletionSource<PlayerDeathHead>(TaskCreationOptions.RunContinuationsAsynchronously);
            await Task.Yield(); // Ensure we are on a background thread before enqueueing
            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                try
                {
                    var allPlayers = UnityEngine.Object.FindObjectsOfType<PlayerDeathHead>();

                    System.Collections.Generic.List<PlayerDeathHead> foundPlayers = new System.Collections.Generic.List<PlayerDeathHead>();
                    if (allPlayers == null)
                    {
                        tcs.TrySetResult(null);
                        return;
                    }

                    foreach (PlayerDeathHead player in allPlayers)
                    {
                        var photonView = player.GetComponent<PhotonView>();
                        if (photonView != null && ActorNumberOf(photonView) == targetActor)
                        {
                            foundPlayers.Add(player);
                        }
                    }

                    tcs.TrySetResult(foundPlayers.FirstOrDefault());
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"Error in FindPlayerDeathHeadByAvatarNumber: {ex.Message}");
                    tcs.TrySetResult(null);
                }
            });

            return await AwaitMainThread(tcs);
        }

        /// <summary>
        /// With random set, actorNumber is excluded and a random other avatar is returned;
        /// otherwise the avatar owning actorNumber is returned. With alive set, disabled avatars
        /// are skipped in both modes.
        /// </summary>
        public static async Task<PlayerAvatar> FindPlayerAvatarByNumber(int actorNumber, bool alive = true, bool random = false)
        {
            var tcs = new TaskCompletionSource<PlayerAvatar>(TaskCreationOptions.RunContinuationsAsynchronously);
            await Task.Yield(); // Ensure we are on a background thread before enqueueing
            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                try
                {
                    var avatarList = new System.Collections.Generic.List<PlayerAvatar>();
                    foreach (PlayerAvatar avatar in GameDirector.instance.PlayerList)
                    {
                        var photonView = avatar.GetComponent<PhotonView>();
                        if (photonView == null)
                        {
                            continue;
                        }

                        FieldInfo isDisabledField = typeof(PlayerAvatar)
                            .GetField("isDisabled", BindingFlags.NonPublic | BindingFlags.Instance);
                        // isDisabled is private, so it is read by reflection; if the field cannot
                        // be found every avatar counts as enabled.
                        bool isDisabled = isDisabledField != null && (bool)isDisabledField.GetValue(avatar);
                        if (alive && isDisabled)
                        {
                            continue;
                        }

                        if (random)
                        {
                            // Collects every candidate but the given actor, so the caller never
                            // picks themselves.
                            if (ActorNumberOf(photonView) != actorNumber)
                            {
                                avatarList.Add(avatar);
                            }
                            continue;
                        }

                        if (ActorNumberOf(photonView) == actorNumber)
                        {
                            tcs.TrySetResult(avatar);
                            return;
                        }
                    }

                    if (random && avatarList.Count > 0)
                    {
                        // Unity's integer Range excludes the upper bound, so index is in
                        // 0..Count-1; with 3 candidates it is 0, 1 or 2.
                        int index = UnityEngine.Random.Range(0, avatarList.Count);
                        PlayerAvatar targetAvatar = avatarList[index];
                        tcs.TrySetResult(targetAvatar);
                    }
                    else
                    {
                        tcs.TrySetResult(null);
                    }
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"Error in FindPlayerAvatarByNumber: {ex.Message}");
                    tcs.TrySetResult(null);
                }
            });

            return await AwaitMainThread(tcs);
        }

        /// <summary>
        /// Like the random mode of FindPlayerAvatarByNumber but includes disabled avatars; returns
        /// null when the given actor is the only player.
        /// </summary>
        public static async Task<PlayerAvatar> FindRandomAvatar(int actorNumber)
        {
            var tcs = new TaskCompletionSource<PlayerAvatar>(TaskCreationOptions.RunContinuationsAsynchronously);
            await Task.Yield(); // Ensure we are on a background thread before enqueueing
            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                try
                {
                    var avatarList = new System.Collections.Generic.List<PlayerAvatar>();
                    foreach (PlayerAvatar avatar in GameDirector.instance.PlayerList)
                    {
                        var photonView = avatar.GetComponent<PhotonView>();
                        if (photonView == null)
                        {
                            continue;
                        }

                        if (ActorNumberOf(photonView) != actorNumber)
                        {
                            avatarList.Add(avatar);
                        }
                    }

                    if (avatarList.Count > 0)
                    {
                        int index = UnityEngine.Random.Range(0, avatarList.Count);
                        PlayerAvatar targetAvatar = avatarList[index];
                        tcs.TrySetResult(targetAvatar);
                    }
                    else
                    {
                        tcs.TrySetResult(null);
                    }
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"Error in FindRandomAvatar: {ex.Message}");
                    tcs.TrySetResult(null);
                }
            });

            return await AwaitMainThread(tcs);
        }

        public static async Task<ExtractionPoint> FindRandomExtractionPoint()
        {
            var tcs = new TaskCompletionSource<ExtractionPoint>(TaskCreationOptions.RunContinuationsAsynchronously);
            await Task.Yield(); // Ensure we are on a background thread before enqueueing
            PriroTiaMod.ActionQueue.Enqueue(() =>
            {
                try
                {
                    var extractionPoints = UnityEngine.Object.FindObjectsOfType<ExtractionPoint>();

                    // Get the private 'currentState' field
                    FieldInfo stateField = typeof(ExtractionPoint).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (stateField == null)
                    {
                        PriroTiaMod.mls.LogError("FindRandomExtractionPoint: Could not find 'currentState' field.");
                        tcs.TrySetResult(null);
                        return;
                    }

                    // Filter extraction points based on the desired private 'currentState'
                    var validExtractionPoints = extractionPoints.Where(point =>
                    {
                        object stateValue = stateField.GetValue(point);
                        // The boxed field value is compared with Equals because the private field
                        // is read as object; only Idle and Active points qualify.
                        return stateValue != null && (stateValue.Equals(ExtractionPoint.State.Idle) ||
                                                      stateValue.Equals(ExtractionPoint.State.Active));
                    }).ToArray();

                    if (validExtractionPoints.Length > 0)
                    {
                        int index = UnityEngine.Random.Range(0, validExtractionPoints.Length);
                        ExtractionPoint targetPoint = validExtractionPoints[index];
                        tcs.TrySetResult(targetPoint);
                    }
                    else
                    {
                        tcs.TrySetResult(null);
                    }
                }
                catch (Exception ex)
                {
                    PriroTiaMod.mls.LogError($"Error in FindRandomExtractionPoint: {ex.Message}");
                    tcs.TrySetResult(null);
                }
            });

            return await AwaitMainThread(tcs);
        }


        /// <summary>
        /// Blocking counterpart to AwaitMainThread: returns false and a default result when the
        /// source is not completed within SERVER_TIMEOUT, or is faulted or canceled.
        /// </summary>
        public static bool WaitForMainThread<T>(TaskCompletionSource<T> tcs, out T result)
        {
            // Wait for the value to be set, or timeout
            if (!((IAsyncResult)tcs.Task).AsyncWaitHandle.WaitOne(CrowdDelegates.SERVER_TIMEOUT))
            {
                // Cancelling makes any later result from the game thread a no-op.
                tcs.TrySetCanceled();
            }
            if (tcs.Task.Status == TaskStatus.RanToCompletion)
            {
                result = tcs.Task.Result;
                return true;
            }
            PriroTiaMod.mls.LogWarning("Timed out waiting for the main thread.");
            result = default(T);
            return false;
        }
    }
}

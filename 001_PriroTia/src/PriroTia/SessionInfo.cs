using System;
using static PriroTia.Harmony.PlayerPatch;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace PriroTia
{
    using Player = Il2CppScheduleOne.PlayerScripts.Player;
    /// <summary>
    /// Host/multiplayer state for the current session.
    /// </summary>
    internal static class SessionInfo
    {
        private const float PLAYER_COUNT_REFRESH_INTERVAL = 2f;

        private static float s_nextPlayerCountRefresh;
        private static bool s_otherPlayersPresent;

        /// <summary>
        /// True while PriroTia effects may run on this client. Single player
        /// always runs; networked sessions only run on the host.
        /// </summary>
        public static bool IsHost
        {
            get
            {
                try
                {
                    // A missing player counts as host, and so does any failure. Effects therefore
                    // stay enabled before the player exists or if the lookup throws.
                    var player = PlayerReference.Instance;
                    return player == null || player.IsHost;
                }
                catch
                {
                    return true;
                }
            }
        }

        public static bool IsMultiplayer
        {
            get
            {
                bool multiplayer = CheckMultiplayer();
                // Logs only when the answer changes. s_lastLoggedMultiplayer starts as null, so
                // the first read always logs.
                if (s_lastLoggedMultiplayer != multiplayer)
                {
                    s_lastLoggedMultiplayer = multiplayer;
                    PriroTiaMod.Instance?.Logger.Msg(
                        "Session is now " + (multiplayer ? "multiplayer" : "single player") + ".");
                }

                return multiplayer;
            }
        }

        private static bool? s_lastLoggedMultiplayer;

        private static bool CheckMultiplayer()
        {
            try
            {
                var player = PlayerReference.Instance;
                if (player == null)
                    return false;

                // A client that is not the host can only be in a networked session, so no player
                // count is needed.
                if (!player.IsHost)
                    return true;

                // The local player is the host - count the other players in the
                // scene to tell single player from multiplayer. That sweeps every
                // object in the scene, so only refresh it now and then rather
                // than on every call.
                float now = Time.realtimeSinceStartup;
                // realtimeSinceStartup is not scaled by Time.timeScale, so pausing or slowing the
                // game does not delay the recount. Example: a count taken at 10.0 s is reused
                // until a call at 12.0 s or later.
                if (now >= s_nextPlayerCountRefresh)
                {
                    s_nextPlayerCountRefresh = now + PLAYER_COUNT_REFRESH_INTERVAL;
                    s_otherPlayersPresent = CountPlayers() > 1;
                }

                return s_otherPlayersPresent;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Error($"Unable to determine the session type: {ex}");
                return false;
            }
        }

        private static int CountPlayers()
        {
            try
            {
                // The count includes the local player, so only more than one means others are
                // present. A null result or an exception gives 1, which reads as single player.
                return UnityEngine.Object.FindObjectsOfType<Player>()?.Length ?? 1;
            }
            catch
            {
                return 1;
            }
        }

        public static void Reset()
        {
            // Zero forces a recount on the next call, and null makes the next result log again.
            s_nextPlayerCountRefresh = 0f;
            s_otherPlayersPresent = false;
            s_lastLoggedMultiplayer = null;
        }
    }
}

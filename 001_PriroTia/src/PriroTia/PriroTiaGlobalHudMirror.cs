/*
 * Decides how a timed-effect line reaches every player's HUD. A code must be in the mirrored set,
 * or nothing happens. On the host, the message is broadcast directly to the connected clients. On
 * a remote client, it goes to the host as a request, and the host relays it. Ending an effect
 * follows the same two paths using only the request id.
 */
using System;
using System.Collections.Generic;
using Mirror;

namespace PriroTia
{
    /// <summary>
    /// Effect codes whose timed HUD lines are mirrored to every player via
    /// <see cref="PriroTiaGlobalTimedHudCodeMsg"/>.
    /// </summary>
    internal static class PriroTiaGlobalHudMirrorCodes
    {
        /// <summary>
        /// The ordinal comparer makes membership case-sensitive. The host handler, the client
        /// sender and Announce all check this same set, so adding a code here enables it on every
        /// path at once.
        /// </summary>
        internal static readonly HashSet<string> CodesSet = new HashSet<string>(StringComparer.Ordinal)
        {
            "buff_immunity",
            "buff_inspiring_melody",
            "buff_drink_tipsy",
            "luck_tipsy_surge",
            "luck_tipsy_hangover",
            "player_movement_fast",
            "player_movement_slow",
            "player_movement_very_slow",
            "voice_low",
            "voice_wobble",
            "voice_radio",
        };
    }

    internal static class PriroTiaGlobalHudMirror
    {
        /// <summary>
        /// Mirrors a pollable effect on the viewer HUD: host-direct to all peers, or client → host mirror
        /// message → host broadcast (if <paramref name="code"/> is in
        /// <see cref="PriroTiaGlobalHudMirrorCodes"/>).
        /// </summary>
        internal static void Announce(string code, uint requestId, float durationSeconds)
        {
            // Codes outside the set return silently; those effects keep their HUD line local.
            if (string.IsNullOrEmpty(code) || !PriroTiaGlobalHudMirrorCodes.CodesSet.Contains(code))
            {
                return;
            }

            if (NetworkServer.active)
            {
                // When this process is both server and client, the local connection is excluded,
                // so the host's own HUD gets no networked copy of the line. On a server with no
                // local client, minus is null and every client receives it.
                var minus = Mirror.NetworkClient.active &&
                    NetworkServer.localConnection != null
                    ? NetworkServer.localConnection
                    : null;
                PriroTiaGlobalTimedHud.ServerBroadcastByCode(
                    requestId,
                    code,
                    durationSeconds,
                    minus);
            }
            else
            {
                // The client's send result is ignored; if it is not connected, the announce is
                // simply lost.
                PriroTiaGlobalHudMirrorNetwork.ClientSendAnnounce(requestId, code, durationSeconds);
            }
        }

        /// <summary>
        /// Takes no code, because the receivers clear the line by request id. The same
        /// local-connection exclusion as Announce applies on the host.
        /// </summary>
        internal static void AnnounceEnd(uint requestId)
        {
            if (NetworkServer.active)
            {
                var minus = Mirror.NetworkClient.active &&
                    NetworkServer.localConnection != null
                    ? NetworkServer.localConnection
                    : null;
                PriroTiaGlobalTimedHud.ServerBroadcastRemove(requestId, minus);
            }
            else
            {
                PriroTiaGlobalHudMirrorNetwork.ClientSendRemove(requestId);
            }
        }
    }
}

/*
 * Defines the host-to-client messages that make every player's HUD show the same timed-effect line
 * and clear it by request id. Clients install three receive handlers once, and each one forwards
 * to the HUD. The host sends through three broadcast methods, which loop over all client
 * connections and can skip one of them. The sender-side code decides which connection to skip.
 */
using Mirror;

namespace PriroTia
{
    /// <summary>
    /// Mirror messages so every player’s HUD shows the same timed-effect line
    /// and clears it when the effect ends.
    /// </summary>
    internal static class PriroTiaGlobalTimedHud
    {
        /// <summary>
        /// Keeps the client handlers from being registered twice. UninstallClientHandlerIfNeeded
        /// resets it so a later install runs again.
        /// </summary>
        private static bool _clientHandlersInstalled;

        internal static void InstallClientHandlerIfNeeded()
        {
            if (_clientHandlersInstalled)
            {
                return;
            }

            // Serialization must be in place before handlers are bound, so the code and remove
            // messages can be decoded as soon as they arrive.
            PriroTiaGlobalHudMirrorNetwork.InstallSerialization();
            Mirror.NetworkClient.ReplaceHandler<PriroTiaGlobalTimedHudMsg>(OnGlobalTimedHud, requireAuthentication: true);
            Mirror.NetworkClient.ReplaceHandler<PriroTiaGlobalTimedHudCodeMsg>(
                OnGlobalTimedHudByCode,
                requireAuthentication: true);
            Mirror.NetworkClient.ReplaceHandler<PriroTiaGlobalTimedHudRemoveMsg>(
                OnGlobalTimedHudRemove,
                requireAuthentication: true);
            _clientHandlersInstalled = true;
        }

        internal static void UninstallClientHandlerIfNeeded()
        {
            if (!_clientHandlersInstalled)
            {
                return;
            }

            Mirror.NetworkClient.UnregisterHandler<PriroTiaGlobalTimedHudMsg>();
            Mirror.NetworkClient.UnregisterHandler<PriroTiaGlobalTimedHudCodeMsg>();
            Mirror.NetworkClient.UnregisterHandler<PriroTiaGlobalTimedHudRemoveMsg>();
            _clientHandlersInstalled = false;
        }

        /// <summary>
        /// Handles the numeric-code variant. The ushort is turned back into the enum, then into its
        /// code string. An empty string means no mapping exists, and the message is dropped.
        /// </summary>
        private static void OnGlobalTimedHud(PriroTiaGlobalTimedHudMsg msg)
        {
            var code = PriroTiaHostCcServerExecutor.CodeString((PriroTiaHostCcEffectCode)msg.EffectCode);
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            PriroTiaEffectHud.NotifyNetworkTimed(code, msg.RequestId, msg.DurationSeconds);
        }

        private static void OnGlobalTimedHudByCode(PriroTiaGlobalTimedHudCodeMsg msg)
        {
            if (string.IsNullOrEmpty(msg.Code))
            {
                return;
            }

            PriroTiaEffectHud.NotifyNetworkTimed(msg.Code, msg.RequestId, msg.DurationSeconds);
        }

        /// <summary>
        /// Clears by request id alone, so an id that is not showing presumably has no effect.
        /// </summary>
        private static void OnGlobalTimedHudRemove(PriroTiaGlobalTimedHudRemoveMsg msg) =>
            PriroTiaEffectHud.NotifyMirrorTimedEnded(msg.RequestId);

        /// <summary>
        /// Sends the numeric-code variant, with the enum narrowed to ushort for the wire. It does
        /// nothing unless a server is active.
        /// </summary>
        internal static void ServerBroadcast(
            uint requestId,
            PriroTiaHostCcEffectCode effectCode,
            float durationSeconds,
            NetworkConnection excludeConnection)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            var m = new PriroTiaGlobalTimedHudMsg
            {
                RequestId = requestId,
                EffectCode = (ushort)effectCode,
                DurationSeconds = durationSeconds,
            };
            // The type pattern skips entries that are not client connections, including null
            // values.
            foreach (var kv in NetworkServer.connections)
            {
                if (kv.Value is not NetworkConnectionToClient conn)
                {
                    continue;
                }

                // The excluded connection is matched by reference. Passing null sends to every
                // client.
                if (excludeConnection != null && ReferenceEquals(conn, excludeConnection))
                {
                    continue;
                }

                conn.Send(m);
            }
        }

        /// <summary>
        /// Same loop as ServerBroadcast, but the code travels as a string. The code is not checked
        /// here; callers filter it through CodesSet first.
        /// </summary>
        internal static void ServerBroadcastByCode(
            uint requestId,
            string code,
            float durationSeconds,
            NetworkConnection excludeConnection)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            var m = new PriroTiaGlobalTimedHudCodeMsg
            {
                RequestId = requestId,
                Code = code,
                DurationSeconds = durationSeconds,
            };
            foreach (var kv in NetworkServer.connections)
            {
                if (kv.Value is not NetworkConnectionToClient conn)
                {
                    continue;
                }

                if (excludeConnection != null && ReferenceEquals(conn, excludeConnection))
                {
                    continue;
                }

                conn.Send(m);
            }
        }

        /// <summary>
        /// Sends the id-only removal to every client except the excluded one. It does nothing when
        /// no server is active.
        /// </summary>
        internal static void ServerBroadcastRemove(uint requestId, NetworkConnection excludeConnection)
        {
            if (!NetworkServer.active)
            {
                return;
            }

            var m = new PriroTiaGlobalTimedHudRemoveMsg { RequestId = requestId };
            foreach (var kv in NetworkServer.connections)
            {
                if (kv.Value is not NetworkConnectionToClient conn)
                {
                    continue;
                }

                if (excludeConnection != null && ReferenceEquals(conn, excludeConnection))
                {
                    continue;
                }

                conn.Send(m);
            }
        }
    }
}

/*
 * Carries timed-HUD requests from a remote client to the host, and the host relays them to the
 * other players. It sets up Mirror serialization for four message types: two that a client sends
 * to the host, and two that the host sends out. The host-side handlers are registered once while a
 * server is running, and they only accept codes from the mirrored set. Client-side send helpers
 * apply the same filter before anything leaves the machine.
 */
using HarmonyLib;
using Mirror;

namespace PriroTia
{
    /// <summary>
    /// Remote clients send mirror requests here; the host relays them via <see cref="PriroTiaGlobalTimedHud"/>
    /// messages for <see cref="PriroTiaGlobalHudMirrorCodes"/> only.
    /// </summary>
    internal static class PriroTiaGlobalHudMirrorNetwork
    {
        /// <summary>
        /// Tracks whether the two host handlers are registered. The unregister path clears it, so a
        /// later server session registers them again.
        /// </summary>
        private static bool _serverHandlerInstalled;

        /// <summary>
        /// Sets Mirror's static Writer/Reader delegates by hand for these message types. Running it
        /// again just reassigns the same delegates, which is why every send and registration path
        /// calls it first. Each reader must pull fields in the order its writer wrote them:
        /// RequestId, Code, DurationSeconds. A null Code goes on the wire as an empty string, and
        /// the handlers then drop it.
        /// </summary>
        internal static void InstallSerialization()
        {
            Writer<PriroTiaGlobalTimedHudCodeMsg>.write = (writer, v) =>
            {
                writer.WriteUInt(v.RequestId);
                writer.WriteString(v.Code ?? string.Empty);
                writer.WriteFloat(v.DurationSeconds);
            };
            Reader<PriroTiaGlobalTimedHudCodeMsg>.read = r => new PriroTiaGlobalTimedHudCodeMsg
            {
                RequestId = r.ReadUInt(),
                Code = r.ReadString(),
                DurationSeconds = r.ReadFloat(),
            };

            Writer<PriroTiaGlobalHudMirrorAnnounceFromClient>.write = (writer, v) =>
            {
                writer.WriteUInt(v.RequestId);
                writer.WriteString(v.Code ?? string.Empty);
                writer.WriteFloat(v.DurationSeconds);
            };
            Reader<PriroTiaGlobalHudMirrorAnnounceFromClient>.read = r => new PriroTiaGlobalHudMirrorAnnounceFromClient
            {
                RequestId = r.ReadUInt(),
                Code = r.ReadString(),
                DurationSeconds = r.ReadFloat(),
            };

            // Removal messages carry only the request id; the receiver looks the line up by id
            // alone.
            Writer<PriroTiaGlobalTimedHudRemoveMsg>.write = (writer, v) => writer.WriteUInt(v.RequestId);
            Reader<PriroTiaGlobalTimedHudRemoveMsg>.read = r => new PriroTiaGlobalTimedHudRemoveMsg
            {
                RequestId = r.ReadUInt(),
            };

            Writer<PriroTiaGlobalHudMirrorRemoveFromClient>.write = (writer, v) => writer.WriteUInt(v.RequestId);
            Reader<PriroTiaGlobalHudMirrorRemoveFromClient>.read = r => new PriroTiaGlobalHudMirrorRemoveFromClient
            {
                RequestId = r.ReadUInt(),
            };
        }

        /// <summary>
        /// Serialization is installed on every call. The flag is set only after both handlers are
        /// registered on an active server, so a call made before the server starts changes nothing
        /// and a later call can still register.
        /// </summary>
        internal static void RegisterServerHandlerIfNeeded()
        {
            InstallSerialization();

            if (_serverHandlerInstalled)
            {
                return;
            }

            if (!NetworkServer.active)
            {
                return;
            }

            // ReplaceHandler overwrites any handler already bound to the message type. With
            // requireAuthentication set, only authenticated connections reach these handlers.
            NetworkServer.ReplaceHandler<PriroTiaGlobalHudMirrorAnnounceFromClient>(
                OnServerAnnounceFromClient,
                requireAuthentication: true);
            NetworkServer.ReplaceHandler<PriroTiaGlobalHudMirrorRemoveFromClient>(
                OnServerRemoveFromClient,
                requireAuthentication: true);

            _serverHandlerInstalled = true;
            PriroTiaMod.Instance.Logger.LogInfo(
                "PriroTia: registered global HUD mirror announce (client → host).");
        }

        internal static void UnregisterServerHandlerIfNeeded()
        {
            if (!_serverHandlerInstalled)
            {
                return;
            }

            NetworkServer.UnregisterHandler<PriroTiaGlobalHudMirrorAnnounceFromClient>();
            NetworkServer.UnregisterHandler<PriroTiaGlobalHudMirrorRemoveFromClient>();
            _serverHandlerInstalled = false;
        }

        /// <summary>
        /// Drops messages from a null connection, with an empty code, or with a code outside
        /// CodesSet. The host therefore relays only mirrored effects. The sender is passed as the
        /// connection to exclude, so it gets no echo of its own announce.
        /// </summary>
        private static void OnServerAnnounceFromClient(
            NetworkConnectionToClient conn,
            PriroTiaGlobalHudMirrorAnnounceFromClient msg)
        {
            if (conn == null || string.IsNullOrEmpty(msg.Code) ||
                !PriroTiaGlobalHudMirrorCodes.CodesSet.Contains(msg.Code))
            {
                return;
            }

            PriroTiaGlobalTimedHud.ServerBroadcastByCode(
                msg.RequestId,
                msg.Code,
                msg.DurationSeconds,
                conn);
        }

        /// <summary>
        /// Unlike announce, this path has no code to check. Any request id from a live connection
        /// is relayed to every client except the sender.
        /// </summary>
        private static void OnServerRemoveFromClient(
            NetworkConnectionToClient conn,
            PriroTiaGlobalHudMirrorRemoveFromClient msg)
        {
            if (conn == null)
            {
                return;
            }

            PriroTiaGlobalTimedHud.ServerBroadcastRemove(msg.RequestId, conn);
        }

        /// <summary>
        /// Returns false when the client is not connected, has no connection object, or the code is
        /// not mirrored, and nothing is sent. True only means the message was queued to the host;
        /// the host may still drop it.
        /// </summary>
        internal static bool ClientSendAnnounce(uint requestId, string code, float durationSeconds)
        {
            InstallSerialization();
            if (!Mirror.NetworkClient.isConnected)
            {
                return false;
            }

            var c = Mirror.NetworkClient.connection;
            if (c == null || string.IsNullOrEmpty(code) ||
                !PriroTiaGlobalHudMirrorCodes.CodesSet.Contains(code))
            {
                return false;
            }

            Mirror.NetworkClient.Send(
                new PriroTiaGlobalHudMirrorAnnounceFromClient
                {
                    RequestId = requestId,
                    Code = code,
                    DurationSeconds = durationSeconds,
                });
            return true;
        }

        /// <summary>
        /// Same connection checks as ClientSendAnnounce, without a code filter, because the removal
        /// names only the request id.
        /// </summary>
        internal static bool ClientSendRemove(uint requestId)
        {
            InstallSerialization();
            if (!Mirror.NetworkClient.isConnected)
            {
                return false;
            }

            var c = Mirror.NetworkClient.connection;
            if (c == null)
            {
                return false;
            }

            Mirror.NetworkClient.Send(new PriroTiaGlobalHudMirrorRemoveFromClient { RequestId = requestId });
            return true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BepinControl.Server
{
    /// <summary>
    /// Server ↔ client messaging over the game's own routed RPCs.
    /// No second connection: the client mod registers the same RPCs.
    /// </summary>
    internal static class CCNet
    {
        /// <summary>
        /// Each name must match the one the client mod registers, or messages sent under it are
        /// dropped on arrival.
        /// </summary>
        private const string RpcHello = "CC_Hello";
        private const string RpcHelloReply = "CC_HelloReply";
        private const string RpcEffect = "CC_Effect";
        private const string RpcEffectResult = "CC_EffectResult";
        private const string RpcNotice = "CC_Notice";
        private const string RpcCommand = "CC_Command";
        private const string RpcOpenUrl = "CC_OpenUrl";
        private const string RpcScale = "CC_Scale";
        private const string RpcEffectStatus = "CC_EffectStatus";
        private const string RpcEnemyScale = "CC_EnemyScale";

        /// <summary>Wire protocol revision, sent in HELLO.</summary>
        internal const int Protocol = 2;

        // Local delivery: the host is its own client and never hears its own
        // RPCs, so the pieces it owns are called directly.

        /// <summary>Runs a command on the host itself and says how it went:
        /// (status, message), status being the wire vocabulary — success,
        /// failure, retry, unsupported.</summary>
        internal static Func<string, uint, string, (string status, string message)> LocalExecutor;

        /// <summary>Shows a notice in the host's own world.</summary>
        internal static Action<string> LocalNotice;

        /// <summary>Applies a remote avatar's body scale to a local avatar
        /// instance.</summary>
        internal static Action<long, float> LocalApplyScale;

        /// <summary>
        /// Guards against registering twice on the same ZRoutedRpc instance; cleared by Reset so a
        /// new instance after a rejoin gets registered.
        /// </summary>
        private static bool _registered;

        /// <summary>A creature changed scale: (id, scale factor).</summary>
        internal static Action<ZDOID, float> LocalApplyEnemyScale;

        // ---------------- server side ----------------

        internal static event Action<long, int> ClientHandshook;      // peer, protocol
        /// <summary>
        /// Status arrives as whatever string the client sent; a null status comes through as
        /// "failure".
        /// </summary>
        internal static event Action<long, uint, string, string> EffectResultReceived; // peer, id, success/failure/retry, msg
        internal static event Action<long, string> CommandReceived;   // peer, command line

        /// <summary>
        /// Does nothing until ZRoutedRpc exists, so it must be called again once the instance is
        /// up; only a successful pass sets the flag.
        /// </summary>
        internal static void Register()
        {
            if (_registered)
            {
                return;
            }

            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null)
            {
                return;
            }

            // The parameter types here must match what every sender passes, in order: ids travel
            // as int, so a uint id above int.MaxValue goes out negative and is cast back on
            // receipt.
            rpc.Register<int>(RpcHello, OnHello);
            rpc.Register<int>(RpcHelloReply, OnHelloReply);
            rpc.Register<string, int, string>(RpcEffect, OnEffect);
            rpc.Register<int, string, string>(RpcEffectResult, OnEffectResult);
            rpc.Register<string>(RpcNotice, OnNotice);
            rpc.Register<string>(RpcCommand, OnCommand);
            rpc.Register<string>(RpcOpenUrl, OnOpenUrl);
            rpc.Register<long, float>(RpcScale, OnScale);
            rpc.Register<int, string, int>(RpcEffectStatus, OnEffectStatus);
            rpc.Register<ZDOID, float>(RpcEnemyScale, OnEnemyScale);

            _registered = true;
            Mod.mls.LogInfo($"PriroTia: RPC channel registered (protocol {Protocol})");
        }

        /// <summary>Called on disconnect so a rejoin re-registers without a
        /// restart.</summary>
        internal static void Reset()
        {
            _registered = false;
        }

        /// <summary>
        /// Runs on the CLIENT as it joins: announce our protocol to the server.
        /// </summary>
        internal static void SayHello()
        {
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            ZNetPeer server = ZNet.instance?.GetServerPeer();
            if (rpc == null || server == null)
            {
                return;
            }

            // Only the protocol number is sent; the server answers with its own, and the client
            // compares the two in OnHelloReply.
            rpc.InvokeRoutedRPC(server.m_uid, RpcHello, Protocol);
        }

        /// <summary>Client → server: a command line to run (the server owns
        /// its command box; the client just forwards).</summary>
        internal static void SendCommand(string line)
        {
            ZNetPeer server = ZNet.instance?.GetServerPeer();
            if (server == null)
            {
                return;
            }

            ZRoutedRpc.instance?.InvokeRoutedRPC(server.m_uid, RpcCommand, line ?? string.Empty);
        }

        /// <summary>
        /// Only a dedicated server acts on forwarded commands; on a host or client this RPC is
        /// ignored.
        /// </summary>
        private static void OnCommand(long sender, string line)
        {
            if (!ServerMode.IsDedicatedServer)
            {
                return;
            }

            CommandReceived?.Invoke(sender, line ?? string.Empty);
        }

        // ---------------- avatar scale sync (client mod only) ----------------

        /// <summary>A local avatar changed scale.</summary>
        internal static void ReportScale(long playerId, float scale)
        {
            // Queued so the report goes out behind pending effect actions.
            Mod.ActionQueue.Enqueue(() => SendScaleNow(playerId, scale));
        }

        private static void SendScaleNow(long playerId, float scale)
        {
            // A host is the server, so it sends straight to every client instead of to itself; 0
            // excludes nobody.
            if (ServerMode.IsHost)
            {
                RelayToPeers(0, RpcScale, playerId, scale);
                return;
            }

            ZNetPeer server = ZNet.instance?.GetServerPeer();
            if (server != null)
            {
                ZRoutedRpc.instance?.InvokeRoutedRPC(server.m_uid, RpcScale, playerId, scale);
            }
        }

        /// <summary>Relay one RPC to every peer except the source
        /// (0 = local origin: host to all clients).</summary>
        private static void RelayToPeers(long exclude, string rpc, params object[] args)
        {
            ZNet net = ZNet.instance;
            ZRoutedRpc routed = ZRoutedRpc.instance;
            if (net == null || routed == null)
            {
                return;
            }

            foreach (ZNetPeer peer in net.GetConnectedPeers())
            {
                if (peer != null && peer.m_uid != exclude)
                {
                    // args is passed on as the params array, so the receiver sees the original
                    // parameters and not one array.
                    routed.InvokeRoutedRPC(peer.m_uid, rpc, args);
                }
            }
        }

        /// <summary>
        /// Three roles: a dedicated server hands off to ServerMode, a host relays to the other
        /// clients and applies locally, a plain client applies only what the server sent.
        /// </summary>
        private static void OnScale(long sender, long playerId, float scale)
        {
            if (ServerMode.IsDedicatedServer)
            {
                ServerMode.RelayScale(sender, playerId, scale);
            }
            else if (ServerMode.IsHost)
            {
                RelayToPeers(sender, RpcScale, playerId, scale);
                LocalApplyScale?.Invoke(playerId, scale);
            }
            else if (IsFromServer(sender))
            {
                LocalApplyScale?.Invoke(playerId, scale);
            }
        }

        // ---------------- effect status sync (client mod host only) ----------------

        /// <summary>A timed effect's status/time changed (or it stopped).</summary>
        internal static void ReportEffectStatus(uint token, string status, long remainingMs)
        {
            ZNetPeer server = ZNet.instance?.GetServerPeer();
            if (server == null)
            {
                return;
            }

            // Token and remaining time are narrowed to int; a remainingMs above int.MaxValue
            // (about 24.8 days) overflows.
            ZRoutedRpc.instance?.InvokeRoutedRPC(
                server.m_uid, RpcEffectStatus, (int)token, status ?? "", (int)remainingMs);
        }

        /// <summary>
        /// Only a dedicated server tracks timed status; the token is cast back to uint to match the
        /// id it was sent with.
        /// </summary>
        private static void OnEffectStatus(long sender, int token, string status, int remainingMs)
        {
            if (ServerMode.IsDedicatedServer)
            {
                ServerMode.TimedUpdate((uint)token, status ?? "", remainingMs);
            }
        }

        // ---------------- enemy scale sync (client mod only) ----------------

        /// <summary>A live enemy's scale factor changed. Queued so it lands
        /// behind the spawn effect that created the enemy.</summary>
        internal static void ReportEnemyScale(ZDOID id, float factor)
        {
            // ZDOID.None names no object, so there is nothing for a peer to scale.
            if (id == ZDOID.None)
            {
                return;
            }

            Mod.ActionQueue.Enqueue(() => SendEnemyScaleNow(id, factor));
        }

        private static void SendEnemyScaleNow(ZDOID id, float factor)
        {
            if (ServerMode.IsHost)
            {
                RelayToPeers(0, RpcEnemyScale, id, factor);
                return;
            }

            ZNetPeer server = ZNet.instance?.GetServerPeer();
            if (server != null)
            {
                ZRoutedRpc.instance?.InvokeRoutedRPC(server.m_uid, RpcEnemyScale, id, factor);
            }
        }

        /// <summary>
        /// Same three-role routing as OnScale.
        /// </summary>
        private static void OnEnemyScale(long sender, ZDOID id, float factor)
        {
            if (ServerMode.IsDedicatedServer)
            {
                ServerMode.RelayEnemyScale(sender, id, factor);
            }
            else if (ServerMode.IsHost)
            {
                RelayToPeers(sender, RpcEnemyScale, id, factor);
                LocalApplyEnemyScale?.Invoke(id, factor);
            }
            else if (IsFromServer(sender))
            {
                LocalApplyEnemyScale?.Invoke(id, factor);
            }
        }

        /// <summary>
        /// Sends directly to one peer with no relay or role check, so it is the caller's job to
        /// pick the target.
        /// </summary>
        internal static void SendEnemyScale(long peer, ZDOID id, float factor)
        {
            ZRoutedRpc.instance?.InvokeRoutedRPC(peer, RpcEnemyScale, id, factor);
        }

        /// <summary>Server → one client: catch them up to the current scale.</summary>
        internal static void SendScale(long peer, long playerId, float scale)
        {
            ZRoutedRpc.instance?.InvokeRoutedRPC(peer, RpcScale, playerId, scale);
        }

        private static void OnHello(long sender, int protocol)
        {
            if (!ServerMode.IsDedicatedServer)
            {
                return;
            }

            // The reply goes out before handlers run, so the client hears back even if a handler
            // throws.
            ZRoutedRpc.instance?.InvokeRoutedRPC(sender, RpcHelloReply, Protocol);
            ClientHandshook?.Invoke(sender, protocol);
        }

        // ---------------- client side ----------------

        internal static bool ServerAnswered { get; private set; }

        internal static void ForgetServer()
        {
            ServerAnswered = false;
        }

        /// <summary>
        /// Any reply counts as an answer, matching protocol or not; a mismatch only warns the
        /// player.
        /// </summary>
        private static void OnHelloReply(long sender, int protocol)
        {
            if (ServerMode.IsDedicatedServer)
            {
                return;
            }

            // Set before the version check so a mismatching server still counts as present.
            ServerAnswered = true;
            if (protocol == Protocol)
            {
                Mod.mls.LogInfo($"PriroTia: server speaks protocol {protocol}");
            }
            else
            {
                LocalNotice?.Invoke(
                    $"PriroTia version mismatch (server {protocol}, you {Protocol}).");
            }
        }

        internal static void SendEffect(long peer, string code, uint id, string viewer)
        {
            // The uint id is cast to int for the wire; OnEffect casts it back so the round trip
            // keeps the value.
            ZRoutedRpc.instance?.InvokeRoutedRPC(
                peer, RpcEffect, code, (int)id, viewer ?? string.Empty);
        }

        internal static void SendNotice(long peer, string message)
        {
            message ??= string.Empty;
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            if (rpc == null)
            {
                return;
            }

            // The mod's own channel where it exists. Everyone else gets a
            // chat message (Shout) from the "PriroTia" user, anchored at
            // the peer's position.
            if (ServerMode.HasClientMod(peer))
            {
                rpc.InvokeRoutedRPC(peer, RpcNotice, message);
                Mod.mls.LogInfo($"PriroTia: notice -> peer {peer}: {message}");
                return;
            }

            // Fallback for players without the client mod: the vanilla ChatMessage RPC, which
            // needs a position, talker type and user.
            try
            {
                Vector3 pos = Vector3.zero;
                try
                {
                    // An unknown peer or a failed lookup leaves the message anchored at the origin
                    // instead of dropping it.
                    pos = ZNet.instance?.GetPeer(peer)?.m_refPos ?? Vector3.zero;
                }
                catch
                {
                }

                UserInfo user = new UserInfo { Name = "PriroTia" };
                rpc.InvokeRoutedRPC(
                    peer, "ChatMessage", pos, (int)Talker.Type.Shout, user, message);
                Mod.mls.LogInfo($"PriroTia: chat notice -> peer {peer} at {pos}: {message}");
            }
            catch (Exception e)
            {
                Mod.mls.LogError($"PriroTia: could not chat to peer {peer}: {e}");
            }
        }

        /// <summary>
        /// Effects are accepted only from the server peer; anything else, and everything on a
        /// dedicated server, is ignored.
        /// </summary>
        private static void OnEffect(long sender, string code, int id, string viewer)
        {
            if (!IsFromServer(sender))
            {
                return;
            }

            Func<string, uint, string, (string status, string message)> exec = LocalExecutor;
            if (exec == null)
            {
                // No result is sent here, so the server hears nothing back for this id.
                return; // race: effect before the executor is installed
            }

            // Whatever the handler throws comes back as failure, not silence.
            string status = "retry";
            string msg = "no executor";
            try
            {
                (status, msg) = exec(code, (uint)id, viewer);
            }
            catch (Exception e)
            {
                status = "failure";
                msg = e.Message;
                Mod.mls.LogInfo($"PriroTia: effect '{code}' threw: {e}");
            }

            ZNetPeer server = ZNet.instance?.GetServerPeer();
            if (server != null)
            {
                // The result carries the same int id, so the server can pair it with the request
                // it sent.
                ZRoutedRpc.instance?.InvokeRoutedRPC(
                    server.m_uid, RpcEffectResult, id, status, msg ?? string.Empty);
            }
        }

        private static void OnEffectResult(long sender, int id, string status, string message)
        {
            if (!ServerMode.IsDedicatedServer)
            {
                return;
            }

            // Nulls are normalised so subscribers never see a null status or message.
            EffectResultReceived?.Invoke(sender, (uint)id, status ?? "failure", message ?? string.Empty);
        }

        private static void OnNotice(long sender, string message)
        {
            if (!IsFromServer(sender))
            {
                return;
            }

            LocalNotice?.Invoke(message);
        }

        internal static void SendOpenUrl(long peer, string url)
        {
            ZRoutedRpc.instance?.InvokeRoutedRPC(peer, RpcOpenUrl, url ?? string.Empty);
        }

        /// <summary>Trust check: an https link on prirotia.live (or one of
        /// its subdomains).</summary>
        private static bool IsPriroTiaUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            // Only absolute https URLs get through; relative or other-scheme links are rejected
            // before the host is checked.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            string host = uri.Host;
            // The leading dot in the suffix check rejects hosts that merely end in the same
            // letters without being a subdomain.
            return host.Equals("prirotia.live", StringComparison.OrdinalIgnoreCase)
                   || host.EndsWith(".prirotia.live", StringComparison.OrdinalIgnoreCase);
        }

        private static void OnOpenUrl(long sender, string url)
        {
            if (!IsFromServer(sender))
            {
                return;
            }

            // The origin check runs first, then the link check; both must pass before the browser
            // is opened.
            if (!IsPriroTiaUrl(url))
            {
                Mod.mls.LogWarning($"PriroTia: refused to open a non-PriroTia link: {url}");
                return;
            }

            try
            {
                Application.OpenURL(url);
                Mod.mls.LogInfo($"PriroTia: opened {url} in your browser");
            }
            catch (Exception e)
            {
                // At least show the address to the player.
                Mod.mls.LogError($"PriroTia: could not open the browser: {e.Message}");
                LocalNotice?.Invoke($"PriroTia: open {url}");
            }
        }

        /// <summary>Only our own server peer is a legitimate origin.</summary>
        private static bool IsFromServer(long sender)
        {
            // A dedicated server has no server peer of its own, so nothing reaching it counts as
            // coming from the server.
            if (ServerMode.IsDedicatedServer)
            {
                return false;
            }

            ZNetPeer server = ZNet.instance?.GetServerPeer();
            return server != null && server.m_uid == sender;
        }

        // ---------------- diagnostics ----------------

        /// <summary>
        /// Logs routed RPCs passing through the dedicated server (method hash
        /// and sender) when enabled in the config.
        /// </summary>
        [HarmonyPatch]
        private static class RoutedRpcDiagnostic
        {
            /// <summary>
            /// Both methods are patched, so a routed message passing through the server can be
            /// logged more than once.
            /// </summary>
            private static IEnumerable<MethodBase> TargetMethods()
            {
                yield return AccessTools.Method(typeof(ZRoutedRpc), "HandleRoutedRPC");
                yield return AccessTools.Method(typeof(ZRoutedRpc), "RouteRPC");
            }

            /// <summary>
            /// __0 is the first argument of the patched method; its fields are read by reflection
            /// because the type is not referenced here.
            /// </summary>
            private static void Prefix(object __0)
            {
                if (__0 == null || !ServerMode.IsDedicatedServer)
                {
                    return;
                }

                // The switch is read on every call, so turning it on in the config takes effect
                // without a restart.
                if (!ServerMode.Config.LogRoutedRpcs)
                {
                    return;
                }

                // Logging must never break routing, so reflection failures are swallowed.
                try
                {
                    Type t = __0.GetType();
                    object hash = t.GetField("m_methodHash")?.GetValue(__0);
                    object sender = t.GetField("m_senderPeerID")?.GetValue(__0);
                    Mod.mls.LogInfo(
                        $"PriroTia: rpc hash={hash} " +
                        $"from {sender}");
                }
                catch
                {
                }
            }
        }
    }
}

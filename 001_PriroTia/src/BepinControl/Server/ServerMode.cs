using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;

namespace BepinControl.Server
{
    /// <summary>
    /// Dedicated-server half: tracks which peers run the client mod, sends effects to them, ties their
    /// answers back to whoever asked, and handles the /cc chat command.
    /// </summary>
    internal static class ServerMode
    {
        private static bool _checked;
        private static bool _isDedicated;

        /// <summary>True only on a dedicated server.</summary>
        internal static bool IsDedicatedServer
        {
            get
            {
                // Only a definite answer is cached. A null ZNet.instance or an exception returns
                // false without setting _checked, so a call made before the network exists is
                // asked again later.
                if (_checked) { return _isDedicated; }
                try
                {
                    // Decided by the process name first; ZNet.instance.IsDedicated() is only the fallback.
                    if (Paths.ProcessName.IndexOf("server", StringComparison.OrdinalIgnoreCase) >= 0)
                    { _isDedicated = true; _checked = true; return true; }
                    // The world may not be up yet. This returns false for now but leaves the
                    // question open.
                    if (ZNet.instance == null) { return false; }
                    _isDedicated = ZNet.instance.IsDedicated();
                    _checked = true;
                }
                catch { return false; }
                return _isDedicated;
            }
        }

        /// <summary>True on whichever instance runs the logic against someone's owned world.</summary>
        internal static bool IsHost
        {
            get
            {
                // A dedicated server is never the host. The host is a non-dedicated instance that
                // is also the server.
                try { return !IsDedicatedServer && ZNet.instance?.IsServer() == true; }
                catch { return false; }
            }
        }

        internal static ServerConfig Config { get; private set; } = new ServerConfig();

        /// <summary>Peers that answered with the handshake, and the protocol each speaks.</summary>
        private static readonly Dictionary<long, int> Modded = new Dictionary<long, int>();
        private static readonly HashSet<long> Notified = new HashSet<long>();

        /// <summary>When each peer first appeared, so the first nag can wait out the handshake.</summary>
        private static readonly Dictionary<long, DateTime> FirstSeen = new Dictionary<long, DateTime>();

        /// <summary>Time a modded client needs to introduce itself before it is told off.</summary>
        private static readonly TimeSpan HandshakeGrace = TimeSpan.FromSeconds(15);

        private static bool _started;
        private static uint _token;

        /// <summary>Correlation for one remote effect: filled mid-flight, cleared on its terminal message.</summary>
        private static readonly Dictionary<uint, Action<string, long>> Timed = new Dictionary<uint, Action<string, long>>();

        /// <summary>
        /// Correlation for effects this server applies on a client's behalf, keyed by the server's id so the
        /// peer's answer can be tied back to who asked. The peer is stored as well, because an answer arriving
        /// from the wrong connection must not be believed.
        /// </summary>
        private static readonly Dictionary<uint, PendingEffect> Pending = new Dictionary<uint, PendingEffect>();

        /// <summary>Effects that mutate this server's own copy of the world.</summary>
        private static readonly HashSet<string> WorldScope = new HashSet<string>(StringComparer.Ordinal)
        { "skiptoday", "skiptonight" };

        internal sealed class PendingEffect
        {
            public string Code = "";
            public long Peer;
            public DateTime SentUtc;
            /// <summary>Ends the viewer's action: reports the result and releases the cooldown.</summary>
            public Action<string, string> Complete;
        }

        internal static uint NextToken() => ++_token;

        internal static void Start()
        {
            if (_started) { return; }
            if (!IsDedicatedServer) { return; }

            CCNet.Register();
            // If the routed RPC is not available yet, _started stays false and a later Start call
            // tries again.
            if (!IsRegistered) { return; }

            // Codes ending in "_proxy" get no config entry. WorldScope effects are marked one way
            // and all others the opposite way for the two per-effect settings.
            Config = ServerConfig.LoadOrCreate(
                ControlClient.Delegate.Keys.Where(c => !c.EndsWith("_proxy", StringComparison.Ordinal)),
                WorldScope.Contains,
                c => !WorldScope.Contains(c));

            CCNet.ClientHandshook += OnClientHandshook;
            CCNet.EffectResultReceived += OnEffectResult;
            CCNet.CommandReceived += OnCommand;
            // Set only after every handler is attached, so Relay*, ReconcilePeers and a repeated
            // Start all see a fully wired server.
            _started = true;

            Mod.mls.LogInfo("PriroTia: dedicated-server mode active");
            Mod.mls.LogInfo($"PriroTia: broadcast_effects_to_all_players = {Config.BroadcastEffectsToAllPlayers}");

            if (string.IsNullOrWhiteSpace(Config.ApplicationId))
            {
                Mod.mls.LogWarning("PriroTia: no application_id in PriroTia-Server.json; "
                                 + "players cannot link until one is set.");
                // Server mode stays active without an application id. Only linking and the
                // connectivity check are unavailable.
                return;
            }

            if (Config.CheckConnectivityOnStart) { StreamerLink.BeginConnectivityCheck(); }
        }

        /// <summary>True once the routed RPC instance exists.</summary>
        private static bool IsRegistered => ZRoutedRpc.instance != null;

        // --- discovery ---

        /// <summary>
        /// A peer answered the handshake: they are a PriroTia player, provided they speak our protocol.
        /// </summary>
        private static void OnClientHandshook(long peer, int protocol)
        {
            // Only protocol 2 is accepted. Any other version is logged and never added to Modded,
            // so it gets no effects and can later receive the install notice.
            if (protocol != 2)
            {
                Mod.mls.LogWarning($"PriroTia: peer {peer} speaks protocol {protocol}, " +
                                   $"we speak 2; treating as unmodded");
                return;
            }

            Modded[peer] = protocol;
            // A peer that was nagged before its handshake arrived is no longer treated as
            // unmodded.
            Notified.Remove(peer);
            Mod.mls.LogInfo($"PriroTia: peer {peer} has the client plugin");
            StreamerLink.OnPeerReturned(peer);
            CCNet.SendNotice(peer, StreamerLink.IsLinked(peer)
                ? "PriroTia connected."
                : "PriroTia: type /cc link to connect.");
        }

        internal static bool HasClientMod(long peer) => Modded.ContainsKey(peer);

        /// <summary>
        /// Forward one player's scale to every other player that has the client mod.
        /// </summary>
        internal static void RelayScale(long from, long playerId, float scale)
        {
            if (!_started) { return; }
            // The snapshot keeps the loop independent of Modded changing during the sends. The
            // sender is skipped because it already applied its own scale.
            foreach (long peer in Modded.Keys.Where(p => p != from).ToList()) { CCNet.SendScale(peer, playerId, scale); }
        }

        internal static void RelayEnemyScale(long from, ZDOID id, float factor)
        {
            if (!_started) { return; }
            foreach (long peer in Modded.Keys.Where(p => p != from).ToList()) { CCNet.SendEnemyScale(peer, id, factor); }
        }

        /// <summary>
        /// Rebuild the roster: forget peers that left, and tell unmodded ones about the mod once the
        /// handshake grace has passed.
        /// </summary>
        internal static void ReconcilePeers()
        {
            if (!_started) { return; }
            ZNet net = ZNet.instance;
            if (net == null) { return; }

            HashSet<long> connected = new HashSet<long>(net.GetConnectedPeers().Select(p => p.m_uid));

            // The keys are copied to a list first, because entries are removed while walking them.
            foreach (long gone in Modded.Keys.Where(k => !connected.Contains(k)).ToList())
            { Modded.Remove(gone); Notified.Remove(gone); }
            Notified.RemoveWhere(p => !connected.Contains(p));
            StreamerLink.ReconcilePeers(connected);

            DateTime now = DateTime.UtcNow;
            // TryAdd keeps the earliest timestamp. The grace is counted from the first reconcile
            // that saw the peer, so a peer seen at 10 s is first eligible for a notice at 25 s.
            foreach (long uid in connected) { FirstSeen.TryAdd(uid, now); }
            foreach (long gone in FirstSeen.Keys.Where(k => !connected.Contains(k)).ToList())
            { FirstSeen.Remove(gone); }

            if (!Config.NotifyVanillaClients) { return; }

            // Told off once per connection — nagging them every second would be unplayable in chat.
            foreach (long uid in connected)
            {
                if (Modded.ContainsKey(uid) || Notified.Contains(uid)) { continue; }
                // FirstSeen always has this uid, because every connected uid was added above.
                if (now - FirstSeen[uid] < HandshakeGrace) { continue; }
                // Marked before sending, so the notice goes out once per connection. A reconnect
                // clears the mark through the removals above.
                Notified.Add(uid);
                CCNet.SendNotice(uid, "PriroTia: install the mod to let viewers affect you.");
            }
        }

        // --- effects the server applies ---

        /// <summary>
        /// Run one effect on a client mod's behalf and report the verdict. World effects run here; anything
        /// else goes to the target player, and, when broadcasting is on, to every other modded player too.
        /// "unavailable" when the operator disabled the effect or the target has no client mod.
        /// </summary>
        internal static void Dispatch(string code, uint id, string viewer, long targetPeer,
                                      Action<string, string> complete, Action<string, long> timedUpdate = null)
        {
            // The timed callback is registered before the checks below, keyed by the same id the
            // effect is sent with.
            if (timedUpdate != null) { Timed[id] = timedUpdate; }

            ServerConfig.EffectOverride ov = Config.For(code);
            if (ov.Inactive)
            {
                complete("unavailable", "Disabled by the server operator.");
                return;
            }

            // This runs after the operator check, so disabled world effects are also refused.
            if (WorldEffects.Handles(code))
            {
                (string status, string message) = WorldEffects.Run(code);
                complete(status, message);
                // World effects complete immediately with no Pending entry, so they never time
                // out.
                return; // the world is shared; no one client is asked
            }

            if (!HasClientMod(targetPeer))
            {
                complete("unavailable", "That player does not have the PriroTia client mod.");
                return;
            }

            // Only the target's answer is tracked. Broadcast copies below reuse the same id, but
            // their answers fail the peer check in OnEffectResult and are ignored.
            Send(code, id, viewer, targetPeer, complete);

            // SkipBroadcastFanout lets a single effect opt out even when broadcasting is on for
            // the server.
            if (Config.BroadcastEffectsToAllPlayers && !ov.SkipBroadcastFanout)
            {
                foreach (long peer in Modded.Keys.Where(p => p != targetPeer).ToList())
                { CCNet.SendEffect(peer, code, id, viewer); }
            }
        }

        private static void Send(string code, uint id, string viewer, long peer, Action<string, string> complete)
        {
            Pending[id] = new PendingEffect
            {
                Code = code,
                Peer = peer,
                SentUtc = DateTime.UtcNow,
                Complete = complete,
            };
            CCNet.SendEffect(peer, code, id, viewer);
        }

        /// <summary>An effect reporting its remaining timed duration.</summary>
        internal static void TimedUpdate(uint token, string status, long remainingMs)
        {
            if (!Timed.TryGetValue(token, out Action<string, long> cb)) { return; }
            // "end" is the terminal message, so the entry is dropped before the callback runs. A
            // throwing callback then cannot leave a stale entry behind.
            if (status == "end") { Timed.Remove(token); }
            try { cb(status, remainingMs); }
            catch (Exception e) { Mod.mls.LogError($"PriroTia: timed update failed: {e.Message}"); }
        }

        private static void OnEffectResult(long peer, uint id, string status, string message)
        {
            if (!Pending.TryGetValue(id, out PendingEffect pending)) { return; }
            // An answer from any other peer leaves the entry in place. The right peer can still
            // answer, or ExpirePending reports it as "retry".
            if (pending.Peer != peer) { return; } // not the client we asked
            // Removed before Complete runs, so the viewer's action is finished exactly once even
            // if Complete throws or a duplicate answer arrives.
            Pending.Remove(id);
            pending.Complete?.Invoke(status, message);
        }

        /// <summary>A peer that never answers must not hold a viewer forever.</summary>
        internal static void ExpirePending(TimeSpan timeout)
        {
            if (Pending.Count == 0) { return; }
            DateTime cutoff = DateTime.UtcNow - timeout;
            // The matching ids are copied to a list first, because the loop removes from Pending
            // while going through them.
            foreach (uint id in Pending.Where(kv => kv.Value.SentUtc < cutoff).Select(kv => kv.Key).ToList())
            {
                PendingEffect p = Pending[id];
                Pending.Remove(id);
                // "retry" rather than a failure, so the viewer's action can be attempted again.
                // For example, with a 30 s timeout, an effect sent at 12:00:00 expires on the
                // first call after 12:00:30.
                p.Complete?.Invoke("retry", "The target client did not respond.");
            }
        }

        // --- chat command ---

        private static void OnCommand(long peer, string line)
        {
            // A null line is treated as empty. Repeated spaces produce no empty tokens.
            string[] parts = (line ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // parts[0] is the command word itself, so the verb is the second token. For example,
            // "/cc Link" gives "link", and a bare "/cc" gives "help".
            string verb = (parts.Length > 1 ? parts[1] : "help").ToLowerInvariant();

            Mod.mls.LogInfo($"PriroTia: command '{verb}' from peer {peer} "
                          + $"({(HasClientMod(peer) ? "modded" : "unmodded")})");

            switch (verb)
            {
                case "link":
                    // Linking can be disabled while unlink and status keep working, so already
                    // linked players can still check or leave.
                    if (!Config.AllowPlayerLinking)
                    { CCNet.SendNotice(peer, "PriroTia linking is disabled on this server."); break; }
                    StreamerLink.BeginLink(peer);
                    break;
                case "unlink":
                    CCNet.SendNotice(peer, StreamerLink.Unlink(peer) ? "PriroTia account unlinked."
                                                                     : "You are not linked.");
                    break;
                case "status":
                    CCNet.SendNotice(peer, StreamerLink.Describe(peer));
                    break;
                default:
                    CCNet.SendNotice(peer, "PriroTia: /cc link | /cc unlink | /cc status");
                    break;
            }
        }
    }
}

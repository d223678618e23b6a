using System.Collections.Generic;
using System.Linq;
using OnlineLink;

namespace BepinControl.Server
{
    /// <summary>
    /// Each peer's link to a Crowd Control account: /cc link asks the online link service for a
    /// claim code and tells the peer; the peer is linked once an account has claimed that code.
    /// </summary>
    internal static class StreamerLink
    {
        private static readonly Dictionary<long, string> Codes = new Dictionary<long, string>();

        internal static void BeginConnectivityCheck()
        {
            if (LinkService.Reachable) { Mod.mls.LogInfo("PriroTia: link service reachable"); }
            else { Mod.mls.LogWarning("PriroTia: link service unreachable; players cannot link."); }
        }

        internal static void BeginLink(long peer)
        {
            string code = LinkService.NewClaimCode(ServerMode.Config.ApplicationId, peer);
            Codes[peer] = code;
            CCNet.SendNotice(peer, $"PriroTia: claim code {code} with your Crowd Control account to link.");
        }

        internal static bool IsLinked(long peer) => Codes.TryGetValue(peer, out string code) && LinkService.IsClaimed(code);

        internal static bool Unlink(long peer) => Codes.Remove(peer);

        internal static string Describe(long peer)
        {
            if (IsLinked(peer)) { return "PriroTia: linked."; }
            return Codes.TryGetValue(peer, out string code)
                ? $"PriroTia: code {code} is not claimed yet."
                : "PriroTia: not linked; type /cc link.";
        }

        internal static void OnPeerReturned(long peer)
        {
            if (IsLinked(peer)) { Mod.mls.LogInfo($"PriroTia: peer {peer} is back and still linked"); }
        }

        /// <summary>A code not yet claimed was for a peer's connection: it goes when they leave.</summary>
        internal static void ReconcilePeers(HashSet<long> connected)
        {
            foreach (long gone in Codes.Keys.Where(p => !connected.Contains(p) && !IsLinked(p)).ToList()) { Codes.Remove(gone); }
        }
    }
}

/*
 * Stand-in for the survival game's routed RPCs and peers that BepinControl.Server's CCNet and
 * ServerMode use (global namespace): the network's server peer and connected peers, object ids,
 * chat users and talker types, and ZRoutedRpc, which runs the calls addressed to the local peer
 * through their registered methods and keeps the calls addressed to other peers, per peer.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNetPeer
{
    public long m_uid;
    public Vector3 m_refPos;
}

public partial class ZNet
{
    /// <summary>The local peer's id.</summary>
    public long m_uid = 1;
    public bool m_dedicated, m_isServer;
    /// <summary>The server this game joined; null when it is the server or plays alone.</summary>
    public ZNetPeer m_serverPeer;
    public readonly List<ZNetPeer> m_peers = new();

    public ZNetPeer GetServerPeer() => m_serverPeer;
    public bool IsDedicated() => m_dedicated;
    public bool IsServer() => m_isServer;
    public List<ZNetPeer> GetConnectedPeers() => m_peers;
    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);
}

public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;

    public long id;

    public bool Equals(ZDOID other) => id == other.id;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => id.GetHashCode();
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
}

public partial class UserInfo
{
    public string Name;
}

public partial class Talker
{
    public enum Type { Shout }
}

public partial class ZRoutedRpc
{
    public partial class RoutedRPCData
    {
        public long m_senderPeerID;
        public long m_target;
        public int m_methodHash;
        public string m_method;
        public object[] m_parameters;
    }

    public static ZRoutedRpc instance;

    private readonly Dictionary<string, Delegate> m_functions = new();

    /// <summary>The calls sent to each other peer, oldest first.</summary>
    public readonly Dictionary<long, List<RoutedRPCData>> m_sent = new();

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name] = f;

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        RouteRPC(new RoutedRPCData { m_senderPeerID = ZNet.instance.m_uid, m_target = targetPeerID, m_methodHash = methodName.GetHashCode(), m_method = methodName, m_parameters = parameters });

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RouteRPC(RoutedRPCData rpcData)
    {
        if (rpcData.m_target == ZNet.instance.m_uid) HandleRoutedRPC(rpcData);
        else lock (m_sent) (m_sent.TryGetValue(rpcData.m_target, out var calls) ? calls : m_sent[rpcData.m_target] = new()).Add(rpcData);
    }

    /// <summary>A call that reached this peer: its registered method runs, given the sender.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleRoutedRPC(RoutedRPCData data)
    {
        if (m_functions.TryGetValue(data.m_method, out Delegate f)) f.DynamicInvoke(data.m_parameters.Prepend(data.m_senderPeerID).ToArray());
    }
}

/*
 * Stand-in for the Mirror networking library: the server and client roles of this game, their
 * connections and message handlers, and messages written and read through the Writer<T>/Reader<T>
 * delegates (a message whose writer or reader is not set cannot be sent). One process plays the
 * local game: as host (server and client at once, the local connection between them), or as a
 * client of a stand-in host in this process, whose handlers run as the server: while a message
 * from the client is handled the server is active, and the host's answers reach the client's
 * handlers. Another player's game sends to the server through its connection (SendToServer).
 * Messages are delivered at once.
 */
using System.Text;
using UnityEngine;

namespace Mirror;

public interface NetworkMessage { }

public static class Writer<T>
{
    public static Action<NetworkWriter, T> write;
}

public static class Reader<T>
{
    public static Func<NetworkReader, T> read;
}

public partial class NetworkWriter
{
    internal readonly List<byte> bytes = new();

    public void WriteByte(byte value) => bytes.Add(value);
    public void WriteUInt(uint value) => bytes.AddRange(BitConverter.GetBytes(value));
    public void WriteFloat(float value) => bytes.AddRange(BitConverter.GetBytes(value));

    public void WriteString(string value)
    {
        byte[] text = Encoding.UTF8.GetBytes(value ?? "");
        WriteUInt((uint)text.Length);
        bytes.AddRange(text);
    }
}

public partial class NetworkReader(byte[] bytes)
{
    private int m_position;

    public byte ReadByte() => bytes[m_position++];
    public uint ReadUInt() => BitConverter.ToUInt32(bytes, (m_position += 4) - 4);
    public float ReadFloat() => BitConverter.ToSingle(bytes, (m_position += 4) - 4);

    public string ReadString()
    {
        int length = (int)ReadUInt();
        return Encoding.UTF8.GetString(bytes, (m_position += length) - length, length);
    }
}

/// <summary>One end of a link: what is sent on it reaches the other side's handler for that message.</summary>
public abstract partial class NetworkConnection
{
    /// <summary>The player object this connection owns.</summary>
    public NetworkIdentity identity { get; set; }

    public abstract void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage;

    /// <summary>The message as it crosses the wire: written by its Writer, read back by its Reader.</summary>
    internal static T Transfer<T>(T message) where T : struct, NetworkMessage
    {
        var writer = new NetworkWriter();
        (Writer<T>.write ?? throw new InvalidOperationException($"no writer for {typeof(T).Name}"))(writer, message);
        return (Reader<T>.read ?? throw new InvalidOperationException($"no reader for {typeof(T).Name}"))(new NetworkReader(writer.bytes.ToArray()));
    }
}

/// <summary>The server's link to one client.</summary>
public partial class NetworkConnectionToClient(int connectionId) : NetworkConnection
{
    public int connectionId { get; } = connectionId;

    /// <summary>Messages this client was sent while it is not the local game (another player's).</summary>
    public readonly List<object> Received = new();

    /// <summary>What this player's game sends to the server.</summary>
    public void SendToServer<T>(T message) where T : struct, NetworkMessage => NetworkServer.Deliver(this, Transfer(message));

    public override void Send<T>(T message, int channelId = 0)
    {
        T arrived = Transfer(message);
        if (this == NetworkServer.localConnection || this == NetworkClient.HostLink) NetworkClient.Deliver(arrived);
        else Received.Add(arrived);
    }
}

/// <summary>The client's link to the server.</summary>
public partial class NetworkConnectionToServer : NetworkConnection
{
    public override void Send<T>(T message, int channelId = 0) => NetworkServer.Deliver(NetworkClient.HostLink ?? NetworkServer.localConnection, Transfer(message));
}

public static partial class NetworkServer
{
    private static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> s_handlers = new();

    public static bool active { get; set; }

    /// <summary>The host's own client, while this game hosts.</summary>
    public static NetworkConnectionToClient localConnection { get; set; }

    public static readonly Dictionary<int, NetworkConnectionToClient> connections = new();

    /// <summary>Objects spawned for every client.</summary>
    public static readonly List<GameObject> Spawned = new();

    public static bool HasHandler<T>() => s_handlers.ContainsKey(typeof(T));

    public static void ReplaceHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage =>
        s_handlers[typeof(T)] = (conn, message) => handler(conn, (T)message);

    public static bool UnregisterHandler<T>() where T : struct, NetworkMessage => s_handlers.Remove(typeof(T));

    public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null) => Spawned.Add(obj);

    /// <summary>A message from a client reaches the server's handler; on a client the stand-in host handles it as the server.</summary>
    internal static void Deliver<T>(NetworkConnectionToClient from, T message)
    {
        if (!s_handlers.TryGetValue(typeof(T), out var handler)) return;
        bool wasActive = active;
        active = true;
        try { handler(from, message); }
        finally { active = wasActive; }
    }
}

public static partial class NetworkClient
{
    private static readonly Dictionary<Type, Action<object>> s_handlers = new();

    public static bool active { get; set; }
    public static bool isConnected { get; set; }
    public static NetworkConnection connection { get; set; }
    public static NetworkIdentity localPlayer { get; set; }

    /// <summary>The stand-in host's link to this client, while this game is another player's client.</summary>
    public static NetworkConnectionToClient HostLink { get; set; }

    public static bool HasHandler<T>() => s_handlers.ContainsKey(typeof(T));

    public static void ReplaceHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage =>
        s_handlers[typeof(T)] = message => handler((T)message);

    public static bool UnregisterHandler<T>() where T : struct, NetworkMessage => s_handlers.Remove(typeof(T));

    public static void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage => connection?.Send(message, channelId);

    internal static void Deliver<T>(T message)
    {
        if (s_handlers.TryGetValue(typeof(T), out var handler)) handler(message);
    }
}

public partial class NetworkIdentity : MonoBehaviour
{
    public uint netId { get; set; }
    public bool isLocalPlayer { get; set; }
    public NetworkConnectionToClient connectionToClient { get; set; }
}

public partial class NetworkBehaviour : MonoBehaviour
{
    public bool isServer => NetworkServer.active;
    public bool isLocalPlayer => GetComponent<NetworkIdentity>()?.isLocalPlayer ?? false;
    public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();

    public virtual void OnStartClient() { }
}

public partial class NetworkManager : MonoBehaviour
{
    public static NetworkManager singleton { get; set; }

    public List<GameObject> spawnPrefabs = new();

    public virtual void OnStartServer() { }
    public virtual void OnStopServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnStopClient() { }
    public virtual void OnClientConnect() { }
}

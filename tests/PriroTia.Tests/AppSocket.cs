using System.Net;
using System.Net.Sockets;
using System.Text;
using ConnectorLib.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriroTia.Tests;

/// <summary>Plays the Crowd Control app: listens on a free loopback port and talks to the mod.</summary>
public sealed class AppSocket : IDisposable
{
    private TcpListener m_listener;
    private TcpClient m_mod;
    private readonly List<byte> m_partial = new();
    private uint m_nextId = 1000;

    public int Port { get; }

    public AppSocket(int port = 0)
    {
        m_listener = new TcpListener(IPAddress.Loopback, port);
        m_listener.Start();
        Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
    }

    public bool IsConnected => m_mod?.Connected ?? false;

    /// <summary>A further connection waits to be accepted.</summary>
    public bool ConnectionPending => m_listener.Pending();

    /// <summary>Waits (running game frames) for the mod to connect.</summary>
    public void AcceptMod()
    {
        Task<TcpClient> accept = m_listener.AcceptTcpClientAsync();
        StandIn.Engine.RunUntil(() => accept.IsCompleted, 1500, realTime: true);
        m_mod = accept.Result;
        m_partial.Clear();
    }

    public uint Send(string code, long? durationMs = null, RequestType type = RequestType.Start, uint? id = null)
    {
        var request = new EffectRequest { type = type, id = id ?? m_nextId++, code = code, duration = durationMs, viewer = "tester" };
        Write(request);
        return request.id;
    }

    /// <summary>Writes the messages, each zero-terminated, in one write.</summary>
    public void Write(params object[] messages) =>
        m_mod.GetStream().Write(messages.SelectMany(m => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(m)).Append((byte)0)).ToArray());

    /// <summary>Runs game frames until a message that matches arrives; earlier ones are dropped.</summary>
    public JObject WaitFor(Func<JObject, bool> match, int maxFrames = 600)
    {
        JObject found = null;
        StandIn.Engine.RunUntil(() => (found = Read().FirstOrDefault(match)) != null, maxFrames, realTime: true);
        Assert.True(found != null, "the mod sent no matching message");
        return found;
    }

    public JObject WaitForEffect(uint id, string status, int maxFrames = 600) =>
        WaitFor(m => (uint?)m["id"] == id && (string)m["status"] == status, maxFrames);

    private IEnumerable<JObject> Read()
    {
        var messages = new List<JObject>();
        NetworkStream stream = m_mod.GetStream();
        var buffer = new byte[4096];
        while (stream.DataAvailable)
        {
            int read = stream.Read(buffer, 0, buffer.Length);
            for (int i = 0; i < read; i++)
            {
                if (buffer[i] != 0) { m_partial.Add(buffer[i]); continue; }
                messages.Add(JObject.Parse(Encoding.UTF8.GetString(m_partial.ToArray())));
                m_partial.Clear();
            }
        }
        return messages;
    }

    /// <summary>The app goes away: the connection and the listener close.</summary>
    public void Dispose()
    {
        m_mod?.Close();
        m_listener.Stop();
    }
}

/// <summary>The main start as BepInEx runs it: world loaded, plugin built and Loaded, app connected.</summary>
public sealed class ModFixture : IDisposable
{
    public AppSocket App { get; private set; }

    public PriroTiaMod Mod { get; }

    public ModFixture()
    {
        StandIn.World.Load();
        App = new AppSocket();
        NetworkClient.CV_PORT = App.Port;
        Mod = new PriroTiaMod();
        Mod.Load();
        App.AcceptMod();
    }

    /// <summary>Closes the app and opens it again on the same port.</summary>
    public void RestartApp()
    {
        int port = App.Port;
        App.Dispose();
        App = new AppSocket(port);
        App.AcceptMod();
    }

    public void Dispose() => App.Dispose();
}

[CollectionDefinition("mod")]
public class ModCollection : ICollectionFixture<ModFixture> { }

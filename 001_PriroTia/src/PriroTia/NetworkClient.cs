/*
 * Runs one background connection loop and serves other threads through a shared m_tcp field.
 * NetworkLoop opens the socket, queues a GameUpdate request and then blocks in ReadLoop, which
 * cuts the stream into messages and passes each to Receive. Receive answers keep-alives itself,
 * refuses Start requests whose code the loader can't resolve, and queues everything else on the
 * scheduler. Send may be called from any thread, and RequestReconnect interrupts both the reading
 * and the wait between attempts.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ConnectorLib.JSON;
using Newtonsoft.Json;
using PriroTia.Delegates.Effects;

namespace PriroTia;

/// <summary>
/// The link to the Crowd Control app on this machine. A background thread connects to
/// CV_HOST:CV_PORT, reads zero-terminated JSON messages and hands each request to the scheduler;
/// when the app goes away it waits and connects again. Keep-alives are answered at once.
/// </summary>
public class NetworkClient
{
    public static string CV_HOST = "127.0.0.1";
    public static int CV_PORT = 51337;

    private static readonly TimeSpan RECONNECT_DELAY = TimeSpan.FromSeconds(1);

    private readonly PriroTiaMod m_mod;
    private readonly object m_sendLock = new();
    /// <summary>
    /// Set by RequestReconnect so that the wait in NetworkLoop ends at once instead of after
    /// RECONNECT_DELAY; as an auto-reset event it releases one wait and then clears itself.
    /// </summary>
    private readonly AutoResetEvent m_reconnect = new(false);
    private TcpClient m_tcp;

    public bool Connected => m_tcp?.Connected ?? false;

    public NetworkClient(PriroTiaMod mod)
    {
        m_mod = mod;
        new Thread(NetworkLoop) { IsBackground = true, Name = "PriroTia network" }.Start();
    }

    /// <summary>Drops the current connection (if any) and connects again without waiting; true once asked.</summary>
    public bool RequestReconnect()
    {
        // Closing the socket ends the blocking Read in ReadLoop, so the loop reaches its
        // close-and-wait step.
        m_tcp?.Close();
        m_reconnect.Set();
        return true;
    }

    public bool Send(SimpleJSONResponse message)
    {
        // Read once into a local so that the check and the writes below use the same socket even
        // if NetworkLoop replaces m_tcp meanwhile.
        TcpClient tcp = m_tcp;
        if (message == null || tcp == null || !tcp.Connected) return false;
        try
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            // The lock keeps each message and its zero terminator together when several threads
            // send at once.
            lock (m_sendLock)
            {
                NetworkStream stream = tcp.GetStream();
                stream.Write(json, 0, json.Length);
                stream.WriteByte(0);
            }
            return true;
        }
        catch (Exception ex)
        {
            PriroTiaMod.mls.LogWarning($"Send failed: {ex.Message}");
            return false;
        }
    }

    private void NetworkLoop()
    {
        while (true)
        {
            try
            {
                m_tcp = new TcpClient();
                m_tcp.Connect(CV_HOST, CV_PORT);
                PriroTiaMod.mls.LogInfo("Connected to Crowd Control");
                // The scheduler reports the game state on the game frame.
                m_mod.Scheduler?.Enqueue(new SimpleJSONRequest { type = RequestType.GameUpdate }, null);
                // Returns only when Read reports the end of the stream; a closed or broken socket
                // throws instead.
                ReadLoop(m_tcp.GetStream());
            }
            catch (Exception ex) when (ex is SocketException or System.IO.IOException or ObjectDisposedException or InvalidOperationException)
            {
            }
            m_tcp?.Close();
            m_reconnect.WaitOne(RECONNECT_DELAY);
        }
    }

    private void ReadLoop(NetworkStream stream)
    {
        var message = new List<byte>();
        var buffer = new byte[4096];
        int read;
        // message persists across reads, so a message split over two reads is joined; with bytes
        // A,0,B in one read, A is parsed and B waits for its terminator.
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            for (int i = 0; i < read; i++)
            {
                if (buffer[i] != 0)
                {
                    message.Add(buffer[i]);
                    continue;
                }
                Receive(SimpleJSONRequest.Parse(Encoding.UTF8.GetString(message.ToArray())));
                message.Clear();
            }
        }
        PriroTiaMod.mls.LogInfo("Disconnected from Crowd Control");
    }

    private void Receive(SimpleJSONRequest request)
    {
        if (request == null) return;
        if (request.IsKeepAlive)
        {
            Send(new EmptyResponse { type = ResponseType.KeepAlive });
            return;
        }
        Effect effect = null;
        // Only Start requests are checked here; any other request is queued with a null effect.
        if (request is EffectRequest effectRequest && effectRequest.type == RequestType.Start
            && !(m_mod.EffectLoader?.TryGetEffect(effectRequest.code, out effect) ?? false))
        {
            Send(new EffectResponse(effectRequest.ID, EffectStatus.Unavailable, StandardErrors.UnknownEffect));
            return;
        }
        m_mod.Scheduler?.Enqueue(request, effect);
    }
}

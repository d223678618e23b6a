using System.Net.Sockets;

namespace PriroTia.Common
{
    public static class TcpClientEx
    {
        public static bool IsConnected(this TcpClient client)
        {
            try
            {
                if (client?.Client == null || !client.Client.Connected) return false;

                // A zero-timeout read poll is true when data is waiting or the peer has closed.
                // Peeking for zero bytes tells these apart without consuming data.
                bool getDisconnected = client.Client.Poll(0, SelectMode.SelectRead);
                if (!getDisconnected) return true;

                byte[] _ = new byte[1];
                if (client.Client.Receive(_, SocketFlags.Peek) == 0) return false;

                return true;
            }
            catch { return false; }
        }
    }
}

using System;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace BepinControl
{
    public class EffectUpdateModern
    {
        public enum Status
        {
            STATUS_VISIBLE = 128,
            STATUS_NOTVISIBLE = 129,
            STATUS_SELECTABLE = 130,
            STATUS_NOTSELECTABLE = 131,
        }

        public string[] ids;
        public int status;

        public readonly string idType = "effect";
        public readonly int type = 1;

        public EffectUpdateModern(Status status, params String[] ids)
        {
            this.status = (int)status;
            this.ids = ids;
        }

        /// <summary>
        /// Messages are JSON terminated by a single zero byte, so the receiver can split the stream
        /// on it; the payload must not contain a raw zero byte.
        /// </summary>
        public void Send(Socket socket)
        {
            if (socket is null || !socket.Connected) return;
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
            byte[] toSend = new byte[data.Length + 1];
            Buffer.BlockCopy(data, 0, toSend, 0, data.Length);
            toSend[data.Length] = 0;
            // The lock keeps concurrent senders from interleaving bytes on the shared socket;
            // Connected is checked again because it can drop between the first check and taking
            // the lock.
            lock (ControlClient.SocketSendLock)
            {
                if (socket.Connected) socket.Send(toSend);
            }
        }
    }
}

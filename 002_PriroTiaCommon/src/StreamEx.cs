using System;
using System.IO;

namespace PriroTia.Common
{
    public static class StreamEx
    {
        public static byte[] GetBytes(this Stream stream)
        {
            // Rewinds seekable streams so the whole content is copied. Non-seekable streams copy
            // from their current position.
            try { if (stream.CanSeek) _ = stream.Seek(0, SeekOrigin.Begin); } catch { }

            using var ms = new MemoryStream();

            stream.CopyTo(ms);

            return ms.ToArray();
        }
    }
}

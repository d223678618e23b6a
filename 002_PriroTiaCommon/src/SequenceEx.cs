using System;
using System.Buffers;
using System.Text;

namespace PriroTia.Common
{
    public static class SequenceEx
    {
        /// <summary>
        /// Reads from the first segment only, then advances by one byte.
        /// </summary>
        public static byte SliceReadByte(this ref ReadOnlySequence<byte> buffer)
        {
            var val = ReadByte(in buffer);
            buffer = buffer.Slice(1);
            return val;
        }
        public static byte ReadByte(this in ReadOnlySequence<byte> buffer) => buffer.First.Span.ReadByte();

        /// <summary>
        /// Advances by 2 bytes after reading. The read is declared elsewhere, so its byte order is
        /// not shown here.
        /// </summary>
        public static ushort SliceReadUInt16(this ref ReadOnlySequence<byte> buffer)
        {
            var val = buffer.First.Span.ReadUInt16();
            buffer = buffer.Slice(2);
            return val;
        }

        public static uint SliceReadUInt32(this ref ReadOnlySequence<byte> buffer)
        {
            var val = buffer.First.Span.ReadUInt32();
            buffer = buffer.Slice(4);
            return val;
        }

        public static ulong SliceReadUInt64(this ref ReadOnlySequence<byte> buffer)
        {
            var val = buffer.First.Span.ReadUInt64();
            buffer = buffer.Slice(8);
            return val;
        }


        /// <summary>
        /// Checks that the first length bytes are zero. It throws when the buffer holds fewer than
        /// length bytes, and a length of 0 is always true.
        /// </summary>
        public static bool IsZero(this in ReadOnlySequence<byte> buffer, uint length = 1)
        {
            if (length == 0)
                return true;

            foreach (var segment in buffer)
            {
                var span = segment.Span;
                for (var i = 0; i < span.Length; i++)
                {
                    if (span[i] != 0)
                        return false;

                    if ((length -= 1) == 0)
                        return true;
                }
            }

            throw new InvalidOperationException("The buffer was too short.");
        }

        /// <summary>
        /// Copies length bytes, then advances past them; a buffer that is too short throws.
        /// </summary>
        public static byte[] SliceReadArray(this ref ReadOnlySequence<byte> buffer, uint length)
        {
            var val = buffer.Slice(0, length).ToArray();
            buffer = buffer.Slice(length);
            return val;
        }
        public static byte[] ReadArray(this in ReadOnlySequence<byte> buffer, uint length) => buffer.Slice(0, length).ToArray();

        /// <summary>
        /// The buffer is passed by value, so the caller's sequence does not advance.
        /// </summary>
        public static string ReadString(this ReadOnlySequence<byte> buffer) => buffer.SliceReadString();
        /// <summary>
        /// Reads 16-bit chars until a 0 char, then advances past what was read. A final lone 2-byte
        /// char is never read, because the loop needs more than 2 bytes remaining.
        /// </summary>
        public static string SliceReadString(this ref ReadOnlySequence<byte> buffer)
        {
            var builder = new StringBuilder(checked((int)buffer.Length) / 2);
            while (buffer.Length > 2) //chars are UInt16s. Assume that there always has to be at least two bytes before abort
            {
                var nextChar = (char)buffer.SliceReadUInt16();
                if (nextChar == 0) break;
                builder.Append(nextChar);
            }
            return builder.ToString();
        }
    }
}

using System;
using System.Buffers;
using System.IO;

namespace PriroTia.Common
{
    public static class StreamReaderEx
    {
        /// <summary>
        /// Reads characters up to a NUL or the end of the stream. The NUL is consumed but not
        /// returned. Returns null, not an empty string, when nothing precedes it.
        /// </summary>
        public static string ReadToNull(this StreamReader reader)
        {
            var array = ArrayPool<char>.Shared.Rent(1024);
            var index = 0;

            try
            {
                while (true)
                {
                    // Doubles the buffer when full. The old buffer is returned here, so finally
                    // returns only the current one.
                    if (index == array.Length)
                    {
                        char[] replacementBuffer = ArrayPool<char>.Shared.Rent(array.Length * 2);

                        array.AsSpan(0, index).CopyTo(replacementBuffer);
                        ArrayPool<char>.Shared.Return(array);

                        array = replacementBuffer;
                    }

                    var ch = reader.Read();

                    if (ch is -1 or 0) break;

                    array[index++] = (char)ch;
                }

                return index > 0 ? new string(array, 0, index) : null;
            }
            finally
            {
                ArrayPool<char>.Shared.Return(array);
            }
        }
    }
}

using System.Collections.Generic;
using System.Text;

namespace PriroTia.Common
{
    public static class StringBuilderEx
    {
        public static string AsNumeric(this StringBuilder stringBuilder)
        {
            StringBuilder hexBuilder = new();
            using (var enumerator = stringBuilder.GetEnumerator())
                while (enumerator.MoveNext())
                    hexBuilder.Append(((ushort)enumerator.Current).ToString("X2"));

            return hexBuilder.ToString();
        }

        /// <summary>
        /// Walks the builder's chunks directly instead of first building a string.
        /// </summary>
        public static IEnumerator<char> GetEnumerator(this StringBuilder stringBuilder)
        {
            foreach (var chunk in stringBuilder.GetChunks())
                for (var i = 0; i < chunk.Span.Length; i++)
                    yield return chunk.Span[i];
        }
    }
}

using System;
using System.Collections.Generic;


namespace PriroTia.Common
{
    public static class RangeEx
    {
        /// <summary>
        /// From-end indices become negative numbers, not offsets from a length, so ^3..^1 gives
        /// [-3,-2]. A start after the end makes the length negative and throws.
        /// </summary>
        public static int[] AsArray(this Range range)
        {
            var offset = range.Start.IsFromEnd ? -range.Start.Value : range.Start.Value;
            var length = range.End.IsFromEnd ? -range.End.Value : range.End.Value;
            length = checked(length - offset);

            var array = new int[length];

            for (var i = 0; i < length; i++)
                array[i] = checked(offset + i);

            return array;
        }

        /// <summary>
        /// Lazy form of AsArray. An end at or before the start yields nothing rather than throwing.
        /// </summary>
        public static IEnumerable<int> AsIEnumerable(this Range range)
        {
            var offset = range.Start.IsFromEnd ? -range.Start.Value : range.Start.Value;
            var length = range.End.IsFromEnd ? -range.End.Value : range.End.Value;
            length = checked(length - offset);

            for (var i = 0; i < length; i++)
                yield return checked(offset + i);
        }
    }
}

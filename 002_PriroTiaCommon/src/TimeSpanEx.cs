using System;

namespace PriroTia.Common
{
    public static class TimeSpanEx
    {
        /// <summary>
        /// Maps exactly TimeSpan.Zero to null; negative values pass through unchanged.
        /// </summary>
        public static TimeSpan? NullIfZero(this TimeSpan value) => value == TimeSpan.Zero ? null : value;
    }
}

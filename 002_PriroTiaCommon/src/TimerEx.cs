using System;
using System.Threading;

namespace PriroTia.Common
{
    public static class TimerEx
    {
        /// <summary>
        /// Converts both SITimeSpan values to TimeSpan and returns Timer.Change's result.
        /// </summary>
        public static bool Change(this Timer timer, SITimeSpan dueTime, SITimeSpan period)
        {
            return timer.Change(
                (TimeSpan)dueTime,
                (TimeSpan)period
            );
        }
    }
}

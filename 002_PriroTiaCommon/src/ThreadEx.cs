using System;
using System.Threading;

namespace PriroTia.Common
{
    public static class ThreadEx
    {
        /// <summary>
        /// Blocks the calling thread after converting the SITimeSpan to TimeSpan.
        /// </summary>
        public static void Sleep(SITimeSpan timeSpan) => Thread.Sleep((TimeSpan)timeSpan);
    }
}

using System;
using System.Threading;

namespace PriroTia.Common
{
    public static class ReaderWriterLockEx
    {
        /// <summary>
        /// Retries until the lock is acquired, so this blocks indefinitely while a writer holds the
        /// lock.
        /// </summary>
        public static void AcquireReaderLock(this ReaderWriterLock readerWriterLock)
        {
            while (true)
            {
                try { readerWriterLock.AcquireReaderLock(int.MaxValue); break; }
                catch (ApplicationException) { continue; } // writer lock already exists. wait until it is available
            }
        }
        /// <summary>
        /// Retries until the lock is acquired, so this blocks indefinitely while readers or another
        /// writer hold it.
        /// </summary>
        public static void AcquireWriterLock(this ReaderWriterLock readerWriterLock)
        {
            while (true)
            {
                try { readerWriterLock.AcquireWriterLock(int.MaxValue); break; }
                catch (ApplicationException) { continue; } // reader lock already exists. wait until it is available
            }
        }
    }
}

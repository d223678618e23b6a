using System;
using System.Threading;
using System.Threading.Tasks;

namespace PriroTia.Common
{
    public static class SemaphoreSlimEx
    {
        /// <summary>
        /// Disposable handle that releases the semaphore once on dispose, and only if the wait
        /// succeeded.
        /// </summary>
        public class AsyncWaitResult : IDisposable
        {
            private SemaphoreSlim _semaphore;

            public AsyncWaitResult(SemaphoreSlim semaphore) => _semaphore = semaphore;

            /// <summary>
            /// False after a timed-out wait, since no semaphore is stored and dispose then releases
            /// nothing.
            /// </summary>
            public bool IsAcquired => _semaphore != null;

            private bool _disposed;
            /// <summary>
            /// The finalizer also releases, so an undisposed handle frees its slot only whenever
            /// the GC runs.
            /// </summary>
            ~AsyncWaitResult() => Dispose(false);
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing)
            {
                if (_disposed) return;

                _semaphore?.Release();
                _disposed = true;
            }
        }

        public static async Task<AsyncWaitResult> UseWaitAsync(this SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync();
            return new AsyncWaitResult(semaphore);
        }

        public static async Task<AsyncWaitResult> UseWaitAsync(this SemaphoreSlim semaphore, CancellationToken cancelToken)
        {
            await semaphore.WaitAsync(cancelToken);
            return new AsyncWaitResult(semaphore);
        }

        /// <summary>
        /// On timeout the returned handle is not acquired; callers must check IsAcquired before
        /// relying on the lock.
        /// </summary>
        public static async Task<AsyncWaitResult> UseWaitAsync(this SemaphoreSlim semaphore, TimeSpan timeout)
             => new AsyncWaitResult(await semaphore.WaitAsync(timeout) ? semaphore : null);

        public static async Task<AsyncWaitResult> UseWaitAsync(this SemaphoreSlim semaphore, TimeSpan timeout, CancellationToken cancelToken)
             => new AsyncWaitResult(await semaphore.WaitAsync(timeout, cancelToken) ? semaphore : null);

        public static async Task<AsyncWaitResult> UseWaitAsync(this SemaphoreSlim semaphore, int millisecondsTimeout)
             => new AsyncWaitResult(await semaphore.WaitAsync(millisecondsTimeout) ? semaphore : null);
    }
}

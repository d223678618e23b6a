using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace PriroTia.Common
{
    public static class TaskEx
    {
        public static Task Delay(SITimeSpan timeSpan) => Task.Delay((TimeSpan)timeSpan);
        
        [DebuggerStepThrough]
        public static async void Forget(this Task task) 
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        [DebuggerStepThrough]
        public static async void Forget(this Task task, bool silent)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (!silent) Log.Error(ex, false);
            }
        }

        /// <summary>
        /// The continuation runs only after success. If self faults or is canceled, the returned
        /// task ends canceled and the fault is not passed on.
        /// </summary>
        public static Task<R> Then<R, TResult>(this Task<TResult> self, Func<TResult, R> f) => self.ContinueWith(t => f(t.Result), TaskContinuationOptions.OnlyOnRanToCompletion);
        public static Task Then(this Task self, Action f) => self.ContinueWith(_ => f(), TaskContinuationOptions.OnlyOnRanToCompletion);
        public static Task Then(this Task self, Action<Task> f) => self.ContinueWith(f, TaskContinuationOptions.OnlyOnRanToCompletion);

        /// <summary>
        /// f receives the AggregateException, and the returned task completes normally either way.
        /// </summary>
        public static Task Catch(this Task self, Action<Exception> f) => self.ContinueWith(t => { if (t.IsFaulted) f(t.Exception); });
        /// <summary>
        /// Blocks until self finishes and never rethrows its exception.
        /// </summary>
        public static void Done(this Task self) => self.ContinueWith(_ => { }).Wait();

        public static Task<TResult> WaitAsync<TResult>(this Task<TResult> self, SITimeSpan timeout) => self.WaitAsync((TimeSpan)timeout);
    }
}

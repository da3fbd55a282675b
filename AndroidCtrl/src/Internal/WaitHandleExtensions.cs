/*
 * Lets a WaitHandle be awaited by registering a thread-pool wait instead of blocking a thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.Internal
{
    internal static class WaitHandleExtensions
    {
        /// <summary>
        /// Waits with no time limit, so only the token can end the wait early.
        /// </summary>
        public static Task<bool> WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken = default)
        {
            return WaitOneAsync(handle, Timeout.InfiniteTimeSpan, cancellationToken);
        }

        public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken
        cancellationToken = default)
        {
            // The task ends one of two ways: true when the handle is signalled, or canceled when
            // the timeout elapses or the token fires. It never completes with false, so a timeout
            // surfaces as a cancellation when awaited.
            var tcs = new TaskCompletionSource<bool>();

            var ctr = cancellationToken.Register(new Action(() => tcs.TrySetCanceled()));
            var rwh = ThreadPool.RegisterWaitForSingleObject(handle, (_, timedOut) =>
            {
                if (timedOut)
                {
                    tcs.TrySetCanceled();
                }
                else
                {
                    tcs.TrySetResult(true);
                }
            }, null, timeout, true);

            // Once the task finishes, by either path, the thread-pool wait and the token callback
            // are both released.
            tcs.Task.ContinueWith(_ => { rwh.Unregister(null); return ctr.Unregister(); });

            return tcs.Task;
        }
    }
}

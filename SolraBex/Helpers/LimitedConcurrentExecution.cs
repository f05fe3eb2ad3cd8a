using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Callers that cannot get a semaphore slot skip the work instead of queueing for it.
    /// </summary>
    public static class LimitedConcurrentExecution
    {
        /// <summary>
        /// Runs the given semaphore based action immediately if it is available.
        /// </summary>
        /// <param name="action">Action to run given semaphore is available.</param>
        /// <param name="millisecondsTimeout">optional time to wait for the semaphore in milliseconds.</param>
        /// <remarks>synchronous, nothing is run if the semaphore is not available to initialize</remarks>
        public static void RunIfAvailable(this SemaphoreSlim semaphore, Action action, int millisecondsTimeout = 0)
        {
            if (semaphore == null) {
                throw new ArgumentNullException(nameof(semaphore));
            }
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            // With the default timeout of 0, Wait returns at once; false means the action is
            // skipped with no exception.
            if (semaphore.Wait(millisecondsTimeout))
            {
                try
                {
                    action();
                }
                finally
                {
                    // Released in finally so that a throwing action does not keep the slot.
                    semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Runs the given semaphore based action immediately if it is available.
        /// </summary>
        /// <param name="action">Task to run given semaphore is available.</param>
        /// <remarks>synchronous, nothing is run if the semaphore is not available to initialize</remarks>
        public static async Task RunIfAvailable(this SemaphoreSlim semaphore, Func<Task> action, int millisecondsTimeout = 0)
        {
            if (semaphore == null) {
                throw new ArgumentNullException(nameof(semaphore));
            }
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            // Uses the synchronous Wait, so a nonzero timeout blocks the calling thread before the
            // first await.
            if (semaphore.Wait(millisecondsTimeout))
            {
                try
                {
                    await action().ConfigureAwait(false);
                }
                finally
                {
                    // The slot is held until the returned task completes, not just until it
                    // starts.
                    semaphore.Release();
                }
            }
        }
    }
}

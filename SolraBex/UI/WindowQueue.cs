/*
 * Shows dialogs one at a time through an async window service, in the order their parameters
 * arrive. Each ShowNext call queues its parameter and waits on a one-slot semaphore. Whichever
 * call holds the semaphore drains the queue, showing every entry, including ones queued meanwhile
 * by other calls. Current is the parameter being shown and is reset to default once the queue is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public class WindowQueue<TParam> : IWindowQueue<TParam>, IDisposable
    {
        // _queue is mutated from multiple threads, so we need a lock.
        private readonly object _queueLock;
        private readonly LinkedList<TParam> _queue;
        // Lets only one ShowNext loop show dialogs at a time.
        private readonly SemaphoreSlim _sem;

        private readonly IAsyncWindowService<TParam> _asyncWindowService;

        public WindowQueue([NotNull] IAsyncWindowService<TParam> asyncWindowService)
        {
            if (asyncWindowService == null) throw new ArgumentNullException(nameof(asyncWindowService), "[NullGuard] asyncWindowService is null.");

            _queueLock = new object();
            _queue = new LinkedList<TParam>();
            _sem = new SemaphoreSlim(1, 1);

            _asyncWindowService = asyncWindowService;
        }

        [CanBeNull]
        public TParam Current { get; private set; }

        /// <summary>
        /// Drops the first still-queued entry that matches the predicate. The dialog already taken
        /// into Current is not affected.
        /// </summary>
        public void RemoveFirst([NotNull] Func<TParam, bool> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate), "[NullGuard] predicate is null.");

            lock (_queueLock)
            {
                var toRemove = _queue.FirstOrDefault(predicate);
                if (toRemove != null) _queue.Remove(toRemove);
            }
        }

        public Task ShowNext([NotNull] TParam param)
        {
            if (param == null) throw new ArgumentNullException(nameof(param), "[NullGuard] param is null.");

            return ShowNextCore(param);
        }

        // Note that this function can be re-entered from inside the Task.
        // lock cannot span awaits, so a semaphore is used.
        private async Task ShowNextCore(TParam param)
        {
            Enqueue(param);
            // Example: call A is showing X while call B queues Y and waits here. A's loop then
            // shows Y and releases. B acquires, finds the queue empty and returns, so B's task
            // completes only after Y has been shown.
            await _sem.WaitAsync().ConfigureAwait(false);
            try
            {
                while (MoveNext())
                {
                    await _asyncWindowService.ShowDialog(Current).ConfigureAwait(false);
                }
            }
            finally
            {
                // Released in finally so a failing dialog does not block later callers.
                _sem.Release();
            }
        }

        private void Enqueue(TParam param)
        {
            lock (_queueLock) _queue.AddLast(param);
        }

        private bool MoveNext()
        {
            lock (_queueLock)
            {
                if (_queue.Any())
                {
                    // Current is set and the entry removed under the same lock, so RemoveFirst
                    // cannot take an entry that is about to be shown.
                    Current = _queue.First.Value;
                    _queue.RemoveFirst();
                    return true;
                }
                Current = default(TParam);
                return false;
            }
        }

        #region Dispose

        /// <summary>
        /// Disposes only the semaphore; queued parameters are left as they are.
        /// </summary>
        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _sem?.Dispose();
            }
        }

        #endregion
    }
}

/*
 * Fans values pushed through OnNext out to every subscribed observer, processing up to a set
 * number of values at once on a background loop. OnNext queues the value and makes sure one loop
 * task is running. The loop copies the observer list, drains the queue through
 * ParallelAsync.ForEach, and when idle waits up to ten seconds for more values before ending.
 * Subscribing and unsubscribing stop the loop before changing the list and restart it afterwards.
 * After OnError or OnCompleted, depending on the constructor flags, further calls throw; Dispose
 * stops the loop and later calls throw too.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NullGuard;

namespace Amazon.CloudDrive.Helpers
{
    public class ParallelSubject<T> : IObservable<T>, IObserver<T>, IDisposable
    {
        private readonly object _observersLock = new object();
        private readonly List<IObserver<T>> _observers;
        /// <summary>
        /// Values waiting for delivery; several delivery tasks dequeue from it at once, so values
        /// can reach observers out of order.
        /// </summary>
        private readonly ConcurrentQueue<T> _onNextValues;
        private readonly object _taskLock = new object();
        private readonly bool _terminateOnComplete;
        private readonly bool _terminateOnError;

        private readonly int _maxDegreeOfParallelism;
        private bool _disposed;
        private bool _finalized;
        /// <summary>
        /// Token of the current loop; swapped in atomically when a loop starts and swapped out when
        /// it is stopped.
        /// </summary>
        private CancellationTokenSource _shouldRunCts;
        /// <summary>
        /// Holds the continuation task, so a loop counts as running until its cleanup has finished.
        /// </summary>
        private Task _task;

        public ParallelSubject(int maxDegreeOfParallelism = 4, bool terminateOnComplete = true,
            bool terminateOnError = true)
        {
            _finalized = false;
            _disposed = false;
            _terminateOnComplete = terminateOnComplete;
            _terminateOnError = terminateOnError;
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
            _observers = new List<IObserver<T>>();
            _onNextValues = new ConcurrentQueue<T>();
            // Starts a loop at once; with an empty queue it waits ten seconds and then ends.
            MakeSureParallelOnNextLoopRunning();
        }

        public IDisposable Subscribe([AllowNull] IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException(nameof(observer), "[NullGuard] observer is null.");

            var retval = default(IDisposable);
            // The loop is stopped before the observer list changes and is started again
            // afterwards with the new list.
            StopParallelOnNext();
            lock (_observersLock)
            {
                _observers.Add(observer);
                retval = new ParallelSubjectSubscription(observer, this);
            }
            // A disposed subject gets the observer added but no restarted loop.
            if (!_disposed)
                MakeSureParallelOnNextLoopRunning();
            return retval ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IDisposable Amazon.CloudDrive.Helpers.ParallelSubject`1::Subscribe(System.IObserver`1<T>)' is null.");
        }

        public void OnNext([AllowNull] T value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
            if (_finalized)
                throw new Exception("Cannot call OnNext after calling OnError or OnCompleted.");
            if (_disposed)
                throw new ObjectDisposedException("ParallelSubject");

            _onNextValues.Enqueue(value);

            MakeSureParallelOnNextLoopRunning();
        }

        public void OnError([AllowNull] Exception error)
        {
            if (error == null) throw new ArgumentNullException(nameof(error), "[NullGuard] error is null.");
            if (_finalized)
                throw new Exception("Cannot call OnError after calling OnError or OnCompleted.");
            if (_disposed)
                throw new ObjectDisposedException("ParallelSubject");

            // With terminateOnError false, errors are passed on and the subject stays usable.
            _finalized = _terminateOnError;

            // The lock is held until every observer returns, so subscribing, unsubscribing and the
            // loop's list copy wait for error delivery.
            lock (_observersLock)
            {
                Parallel.ForEach(_observers, o => { o.OnError(error); });
            }
        }

        public void OnCompleted()
        {
            if (_finalized)
                throw new Exception("Cannot call OnCompleted after calling OnError or OnCompleted.");
            if (_disposed)
                throw new ObjectDisposedException("ParallelSubject");

            _finalized = _terminateOnComplete;

            lock (_observersLock)
            {
                Parallel.ForEach(_observers, o => { o.OnCompleted(); });
            }
        }

        private void MakeSureParallelOnNextLoopRunning()
        {
            lock (_taskLock)
            {
                // Only one loop runs at a time; a call while one is active just relies on it to
                // drain the new value.
                if (_task != null && !_task.IsCompleted)
                    return;

                // The new token is installed before the old one is cancelled, so a lingering old
                // loop sees cancellation and stops.
                var newToken = new CancellationTokenSource();
                var oldToken = Interlocked.Exchange(ref _shouldRunCts, newToken);
                oldToken?.Cancel();
                oldToken?.Dispose();

                _task = Task.Run(() => ParallelOnNext(newToken)).ContinueWith(
                    t =>
                    {
                        // ParallelOnNext handles its own exceptions, so a fault here is passed to
                        // observers as an error.
                        if (t.Exception != null)
                            OnError(t.Exception);

                        lock (_taskLock)
                        {
                            // Cleared before the restart check so the nested call below does not
                            // see the finished task as running.
                            _task = null;
                        }

                        // Restarts if values arrived after the loop decided to end and nothing has
                        // stopped it, so none is left queued.
                        if (!newToken.IsCancellationRequested && !_onNextValues.IsEmpty)
                            MakeSureParallelOnNextLoopRunning();
                    },
                    TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        private void StopParallelOnNext()
        {
            Task task;
            lock (_taskLock)
            {
                // No loop means nothing to stop; the current token is left in place.
                if (_task == null)
                    return;

                task = _task;
            }

            // Clearing the field means the next start finds no old token to cancel.
            var tokenToCancel = Interlocked.Exchange(ref _shouldRunCts, null);
            try
            {
                tokenToCancel?.Cancel();
                // The wait is bounded so subscribe, unsubscribe and dispose cannot block forever;
                // a timeout is only logged.
                var waitSucceeded = task.Wait(TimeSpan.FromSeconds(10));
                if (!waitSucceeded)
                    App.Logger.Error(
                        $"The ParallelOnNext loop didn't exist in 10 seconds or less for {GetType().Name}.");
            }
            finally
            {
                tokenToCancel?.Dispose();
            }
        }

        private IEnumerable<T> GetOnNextValues()
        {
            // Lazily drains the queue and ends as soon as it is seen empty; values added later
            // wait for the next pass.
            while (!_onNextValues.IsEmpty)
            {
                if (_onNextValues.TryDequeue(out var value))
                    yield return value;
            }
        }

        private async Task ParallelOnNext(CancellationTokenSource tokenSource)
        {
            while (!tokenSource.IsCancellationRequested)
            {
                try
                {
                    // An idle loop waits up to ten seconds; cancellation during the wait throws
                    // and is caught below, and the loop then exits.
                    if (_onNextValues.Count == 0)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(10), tokenSource.Token).ConfigureAwait(false);

                        // Ending here completes the task, so the next OnNext starts a fresh loop.
                        if (tokenSource.IsCancellationRequested ||
                            _onNextValues.Count == 0)
                            return;
                    }

                    var observers = default(IObserver<T>[]);
                    lock (_observersLock)
                    {
                        // The list is copied so delivery does not hold the lock; observers added
                        // or removed later take effect on the next pass.
                        observers = _observers.ToArray();
                    }

                    // Delivers one value to every observer in turn, so a throwing observer stops
                    // the others from getting that value and the exception goes to the error
                    // handler.
                    Task<bool> body(T value, CancellationToken token)
                    {
                        if (token.IsCancellationRequested)
                            return Task.FromResult(false);

                        foreach (var observer in observers)
                            observer.OnNext(value);

                        return Task.FromResult(true);
                    }

                    // Up to _maxDegreeOfParallelism values are delivered at once, each on its own
                    // worker.
                    await ParallelAsync.ForEach(GetOnNextValues(), new ParallelAsyncOptions
                    {
                        MaxDegreeOfParallelism = () => _maxDegreeOfParallelism,
                        CancellationToken = tokenSource.Token
                    }, body, OnError).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // No worries
                }
                catch (Exception ex)
                {
                    // Any other failure is passed to observers as an error, and the loop continues
                    // unless the token is cancelled.
                    OnError(ex);
                }
            }
        }

        public void Dispose()
        {
            // A second Dispose throws instead of being ignored.
            if (_disposed)
                throw new ObjectDisposedException("ParallelSubject");

            _disposed = true;

            StopParallelOnNext();
        }

        /// <summary>
        /// Removes its observer on dispose, stopping the loop first so no pass keeps delivering
        /// from the old list, and starting it again afterwards.
        /// </summary>
        private class ParallelSubjectSubscription : IDisposable
        {
            private readonly IObserver<T> _obs;
            private readonly ParallelSubject<T> _subject;

            public ParallelSubjectSubscription(IObserver<T> observer, ParallelSubject<T> subject)
            {
                _obs = observer;
                _subject = subject;
            }

            public void Dispose()
            {
                _subject.StopParallelOnNext();
                lock (_subject._observersLock)
                {
                    _subject._observers.Remove(_obs);
                }
                // Like Subscribe, the loop is only restarted while the subject is not disposed.
                if (!_subject._disposed)
                    _subject.MakeSureParallelOnNextLoopRunning();
            }
        }
    }
}

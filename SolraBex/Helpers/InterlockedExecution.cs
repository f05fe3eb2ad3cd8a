using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Runs func for all concurrent Execute callers at most once at a time. Callers arriving during
    /// a run wait for that run's next value, or, if it gives none, for a run started as it ends.
    /// </summary>
    public class InterlockedExecution<T>
    {
        private readonly Func<IObserver<T>, Task> _func;
        private readonly SubjectLite<T> _subject;
        private long _subjectLock;
        private long _waiting;

        public InterlockedExecution(Func<IObserver<T>, Task> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));

            _func = func;
            _subject = new SubjectLite<T>();
        }

        public void Reset()
        {
            Interlock.Unlock(ref _subjectLock);
        }

        public IObservable<T> ExecutionCompleted
        {
            get
            {
                return _subject;
            }
        }

        public bool IsExecuting
        {
            get
            {
                return Interlock.IsLocked(ref _subjectLock);
            }
        }

        /// <summary>
        /// Each caller's task completes only when func calls OnNext or OnError on the subject, or
        /// throws. Completing without a value fails the task with NotSupportedException.
        /// </summary>
        public Task<T> Execute()
        {
            var tcs = new TaskCompletionSource<T>();
            // Counted until this caller has its value; the count drops inside OnNext or OnError,
            // before the run that gave the value can end.
            Interlocked.Increment(ref _waiting);
            tcs.Task.ContinueWith(t => Interlocked.Decrement(ref _waiting), TaskContinuationOptions.ExecuteSynchronously);
            var observer = new ExecuteObserver(tcs);
            //Subscribe to execution events
            var unsubscriber = _subject.Subscribe(observer);
            
            //If not currently executing, then start it
            if (!IsExecuting)
            {
                // Two callers may both get here. Only the one that takes the lock in InnerExecute
                // runs func, and the other returns at once.
                Task.Run(InnerExecute);
            }
            
            // Return Subjects task; effectively subscribing for value
            return tcs.Task.ContinueWith((t) =>
            {
                //Unsubscribe once a result is returned
                unsubscriber.Dispose();
                return t;
            }).Unwrap();
        }

        private async Task InnerExecute()
        {
            if (!Interlock.TryLock(ref _subjectLock))
            {
                return;
            }

            try
            {
                await _func(_subject)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Exceptions go to every current waiter instead of escaping the background task.
                _subject.OnError(e);
            }
            finally
            {
                // Unlocked even on failure so the next Execute can start a new run. Callers that
                // came after this run gave its value still wait, so a new run starts for them.
                Reset();
                if (Interlocked.Read(ref _waiting) > 0)
                {
                    Task.Run(InnerExecute);
                }
            }
        }

        private class ExecuteObserver : IObserver<T>
        {
            private readonly TaskCompletionSource<T> _tcs;

            public ExecuteObserver(TaskCompletionSource<T> tcs)
            {
                _tcs = tcs;
            }

            public void OnCompleted()
            {
                _tcs.TrySetException(new NotSupportedException("Cannot call OnCompleted in ExecuteObserver."));
            }

            public void OnError(Exception error)
            {
                if (error == null) throw new ArgumentNullException(nameof(error));

                // Cancellation turns the waiting task into a cancelled task instead of a faulted
                // one.
                if (error is OperationCanceledException)
                {
                    _tcs.TrySetCanceled();
                }
                else
                {
                    _tcs.TrySetException(error);
                }
            }

            public void OnNext(T value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                // TrySetResult keeps only the first value, so later values from the same run are
                // ignored by this waiter.
                _tcs.TrySetResult(value);
            }
        }
    }
}

/*
 * Runs a pull-based parallel loop over an IParallelEnumerator. ForEach starts worker tasks while
 * fewer than the effective parallelism limit are registered. Each worker runs the body on the item
 * it was started with, then keeps pulling items from the shared source until the source returns
 * false or the options' token is cancelled. Started tasks sit in a dictionary keyed by an
 * increasing id, guarded by one lock, and each task's continuation removes its entry and records a
 * ParallelAsyncTaskCompleted. ForEach returns those records once no worker is live and no new one
 * can start; on cancellation it awaits the registered tasks and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Helpers
{
    public class ParallelAsyncEnumerator<TSource> : IDisposable
    {
        [NotNull] private readonly ParallelAsyncOptions _options;
        /// <summary>
        /// Registered tasks by id, counting ones whose body has not started yet or whose
        /// continuation has not run; this count, not the live-worker counter, is checked against
        /// the parallelism limit.
        /// </summary>
        [NotNull] private readonly Dictionary<long, ConfiguredTaskAwaitable> _runningTasks;
        /// <summary>
        /// Snapshot of the dictionary's keys, replaced on every add and remove; a worker's position
        /// in it is what the source receives as its index, so positions can shift as tasks come and
        /// go.
        /// </summary>
        [NotNull] private List<long> _runningTasksIndex;
        [NotNull] private readonly object _runningTasksLock;
        [NotNull] private readonly IParallelEnumerator<TSource> _source;
        /// <summary>
        /// Filled by task continuations under the lock and returned as-is by ForEach.
        /// </summary>
        [NotNull] private readonly List<ParallelAsyncTaskCompleted> _completions;
        /// <summary>
        /// Cancelled when the caller's token is cancelled (through the registration below) or by
        /// Dispose; its token drives the sleeps in ForEach and the task starts.
        /// </summary>
        [NotNull] private readonly CancellationTokenSource _cts;
        private CancellationTokenRegistration _registration;

        /// <summary>
        /// Counts workers currently inside ParallelTask, changed only with Interlocked; it is
        /// passed to the source so it can see how many pullers are active.
        /// </summary>
        private long _currentTasksRunningCount;
        /// <summary>
        /// Source of task ids; the first started task gets id 1.
        /// </summary>
        private long _totalTasksStartedCount;

        public ParallelAsyncEnumerator([NotNull] IParallelEnumerator<TSource> source,
            [NotNull] ParallelAsyncOptions options)
        {
            if (source == null) throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
            if (options == null) throw new ArgumentNullException(nameof(options), "[NullGuard] options is null.");

            _runningTasksLock = new object();
            _source = source;
            _options = options;
            _cts = new CancellationTokenSource();
            // If the caller's token is already cancelled, Register runs the callback at once, so
            // _cts is cancelled before any loop starts.
            _registration = options.CancellationToken.Register(() => { _cts.Cancel(); });

            _runningTasks = new Dictionary<long, ConfiguredTaskAwaitable>();
            _completions = new List<ParallelAsyncTaskCompleted>();
        }

        public int CurrentTasksRunningCount => (int) Interlocked.Read(ref _currentTasksRunningCount);

        private void IncrementCurrentTasksRunningCount()
        {
            Interlocked.Increment(ref _currentTasksRunningCount);
        }

        private void DecrementCurrentTasksRunningCount()
        {
            Interlocked.Decrement(ref _currentTasksRunningCount);
        }

        public bool IsTaskExitRequested => _options.CancellationToken.IsCancellationRequested;

        /// <summary>
        /// Read without the lock; only the check inside TryStartParallelTask, which holds the lock,
        /// is authoritative. A limit of -1 (no limit) compares as the largest unsigned value.
        /// </summary>
        public bool AreThereTooManyTasksRunning => (uint) _runningTasks.Count >= (uint) _options.EffectiveMaxDegreeOfParallelism;

        /// <summary>
        /// With a limit of 4, counts 0 to 3 allow another start and 4 does not.
        /// </summary>
        public bool AreThereTooFewTasksRunning => (uint) _runningTasks.Count < (uint) _options.EffectiveMaxDegreeOfParallelism;

        public void Dispose()
        {
            // Cancelling and disposing are queued to the thread pool and Dispose returns without
            // waiting; cancelling _cts makes a pending sleep in ForEach throw.
            Task.Run(() =>
                {
                    _cts.Cancel();
                    _source?.Dispose();
                    _registration.Dispose();
                    _cts?.Dispose();
                }
            );
        }

        public async Task<IList<ParallelAsyncTaskCompleted>> ForEach(ParallelAsyncForEachBody<TSource> body,
            Action<Exception> unhandledException)
        {
            if (body == null) throw new ArgumentNullException(nameof(body), "[NullGuard] body is null.");
            if (unhandledException == null)
                throw new ArgumentNullException(nameof(unhandledException), "[NullGuard] unhandledException is null.");

            try
            {
                while (true)
                {
                    // After a successful start only a short pause is taken before looping, so free
                    // slots are filled quickly until the limit or the end of the source is
                    // reached.
                    if (AreThereTooFewTasksRunning)
                        if (TryStartParallelTask(body, unhandledException))
                        {
                            await Task.Delay(10).ConfigureAwait(false);
                            continue;
                        }

                    // Throws OperationCanceledException once _cts is cancelled, which moves
                    // control to the catch below.
                    await Task.Delay(_options.EnumeratorSleep, _cts.Token).ConfigureAwait(false);
                    
                    // With no live worker, one more start is tried; if the source gives nothing,
                    // the loop ends and ForEach returns the completions.
                    if (CurrentTasksRunningCount == 0)
                        if (!TryStartParallelTask(body, unhandledException))
                            break;
                }
            }
            catch (OperationCanceledException)
            {
                // Copies the values first, under the lock, since completions remove entries from the
                // dictionary while this awaits.
                List<ConfiguredTaskAwaitable> running;
                lock (_runningTasksLock)
                    running = _runningTasks.Values.ToList();
                // Each ConfiguredTaskAwaitable wraps a continuation that always runs, so awaiting
                // it waits for the completion record rather than rethrowing the worker's fault.
                foreach (var task in running)
                    await task;

                throw;
            }

            return _completions;
        }

        private int GetRunningTaskIndex(long id)
        {
            lock (_runningTasksLock)
            {
                // Taken under the lock, which TryStartParallelTask holds while starting and
                // registering, so a worker always finds its own id once registration is done; it
                // yields -1 if the id is absent.
                return _runningTasksIndex.IndexOf(id);
            }
        }

        private static Task StartParallelTask(long id, TSource initialValue, ParallelAsyncEnumerator<TSource> state,
            CancellationToken token, ParallelAsyncForEachBody<TSource> body, Action<Exception> unhandledException,
            Action<ParallelAsyncTaskCompleted> completed)
        {
            // Task.Run with a token that is already cancelled yields a canceled task without
            // running the worker; the continuation still runs and reports Canceled.
            return Task.Run(() =>
                // ReSharper disable once AccessToDisposedClosure
                ParallelTask(id, initialValue, state, token, body, unhandledException)
                , token).ContinueWith(t =>
            {
                // t.Exception is set only for a faulted task and is the AggregateException of the
                // worker.
                try
                {
                    if (t.Exception != null)
                        unhandledException(t.Exception);
                }
                finally
                {
                    App.Logger.Information(
                        $"Task {id} exiting for {typeof(TSource).Name}.");

                    // Sits in finally, so the entry is removed and a record added even if the
                    // exception handler throws.
                    completed(new ParallelAsyncTaskCompleted
                    {
                        Id = id,
                        Timestamp = DateTimeOffset.Now,
                        Canceled = t.IsCanceled,
                        Faulted = t.IsFaulted
                    });
                }
            });
        }

        private static async Task ParallelTask(long id, [CanBeNull] TSource current, ParallelAsyncEnumerator<TSource> state, 
            CancellationToken token, ParallelAsyncForEachBody<TSource> body, Action<Exception> unhandledException)
        {
            App.Logger.Information($"Task {id} starting for {typeof(TSource).Name}.");

            try
            {
                // The first item comes from the starter; each later item is pulled at the end of
                // the loop, passing this worker's index and the live count.
                state.IncrementCurrentTasksRunningCount();
                do
                {
                    // Checks the caller's token, not _cts, so Dispose alone does not stop a worker
                    // between items.
                    if (state.IsTaskExitRequested) break;

                    try
                    {
                        // A cancellation from the body is swallowed; any other exception goes to
                        // the handler and the worker moves on to the next item.
                        await body(current, token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        unhandledException(ex);
                    }
                } while (!state.IsTaskExitRequested && (state.TryMoveNext(state.GetRunningTaskIndex(id), state.CurrentTasksRunningCount, out current, token)));
            }
            finally
            {
                // Decrements in finally so the live count drops even when the loop exits by
                // exception.
                state.DecrementCurrentTasksRunningCount();
            }
        }

        private void Completed(ParallelAsyncTaskCompleted completed)
        {
            // Removal and recording happen together under the lock, so ForEach never sees a task
            // missing from both.
            lock (_runningTasksLock)
            {
                RemoveRunningTask(completed.Id);
                _completions.Add(completed);
            }
        }

        private bool TryStartParallelTask(ParallelAsyncForEachBody<TSource> body, Action<Exception> unhandledException)
        {
            // Holding the lock across the limit check, the pull and the registration makes starts
            // and completions one atomic step each; two starters cannot both pass the check for
            // the last slot.
            lock (_runningTasksLock)
            {
                if (AreThereTooManyTasksRunning)
                    return false;

                // Index -1 tells the source the pull is for a new task, not an existing worker.
                if (TryMoveNext(-1, CurrentTasksRunningCount, out var current, _cts.Token))
                {
                    var id = Interlocked.Increment(ref _totalTasksStartedCount);
                    AddRunningTask(id,
                        StartParallelTask(id, current, this, _cts.Token, body, unhandledException, Completed)
                            .ConfigureAwait(false));

                    App.Logger.Debug("{0}/{1} threads processing for {2}",
                        _runningTasks.Count, _options.MaxDegreeOfParallelism(), typeof(TSource).Name);

                    return true;
                }
            }

            return false;
        }

        public void AddRunningTask(long id, ConfiguredTaskAwaitable task)
        {
            lock (_runningTasksLock)
            {
                _runningTasks.Add(id, task);
                // Rebuilt on every change rather than updated in place, so the list
                // GetRunningTaskIndex searches is always the latest snapshot.
                _runningTasksIndex = _runningTasks.Keys.ToList();
            }
        }

        private void RemoveRunningTask(long id)
        {
            lock (_runningTasksLock)
            {
                _runningTasks.Remove(id);
                _runningTasksIndex = _runningTasks.Keys.ToList();
            }
        }

        private bool TryMoveNext(int index, int runningCount, [CanBeNull] out TSource value,
            CancellationToken cancellationToken)
        {
            // Returns false when the source has no more items; value is then not meaningful.
            return _source.TryMoveNext(index, runningCount, out value, cancellationToken);
        }
    }
}

/*
 * Background sync engine that wakes on a signal or a poll timeout and checks the database for
 * pending transfers. When work is pending it opens a sync context and runs the runnable operations
 * in parallel. Operations reported by the watcher are resolved, checked for conflicts or persisted
 * before the loop is woken. IsSyncing and _currentSyncContext are shared between the loop and the
 * callers of Stop, Pause, Interrupt and OnOperationFound. At start, stop, pause and around each
 * pass, unfinished records are reset to waiting so nothing stays stuck mid-transfer.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;
using Splat;
using ILogger = Serilog.ILogger;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Workers;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class SyncWorker : RunLoopWorker, IPausableWorker, ISyncEngine, IDisposable
    {
        /// <summary>
        /// Read from settings on each access, so a changed interval applies from the next wait.
        /// </summary>
        public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.SyncPollIntervalInSeconds);
        /// <summary>
        /// Set only by RunLoop around a sync pass. Stop, Interrupt and Pause poll it to know when
        /// the pass has ended.
        /// </summary>
        public bool IsSyncing { get; private set; }
        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.Sync;
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.Sync;
        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// Non-null only while a sync pass runs. It is volatile because OnOperationFound reads it
        /// from the watcher's thread.
        /// </summary>
        [CanBeNull]
        private volatile ISyncContext _currentSyncContext;

        private readonly IFilesSyncDatabase _db;
        /// <summary>
        /// Auto-reset, so one Set releases one WaitOne. Several Sets before the loop waits collapse
        /// into a single wake-up.
        /// </summary>
        private readonly AutoResetEvent _event;
        private IDisposable _metricTimerSubscription;
        private readonly IEventService _eventService;
        private readonly IPerformanceEventService _performanceEventService;
        private readonly SyncResolver.IResolver _resolver;
        /// <summary>
        /// Ticked after each finished operation so the transfer timeout in MonitorTransfer is
        /// pushed back.
        /// </summary>
        private readonly Subject<Unit> _operationFinished;

        public SyncWorker([NotNull] IAppSettings appSettings,
            [NotNull] TickTockTimer timer, [NotNull] ILogger logger, [NotNull] ISyncWatcherService syncWatcherService,
            [NotNull] IFilesSyncDatabase db, [NotNull] IEventService eventService,
            [NotNull] IPerformanceEventService performanceEventService,
            [NotNull] SyncResolver.IResolver resolver) : base(appSettings, timer, logger)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (syncWatcherService == null) throw new ArgumentNullException(nameof(syncWatcherService));
            if (db == null) throw new ArgumentNullException(nameof(db));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (performanceEventService == null) throw new ArgumentNullException(nameof(performanceEventService));
            if (resolver == null) throw new ArgumentNullException(nameof(resolver));

            _event = new AutoResetEvent(false);
            _db = db;
            _eventService = eventService;
            _performanceEventService = performanceEventService;
            _resolver = resolver;
            _currentSyncContext = null;
            _operationFinished = new Subject<Unit>();

            // Watcher errors are handed to UnhandledException, which is read when the error occurs
            // rather than at subscription time.
            syncWatcherService.OperationFound.Subscribe(OnOperationFound, e => UnhandledException(e));
        }

        public override async Task<bool> Start()
        {
            var started = await base.Start().ConfigureAwait(false);

            if (!started)
            {
                // Nothing else is started if the base worker did not start.
                return false;
            }

            StartMetricTimer();

            // Clears unfinished states left by a previous run so those records become runnable
            // again.
            _db.ResetNonFinalizedToWaiting();

            // Wakes the loop at once instead of after a full PollInterval.
            _event.Set();

            // Drops the cached queue-count accessor so GetQueues rebuilds it from current
            // settings.
            _queues = null;

            return true;
        }

        public override async Task<bool> Stop()
        {
            // Notify worker to stop.
            await base.Stop().ConfigureAwait(false);

            _metricTimerSubscription?.Dispose();
            _metricTimerSubscription = null;

            // Wait for the syncing to stop.
            while (IsSyncing)
            {
                // Checked every 200 ms until the pass's finally block clears IsSyncing.
                await Task.Delay(200).ConfigureAwait(false);
            }

            // Anything the finished pass left mid-transfer goes back to waiting.
            _db.ResetNonFinalizedToWaiting();

            return true;
        }

        /// <summary>
        /// Stops the loop, waits for the current pass to end, resets records and then restarts. It
        /// returns Start's result, or false if the loop could not be stopped.
        /// </summary>
        public async Task<bool> Interrupt([CanBeNull] Action intermediateAction = null)
        {
            // Notify worker to stop.
            var interrupted = await StopRunLoop().ConfigureAwait(false);

            if (!interrupted)
            {
                return false;
            }

            // Wait for the syncing to stop.
            while (IsSyncing)
            {
                await Task.Delay(200).ConfigureAwait(false);
            }

            _db.ResetNonFinalizedToWaiting();

            return await Start().ConfigureAwait(false);
        }

        /// <summary>
        /// Like Interrupt but without restarting. Unlike Stop, it leaves the metric timer running,
        /// and Start later replaces that timer.
        /// </summary>
        public async Task<bool> Pause()
        {
            var stopped = await StopRunLoop().ConfigureAwait(false);

            if (!stopped)
            {
                return false;
            }

            while (IsSyncing)
            {
                await Task.Delay(200).ConfigureAwait(false);
            }

            _db.ResetNonFinalizedToWaiting();

            return true;
        }

        public Task<bool> Resume()
        {
            // Resuming is just Start, which resets records and wakes the loop again.
            return Start() ?? throw new InvalidOperationException();
        }

        // Cached value of the maximum number of queues, reset on every start.
        [CanBeNull] private Func<int> _queues;

        public int GetQueues()
        {
            // The accessor is built once per start, wrapping AppSettings.SyncMaxQueues with a
            // five-second TimeSpan, and invoked on every call. RunLoop passes GetQueues itself as
            // the parallelism delegate.
            return (_queues ?? (_queues = CacheHelper.CacheValue(() => AppSettings.SyncMaxQueues, TimeSpan.FromSeconds(5)))).Invoke();
        }

        private void OnOperationFound(Operation op)
        {
            try
            {
                // An already resolved operation is completed and needs no persisting or sync.
                if (_resolver.IsResolved(op))
                {
                    op.Complete(true, out _);
                    return;
                }

                var cur = _currentSyncContext;

                // The running context is asked to cancel and rescan on conflict. No context means
                // no conflict, and the operation is persisted.
                if (cur?.IsInConflictWithRunningOperation(op, cancelAndRescanOnConflict: true) ?? false)
                {
                    // Trigger not needed, we'll sync again once the current ops are done.
                    return;
                }

                if (op is IRequiresAsyncPersist)
                {
                    // Handed off without awaiting. That handler persists the operation and wakes
                    // the loop itself.
                    OnPersistAsyncOperations(op);
                    return;
                }

                // True only when a row was inserted, so an operation that was already persisted
                // does not wake the loop.
                var inserted = op.Persist();

                if (inserted)
                {
                    StartSync();
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied marks the record Errored with UnauthorizedAccess rather than
                // writing a crash log.
                _db.UpdateStatus(op.FileRecord, SyncStatus.Errored, DateTimeOffset.Now, TransferError.UnauthorizedAccess, RetryReason.Error);
            }
            catch (UniqueConstraintViolationException e)
            {
                // The operation gets the first chance to handle the violation. A crash log is
                // written only if it reports it did not.
                if (!op.HandleUniqueConstraintViolation(e))
                {
                    App.WriteCrashLog(HealthMetrics.Crash.Operation, e, $"[UniqueConstraintViolationException][{op.Name}] OnOperationFound Exception");
                }
            }
            catch (Exception e)
            {
                App.WriteCrashLog(HealthMetrics.Crash.Operation, e, $"[Unknown][{op.Name}] OnOperationFound Exception");
            }
        }

        /// <summary>
        /// async void, so no exception can reach the caller. Every failure must be caught here,
        /// using the same handling as OnOperationFound.
        /// </summary>
        private async void OnPersistAsyncOperations(Operation op)
        {
            try
            {
                var requiresPersist = (IRequiresAsyncPersist)op;

                var inserted = await requiresPersist.PersistAsync().ConfigureAwait(false);

                if (inserted)
                {
                    StartSync();
                }
            }
            catch (UnauthorizedAccessException)
            {
                _db.UpdateStatus(op.FileRecord, SyncStatus.Errored, DateTimeOffset.Now, TransferError.UnauthorizedAccess, RetryReason.Error);
            }
            catch (UniqueConstraintViolationException e)
            {
                if (!op.HandleUniqueConstraintViolation(e))
                {
                    App.WriteCrashLog(HealthMetrics.Crash.Operation, e, $"[UniqueConstraintViolationException][{op.Name}] OnPersistAsyncOperations Exception");
                }
            }
            catch (Exception e)
            {
                App.WriteCrashLog(HealthMetrics.Crash.Operation, e, $"[Unknown][{op.Name}] OnPersistAsyncOperations Exception");
            }
        }

        public void StartSync()
        {
            _event.Set();
        }

        private IDisposable MonitorTransfer()
        {
            // Progress events and operation-finished ticks feed a single stream. If neither
            // arrives within SyncEngineQueueTimeoutInSeconds, for example 300 seconds of silence,
            // Timeout raises a TimeoutException.
            var longRunningOperation =
                _performanceEventService
                    .OfType<FileTransferProgressEvent>()
                    .Select(x => Unit.Default)
                    .Merge(_operationFinished)
                    .Timeout(TimeSpan.FromSeconds(AppSettings.SyncEngineQueueTimeoutInSeconds));

            // A timeout only records health and business metrics; the pass itself keeps running.
            // The subscription is disposed when the pass's using block ends.
            return longRunningOperation.SubscribeOnError(e =>
            {
                if (e is TimeoutException)
                {
                    App.AddHealthMetric(HealthMetrics.Timeout.SyncQueueTimeout, 1, null, LogEventLevel.Information);
                    App.AddBusinessMetric(BusinessMetrics.SyncQueueTimeout, 1, null, null, null, LogEventLevel.Information);
                }
            });
        }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Cancelling sets the event so WaitOne returns at once instead of after up to
            // PollInterval.
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (true)
                {
                    // Returns after StartSync, Start, cancellation or PollInterval. The result is
                    // ignored, so a timeout is treated like a signal.
                    _event.WaitOne(PollInterval);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // If we dont have anything to sync there is no point in creating everything needed for syncing.
                    // This will prevent lots of connections per second on the database, right now the sync engine is asking a lot of 
                    // querys on the database because the db is used as cache for the syncengine.
                    var remainingWork = _db.GetTransferRemainingStats();

                    // With nothing to transfer, no context, sleep lock or monitor is created for
                    // this wake-up.
                    if (remainingWork.TransferRemainingCount == 0)
                    {
                        continue;
                    }

                    var errorOccured = false;
                    var canceled = false;
                    // Disposed in reverse order when the pass ends: context, then PreventSleep,
                    // then the monitor.
                    using (MonitorTransfer())
                    using (new PreventSleep("Syncing with Amazon Drive"))
                    using (var context = Locator.Current.GetService<ISyncContext>())
                    {
                        try
                        {
                            // Published so OnOperationFound can check new operations against this
                            // pass.
                            _currentSyncContext = context;
                            IsSyncing = true;

                            _eventService.Publish(new SyncStartEvent());

                            // There maybe operations that porobably will not be excecuted due to
                            // timeout or another unwanted scenario so it would be reverted back to
                            // waiting in the end of the loop.
                            _db.ResetNonFinalizedToWaiting();

                            // Runs the context's runnable operations through Run, with parallelism
                            // read from GetQueues and the loop's cancellation token.
                            // UnhandledException is also passed in.
                            await ParallelAsync.ForEach(context.GetRunnableOperations(), new ParallelAsyncOptions
                            {
                                MaxDegreeOfParallelism = GetQueues,
                                CancellationToken = cancellationToken
                            }, Run, UnhandledException).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException)
                        {
                            canceled = true;
                            // The finally block still runs before the next loop iteration.
                            continue; // we are canceling, no need to check for anything else
                        }
                        catch (Exception e)
                        {
                            errorOccured = true;
                            UnhandledException(e);
                            continue; // we are resetting, no need to check for anything else
                        }
                        finally
                        {
                            // Always clears the shared state that Stop, Pause and Interrupt wait
                            // on. It resets unfinished records and publishes SyncStoppedEvent with
                            // the error and cancel flags.
                            IsSyncing = false;
                            _currentSyncContext = null;
                            _db.ResetNonFinalizedToWaiting();
                            _eventService.Publish(new SyncStoppedEvent { ErrorOccured = errorOccured, Canceled = canceled });
                        }
                    }
                }
            }
        }

        private async Task Run(RunnableOperation runnable, CancellationToken token)
        {
            // Null entries from the runnable list are skipped.
            if (runnable == null)
            {
                return;
            }

            var op = runnable.Operation;
            var context = runnable.Context;

            Logger.Information("run operation {op}", op);

            var status = await op.Run(context, token).ConfigureAwait(false);
            // Failed or not-run operations are put back to waiting with the current time so a
            // later pass picks them up.
            var didNotRun = status.HasFlag(OperationStatus.DidNotRun) || status.HasFlag(OperationStatus.Failed);

            if (didNotRun)
            {
                _db.SetWaiting(op.FileRecord, DateTimeOffset.Now);
            }

            // Reached only when op.Run returns normally. It pushes back the timeout in
            // MonitorTransfer.
            _operationFinished.OnNext(Unit.Default);

            Logger.Write(didNotRun ? LogEventLevel.Warning : LogEventLevel.Information, "finished operation {op} (status: {status})", op, status);
        }

        private void StartMetricTimer()
        {
            // Disposes any earlier timer so repeated starts do not stack tick handlers.
            _metricTimerSubscription?.Dispose();
            // Ticks every 30 seconds but reports at most once per UTC hour. For example, a last
            // report at 10:05 skips a tick at 10:35, and 11:05 reports.
            _metricTimerSubscription = Timer.TickEvery(() => TimeSpan.FromSeconds(30), date =>
            {
                // A null last report becomes DateTimeOffset.MinValue, so the first tick always
                // reports.
                var lastRun = (_db.LastRemainingFilesReported ?? DateTimeOffset.MinValue).ToUniversalTime();
                var now = date.ToUniversalTime();

                // Same date and hour, no need to report at all, we reset every hour.
                if (now.Date == lastRun.Date && now.Hour == lastRun.Hour)
                {
                    return;
                }

                var remainingWork = _db.GetTransferRemainingStats();

                // Queue count and bytes are reported only when work remains, and reuploads only
                // when above zero; otherwise a single QueueEmpty metric is sent.
                if (remainingWork.TransferRemainingCount > 0)
                {
                    App.AddHealthMetric(HealthMetrics.SyncEngine.QueueCount, remainingWork.TransferRemainingCount);
                    App.AddHealthMetric(HealthMetrics.SyncEngine.QueueBytes, remainingWork.TransferRemainingBytes);

                    // Attach the remaining reuploads to the metrics.
                    var remainingReuploads = _db.GetReuploadRemaining();

                    if (remainingReuploads > 0)
                    {
                        App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.SyncTotalRemainingNodes, remainingReuploads);
                    }
                }
                else
                {
                    App.AddHealthMetric(HealthMetrics.SyncEngine.QueueEmpty, 1);
                }

                // Recorded after either branch so the hourly check skips the rest of this hour.
                _db.LastRemainingFilesReported = now;
            });
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything. It frees the wake event, metric timer and
        /// finished-operation subject but does not stop the run loop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;

            _currentSyncContext = null;
            _event?.Dispose();
            _metricTimerSubscription?.Dispose();
            _operationFinished?.Dispose();
        }

        #endregion
    }
}

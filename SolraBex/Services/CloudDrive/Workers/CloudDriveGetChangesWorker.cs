/*
 * Polls the remote service for node changes and writes them into the local database, once at start
 * and then on each timer tick. Start schedules ticks whose interval depends on PushEnabled. Every
 * run goes through GetLatestChanges, which calls Execute on the InterlockedExecution that wraps
 * InnerGetLatestChanges and GetChanges. GetChanges streams change pages, saves each through
 * SaveNodeChanges, stores the checkpoint for the next run, and reports through NodesChanged,
 * ChangesFound and GetChangesStuck. A cold boot, meaning no stored cold-boot time, may bulk-load a
 * small database in memory and finishes that load once memory use reaches a limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Workers;
using Autofac;
using Newtonsoft.Json.Linq;
using Serilog;
using ILogger = Serilog.ILogger;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.CloudDrive.Workers
{
    public class CloudDriveGetChangesWorker : IWorker, ICloudDriveChangesService, IDisposable
    {
        private readonly IAppSettings _appSettings;
        private readonly Mutable<ICloudDriveDatabase> _cloudDbMutable;
        private readonly IEventService _eventService;
        private readonly IAppStatus _appStatus;
        private readonly ICloudDriveService _service;
        private readonly INetworkDetector _network;
        private readonly Mutable<ICustomerSettings> _customerSettingsMutable;
        private readonly TickTockTimer _timer;
        private readonly ILogger _logger;
        /// <summary>
        /// Wraps InnerGetLatestChanges; every run, whether from Start, a tick or an outside caller,
        /// goes through its Execute.
        /// </summary>
        private readonly InterlockedExecution<bool> _getChangesCall;
        private readonly Subject<long> _changesFoundSubject;
        private readonly Subject<List<JObject>> _nodeChangeSubject;
        private readonly Subject<bool> _getChangesStuckSubject;
        /// <summary>
        /// Set by Start; disposing it stops the ticks, which both Stop and Dispose do.
        /// </summary>
        private IDisposable _unsubscribeTimer;
        private ICloudDriveDatabase _cloudDriveDatabase;

        /// <summary>
        /// Invoked by InnerGetLatestChanges for any failure other than cancellation. It is called
        /// without a null check, so it must be set before a run can fail.
        /// </summary>
        public Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// GetTime reads this each time it is called to choose between the push-enabled and
        /// push-disabled intervals.
        /// </summary>
        public bool PushEnabled { get; set; }

        public IObservable<bool> Completed => _getChangesCall.ExecutionCompleted;

        /// <summary>
        /// Emits the total node count of a run, and only when that run reaches the end page.
        /// </summary>
        public IObservable<long> ChangesFound => _changesFoundSubject;

        /// <summary>
        /// Emits each page of nodes right after the save attempt, including empty pages and pages
        /// whose save failed.
        /// </summary>
        public IObservable<List<JObject>> NodesChanged => _nodeChangeSubject;

        /// <summary>
        /// Emits false after every completed run. It emits true when a stuck-worthy failure finds
        /// the flag already set by an earlier one, with no completed run in between.
        /// </summary>
        public IObservable<bool> GetChangesStuck => _getChangesStuckSubject;

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CloudDriveGetChanges;

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.CloudDriveGetChanges;

        public bool IsGettingChanges => _getChangesCall.IsExecuting;

        /// <summary>
        /// Resolves the database lazily and caches it. While TryInvoke returns null, each access
        /// tries again. The code below uses DB directly, so the database has to be available by the
        /// time a run starts.
        /// </summary>
        private ICloudDriveDatabase DB => _cloudDriveDatabase ?? (_cloudDriveDatabase = _cloudDbMutable.TryInvoke());

        /// <summary>
        /// Rejects any null dependency with ArgumentNullException and creates the subjects; nothing
        /// runs until Start.
        /// </summary>
        public CloudDriveGetChangesWorker(ICloudDriveService service, Mutable<ICloudDriveDatabase> cloudDbMutable, IAppSettings appSettings, IEventService eventService, IAppStatus appStatus, ILogger logger, INetworkDetector network, Mutable<ICustomerSettings> customerSettingsMutable, TickTockTimer timer)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            if (cloudDbMutable == null)
                throw new ArgumentNullException(nameof(cloudDbMutable));
            if (appSettings == null)
                throw new ArgumentNullException(nameof(appSettings));
            if (eventService == null)
                throw new ArgumentNullException(nameof(eventService));
            if (appStatus == null)
                throw new ArgumentNullException(nameof(appStatus));
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (network == null)
                throw new ArgumentNullException(nameof(network));
            if (customerSettingsMutable == null)
                throw new ArgumentNullException(nameof(customerSettingsMutable));
            if (timer == null)
                throw new ArgumentNullException(nameof(timer));
            _service = service;
            _cloudDbMutable = cloudDbMutable;
            _appSettings = appSettings;
            _eventService = eventService;
            _appStatus = appStatus;
            _logger = logger;
            _network = network;
            _customerSettingsMutable = customerSettingsMutable;
            _timer = timer;
            _getChangesCall = new InterlockedExecution<bool>(InnerGetLatestChanges);
            _changesFoundSubject = new Subject<long>();
            _nodeChangeSubject = new Subject<List<JObject>>();
            _getChangesStuckSubject = new Subject<bool>();
        }

        /// <summary>
        /// The first run is started without being awaited, so Start returns true at once whatever
        /// that run yields. Ticks are scheduled from now, using the interval GetTime returns.
        /// </summary>
        public Task<bool> Start()
        {
            _getChangesCall.Reset();
            Task.Run(() => GetLatestChanges());
            _unsubscribeTimer = _timer.TickEvery(GetTime, TimerTick, null, DateTimeOffset.Now);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Both settings are seconds; for example, a push-enabled value of 300 gives a five-minute
        /// TimeSpan.
        /// </summary>
        private TimeSpan GetTime()
        {
            var interval = PushEnabled ? _appSettings.CloudDriveGetChangesPushEnabledTimeInSeconds : _appSettings.CloudDriveGetChangesPushDisabledTimeInSeconds;
            return TimeSpan.FromSeconds(interval);
        }

        /// <summary>
        /// Only stops the ticks. A run already in progress keeps going, and the subjects stay open
        /// until Dispose.
        /// </summary>
        public Task<bool> Stop()
        {
            _unsubscribeTimer?.Dispose();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Does not check IsGettingChanges itself; an overlapping tick goes through the same
        /// _getChangesCall.Execute as any other run.
        /// </summary>
        private void TimerTick(DateTimeOffset tick)
        {
            _logger.Debug($"GetChanges TimerTick: {GetTime()}; PushEnabled: {PushEnabled}; IsGettingChanges: {IsGettingChanges}");
            Task.Run(() => GetLatestChanges());
        }

        /// <summary>
        /// Records the elapsed time rounded to whole seconds under the given metric. It logs the
        /// rate with a source label taken from the metric (memory, hard drive or none). It records
        /// the rate only when it rounds to a positive number: 5000 changes in 20 s give 250
        /// changes/sec, while 3 changes in 10 s round to 0 and are skipped.
        /// </summary>
        private void LogChangesPerSecond(HealthMetrics.Startup metric, long changesProcessed, TimeSpan elapsed)
        {
            App.AddHealthMetric(metric, Convert.ToInt64(elapsed.TotalSeconds));
            var isMemory = metric == HealthMetrics.Startup.MemoryColdBootGetChangesInSeconds || metric == HealthMetrics.Startup.MemoryWarmBootGetChangesInSeconds;
            var isHarddrive = metric == HealthMetrics.Startup.HarddriveColdBootGetChangesInSeconds || metric == HealthMetrics.Startup.HarddriveWarmBootGetChangesInSeconds;
            var changesSource = isMemory ? " in memory" : isHarddrive ? " on the harddrive" : "";
            var processRate = changesProcessed / elapsed.TotalSeconds;
            _logger.Information("{changesProcessed} changes processed{source} in {elapsed} at a rate of {processRate} changes/sec", changesProcessed, changesSource, elapsed, processRate);
            var intProcessRate = Convert.ToInt64(processRate);
            if (intProcessRate > 0)
                App.AddHealthMetric(HealthMetrics.CloudDriveDatabase.GetChangesProcessRateInSeconds, intProcessRate);
        }

        /// <summary>
        /// Returns the result of _getChangesCall.Execute, which runs InnerGetLatestChanges;
        /// ConfigureAwait(false) keeps the continuation off the caller's context.
        /// </summary>
        public async Task<bool> GetLatestChanges()
        {
            return await _getChangesCall.Execute().ConfigureAwait(false);
        }

        /// <summary>
        /// Clearing the cold-boot time makes the next GetChanges run as a cold boot. Clearing the
        /// checkpoint makes it pass a null checkpoint to the service.
        /// </summary>
        public void ForceColdBoot()
        {
            DB.GetChangesColdBootTime = null;
            DB.GetChangesCheckpoint = null;
        }

        /// <summary>
        /// Turns GetChanges into a single value on the observer: its result when it returns, and
        /// false on cancellation or any other exception. The completion event is published whenever
        /// GetChanges returns, even with false. A failed save cancels the task, which lands in the
        /// OperationCanceledException branch.
        /// </summary>
        private async Task InnerGetLatestChanges(IObserver<bool> subject)
        {
            try
            {
                var success = await GetChanges().ConfigureAwait(false);
                subject.OnNext(success);
                _eventService.Publish(new CloudDriveGetChangesStartCompletedEvent());
            }
            catch (OperationCanceledException)
            {
                subject.OnNext(false);
            }
            catch (Exception e)
            {
                subject.OnNext(false);
                UnhandledException(e);
            }
        }

        /// <summary>
        /// Bridges the observable change stream into one awaited bool through a
        /// TaskCompletionSource. The result is true once the end page arrives and false on a bad
        /// response or an HTTP error. A failed save gives a canceled task, and any other stream
        /// error gives that exception. cts is canceled on every terminal page, so callbacks that
        /// arrive later return early.
        /// </summary>
        private async Task<bool> GetChanges()
        {
            var checkpoint = DB.GetChangesCheckpoint;
            // No stored cold-boot time means no cold boot has completed yet, or ForceColdBoot
            // cleared it, so this run saves as a cold boot.
            var coldBooting = !DB.GetChangesColdBootTime.HasValue;
            long changesProcessed = 0;
            var tcs = new TaskCompletionSource<bool>();
            var cts = new CancellationTokenSource();
            var stopwatch = Stopwatch.StartNew();
            TimeSpan? memorySwapDiff = null;
            long? changesSwapDiff = null;
            // Assigned inline as the completion callback in the Subscribe call below; the onNext
            // handler invokes it when the end page arrives.
            Action completeChanges = null;
            _logger.Debug("GetChanges waiting for network...");
            // Waits with no token, so the run does not go on while the network is unavailable.
            await _network.WaitUntilNetworkIsAvailable();
            if (coldBooting)
            {
                // Bulk loading starts only for a database file that exists and is no larger than
                // the memory limit. With a 100 MB limit, an 80 MB file is bulk-loaded and a 120 MB
                // file is not.
                var dbFilePath = ((BaseDatabase)DB).DatabasePath;
                var dbFile = new FileInfo(dbFilePath);
                var maxBytes = _appSettings.CloudDriveGetChangesDatabaseBytesStoredInMemory;
                if (dbFile.Exists && dbFile.Length <= maxBytes)
                {
                    ((BaseDatabase)DB).BulkLoadStart();
                }
            }
            _logger.Debug("GetChanges starting...");
            // Requests pages of at most the configured size, starting at the stored checkpoint.
            // Passing cts.Token to Subscribe ends the subscription once cts is canceled.
            _service.GetChanges(checkpoint, _appSettings.CloudDriveServiceGetChangesLimitSize, null, null, true, true)
                .Subscribe(changesResponse =>
                {
                    _logger.Debug("GetChanges responded...");
                    if (cts.IsCancellationRequested)
                        return;
                    // A null body or a non-success status ends the run with false. Nothing is
                    // saved and completeChanges is not called, so the checkpoint stays at the last
                    // good page.
                    if (changesResponse?.Data is null
                        || !changesResponse.IsSuccessStatusCode
                    )
                    {
                        cts.Cancel();
                        tcs.TrySetResult(false);
                        return;
                    }
                    var changesResult = changesResponse.Data;
                    // Nodes on the end page are not saved; completeChanges does the closing
                    // bookkeeping and sets the result to true.
                    if (changesResult.End)
                    {
                        cts.Cancel();
                        completeChanges();
                        return;
                    }
                    // Memory use is checked before each save, so the page that finds the limit
                    // reached is saved after BulkLoadFinish. The elapsed time and count at that
                    // swap point are kept so that completeChanges can report the part after it
                    // separately.
                    if (coldBooting && ((BaseDatabase)DB).IsInMemoryDatabase)
                    {
                        var memUsed = ((BaseDatabase)DB).DatabaseMemoryUsed;
                        var memMax = _appSettings.CloudDriveGetChangesDatabaseBytesStoredInMemory;
                        _logger.Verbose("getChanges is using {used} bytes of memory", memUsed);
                        if (memUsed >= memMax)
                        {
                            var metric = HealthMetrics.Startup.MemoryColdBootGetChangesInSeconds;
                            memorySwapDiff = stopwatch.Elapsed;
                            changesSwapDiff = changesProcessed;
                            LogChangesPerSecond(metric, changesSwapDiff ?? 0, memorySwapDiff ?? TimeSpan.Zero);
                            _logger.Warning("getChanges is using more than the max {max} bytes of memory, moving the operation to disk", memMax);
                            ((BaseDatabase)DB).BulkLoadFinish();
                        }
                    }
                    // A page without nodes becomes an empty list, so it is still saved, still sent
                    // to NodesChanged, and can still advance the checkpoint.
                    var changedNodes = changesResult.Nodes ?? new List<JObject>(0);
                    var success = DB.SaveNodeChanges(changedNodes, coldBooting);
                    _logger.Debug("GetChanges ChangedNodes: {changedNodes}", changedNodes.Count);
                    _nodeChangeSubject.OnNext(changedNodes);
                    // A failed save cancels the task, which InnerGetLatestChanges reports as
                    // false; the checkpoint is not advanced past this page.
                    if (!success)
                    {
                        cts.Cancel();
                        tcs.SetCanceled();
                        return;
                    }
                    Interlocked.Add(ref changesProcessed, changedNodes.Count);
                    // The checkpoint is stored after each saved page, so an interrupted run
                    // resumes from the last saved one. A missing or oversized checkpoint is
                    // skipped and the previous one kept; with a limit of 4096, a checkpoint of
                    // length 5000 is skipped.
                    if (changesResult.Checkpoint != null && changesResult.Checkpoint.Length <= _appSettings.CloudDriveGetChangesCheckpointMaxSizeInBytes)
                        DB.GetChangesCheckpoint = changesResult.Checkpoint;
                }, exc =>
                {
                    // The error path stops timing, rolls back an in-memory cold-boot load and logs
                    // the rate. It then sets false for an HTTP response exception, or passes any
                    // other exception through the task.
                    stopwatch.Stop();
                    var elapsed = stopwatch.Elapsed;
                    if (coldBooting && ((BaseDatabase)DB).IsInMemoryDatabase)
                    {
                        ((BaseDatabase)DB).BulkLoadRollback();
                    }
                    var changesPerSec = changesProcessed / elapsed.TotalSeconds;
                    _logger.Information("{0} changes processed in {1} at a rate of {2} changes/sec", changesProcessed, elapsed, changesPerSec);
                    if (exc is AmazonHttpResponseException httpException)
                    {
                        var code = (int)httpException.StatusCode;

                        // Mark the get changes as stuck in case the service returns 'HTTP 429 (too many requests)' or some type of 'HTTP 5XX'
                        if ((int)httpException.StatusCode == 429 || code >= 500 && code <= 599)
                        {
                            TryMoveToStuckState();
                        }

                        // Every HTTP error, stuck-worthy or not, ends the run with false rather
                        // than an exception, so UnhandledException is not called for it.
                        _logger.Error(exc, "failed to complete get changes process");
                        tcs.TrySetResult(false);
                    }
                    else
                    {
                        // Other errors surface when InnerGetLatestChanges awaits the task, and
                        // from there they go to UnhandledException. GetChangesStreamException is
                        // the only non-HTTP error that also counts toward the stuck state.
                        if (exc is GetChangesStreamException)
                        {
                            TryMoveToStuckState();
                        }
                        tcs.TrySetException(exc);
                    }
                }, completeChanges = () =>
                {
                    // The success path finishes timing and ends an in-memory cold-boot load. It
                    // then logs metrics, records the time since the last completion, emits
                    // ChangesFound and clears the stuck state before setting true.
                    stopwatch.Stop();
                    var elapsed = stopwatch.Elapsed;
                    var swapMetric = coldBooting ? HealthMetrics.Startup.MemoryColdBootGetChangesInSeconds : HealthMetrics.Startup.MemoryWarmBootGetChangesInSeconds;
                    var metric = coldBooting ? HealthMetrics.Startup.HarddriveColdBootGetChangesInSeconds : HealthMetrics.Startup.HarddriveWarmBootGetChangesInSeconds;
                    _logger.Debug("GetChanges completed.");
                    if (coldBooting)
                    {
                        if (((BaseDatabase)DB).IsInMemoryDatabase)
                        {
                            swapMetric = HealthMetrics.Startup.MemoryColdBootGetChangesInSeconds;
                            ((BaseDatabase)DB).BulkLoadFinish();
                        }
                        // Storing the cold-boot duration makes later runs take the warm-boot path.
                        DB.GetChangesColdBootTime = elapsed;
                    }
                    // The memory metric covers only the part after a swap. A swap at 40 s after
                    // 30000 changes, with a finish at 100 s after 50000, logs 20000 changes over
                    // 60 s here and 50000 over 100 s under the hard-drive metric. Without a swap,
                    // both calls cover the whole run.
                    LogChangesPerSecond(swapMetric, (changesProcessed - (changesSwapDiff ?? 0)), elapsed - (memorySwapDiff ?? TimeSpan.Zero));
                    LogChangesPerSecond(metric, changesProcessed, elapsed);
                    // Records the stored checkpoint's length, which may come from an earlier page
                    // if later checkpoints were skipped as oversized.
                    if (!string.IsNullOrEmpty(DB.GetChangesCheckpoint))
                        App.AddHealthMetric(HealthMetrics.CloudDriveDatabase.GetChangesCheckpointSizeInBytes, Convert.ToInt64(DB.GetChangesCheckpoint.Length));
                    var currentTime = DateTimeOffset.Now;
                    var previousTime = DB.LastGetChangesCompleted;
                    // The gap metric is skipped on the first recorded completion. Otherwise it is
                    // whole seconds since the previous completion, so 15 minutes gives 900.
                    if (previousTime != null)
                    {
                        var completionDuration = (long)(currentTime - previousTime.Value).TotalSeconds;
                        App.AddHealthMetric(HealthMetrics.CloudDriveDatabase.GetChangesSecondsLastCompletion, completionDuration);
                    }
                    DB.LastGetChangesCompleted = currentTime;
                    _changesFoundSubject.OnNext(changesProcessed);

                    ResetStuckState();

                    tcs.TrySetResult(true);
                }, cts.Token);
            return await tcs.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Works in two steps: the first qualifying failure only sets the flag, and a later one
        /// while the flag is still set emits true. Missing customer settings skip both.
        /// </summary>
        private void TryMoveToStuckState()
        {
            var setting = _customerSettingsMutable.TryInvoke();
            if (setting == null)
            {
                return;
            }

            if (setting.IsGetChangesInStuckState)
            {
                _getChangesStuckSubject.OnNext(true);
            }
            else
            {
                setting.IsGetChangesInStuckState = true;
            }
        }

        /// <summary>
        /// Called after each completed run. It clears the flag and emits false even when the flag
        /// was already clear; missing settings skip both.
        /// </summary>
        private void ResetStuckState()
        {
            var setting = _customerSettingsMutable.TryInvoke();
            if (setting == null)
            {
                return;
            }
            setting.IsGetChangesInStuckState = false;
            _getChangesStuckSubject.OnNext(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the three subjects and the tick subscription; a run in progress is not awaited.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            _changesFoundSubject?.Dispose();
            _getChangesStuckSubject?.Dispose();
            _nodeChangeSubject?.Dispose();
            _unsubscribeTimer?.Dispose();
        }
    }
}

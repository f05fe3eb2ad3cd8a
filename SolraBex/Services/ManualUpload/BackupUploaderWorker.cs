/*
 * Runs a background loop that uploads queued manual and scheduled-backup records from the manual
 * upload database to cloud storage. RunLoop sleeps for the poll interval or until woken. When
 * files or folders remain, it builds an upload context, and ConsumeContext drives that context's
 * slots through Upload in parallel, up to the queue count GetQueues returns. Upload sends each
 * record to the backup storage service and writes the result, while HandleUploadException sorts
 * failures, may flag the owning schedule, and resets or updates the record. Per-schedule
 * cancellation sources let a suspension stop only that schedule's uploads, and three wait handles
 * tie Start, Stop and Interrupt to the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Workers;
using Serilog;
using Serilog.Events;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.UI.Helpers;
using Slot = Amazon.CloudDrive.Services.ManualUpload.UploadStrategy.Slot;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    public class BackupUploaderWorker : RunLoopWorker, IPausableWorker, IManualUploadService
    {
        /// <summary>
        /// Guards the clear-and-dispose of the per-schedule token sources in ConsumeContext against
        /// a concurrent GetOrAdd or Cancel from an upload or a suspension event.
        /// </summary>
        private readonly object _scheduleTokensLock;
        private readonly IAccountService _accountService;
        private readonly IBackupStorageService _backupStorageService;
        private readonly ICloudDriveChangesService _changesService;
        private readonly ICustomerSettings _customerSettings;
        private readonly IManualUploadDatabase _db;
        private readonly IAutoSaveDatabase _autoSaveDb;
        /// <summary>
        /// Auto-reset, so each Set wakes exactly one pass of RunLoop early; with no signal the loop
        /// still wakes after PollInterval.
        /// </summary>
        private readonly AutoResetEvent _loopingEvent;
        private readonly IEventService _eventService;
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IEnumerationService _enumerationService;
        /// <summary>
        /// One source per schedule id, created on first use by GetScheduleCancellationToken; once
        /// canceled, it stays canceled until the next ConsumeContext clears the dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _scheduleCancellationTokens;
        /// <summary>
        /// Set while idle and reset for the length of one upload context, so Stop can block until
        /// an in-flight context has finished.
        /// </summary>
        private readonly ManualResetEvent _transferring;
        private readonly System.Reactive.Disposables.CompositeDisposable _scope;
        /// <summary>
        /// Gate for RunLoop: unset at construction, set by Start and Interrupt, so the loop does no
        /// work before the worker has started.
        /// </summary>
        private readonly ManualResetEvent _runningEvent;
        private readonly INodeService _nodeService;
        private readonly Func<IManualUploadContext> _uploadContextFactory;
        /// <summary>
        /// Successful uploads in the current context, changed with Interlocked because Upload runs
        /// on several slots at once.
        /// </summary>
        private long _currentTransferCompletedCount;
        /// <summary>
        /// Mirrors the workers state machine through the constructor subscription; Upload skips
        /// every slot while this is not Running.
        /// </summary>
        private Infrastructure.State.Workers.AggregatedWorkerState _globalState;
        /// <summary>
        /// Holds the cached delegate from CacheHelper, not a number; setting it to null makes the
        /// next GetQueues call build a new one.
        /// </summary>
        private Func<int> _queues;
        /// <summary>
        /// Non-null only while ConsumeContext is running, so that Interrupt can stop that context's
        /// enumeration.
        /// </summary>
        private IManualUploadContext _currentContext;

        /// <summary>
        /// The longest RunLoop waits between checks of the database when nothing sets the looping
        /// event.
        /// </summary>
        public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.ManualUploadPollIntervalInSeconds);

        public BackupUploaderWorker(IAccountService accountService,
                                    IBackupStorageService backupStorageService,
                                    ICloudDriveChangesService changesService,
                                    IAppSettings appSettings,
                                    IManualUploadDatabase manualUploadDatabase,
                                    IAutoSaveDatabase autoSaveDatabase,
                                    ILogger logger,
                                    IEventService eventService,
                                    TickTockTimer timer,
                                    ICustomerSettings customerSettings,
                                    IFileSystem fileSystem,
                                    ISchedulesManager schedulesManager,
                                    IEnumerationService enumerationService,
                                    INodeService nodeService,
                                    Func<IManualUploadContext> uploadContextFactory,
                                    IAppStatus appStatus) : base(appSettings, timer, logger)
        {
            // Every dependency is checked before any field is assigned, so a null argument leaves
            // no partly built worker.
            if (accountService == null)
            {
                throw new ArgumentNullException(nameof(accountService));
            }

            if (backupStorageService == null)
            {
                throw new ArgumentNullException(nameof(backupStorageService));
            }

            if (changesService == null)
            {
                throw new ArgumentNullException(nameof(changesService));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (manualUploadDatabase == null)
            {
                throw new ArgumentNullException(nameof(manualUploadDatabase));
            }

            if (autoSaveDatabase == null)
            {
                throw new ArgumentNullException(nameof(autoSaveDatabase));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (timer == null)
            {
                throw new ArgumentNullException(nameof(timer));
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }

            if (schedulesManager == null)
            {
                throw new ArgumentNullException(nameof(schedulesManager));
            }

            if (enumerationService == null)
            {
                throw new ArgumentNullException(nameof(enumerationService));
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService));
            }

            if (uploadContextFactory == null)
            {
                throw new ArgumentNullException(nameof(uploadContextFactory));
            }

            if (appStatus == null)
            {
                throw new ArgumentNullException(nameof(appStatus));
            }

            _scheduleTokensLock = new object();
            _accountService = accountService;
            _backupStorageService = backupStorageService;
            _changesService = changesService;
            _db = manualUploadDatabase;
            _autoSaveDb = autoSaveDatabase;
            _logger = logger;
            _eventService = eventService;
            _customerSettings = customerSettings;
            _fileSystem = fileSystem;
            _schedulesManager = schedulesManager;
            _enumerationService = enumerationService;
            _nodeService = nodeService;
            _uploadContextFactory = uploadContextFactory;
            _scheduleCancellationTokens = new ConcurrentDictionary<string, CancellationTokenSource>();
            // Starts signaled, so a Stop that runs before any upload does not block on it.
            _transferring = new ManualResetEvent(true);
            _runningEvent = new ManualResetEvent(false);
            _loopingEvent = new AutoResetEvent(false);
            _scope = new System.Reactive.Disposables.CompositeDisposable();

            // Fires every 1800 seconds (30 minutes), but reports at most once per UTC clock hour.
            // For example, after a report at 10:05, a tick at 10:35 is skipped and one at 11:05
            // reports. A null last-report time becomes MinValue, so the first tick always reports.
            Timer.TickEvery(
                () => TimeSpan.FromSeconds(1800.0),
                (_) =>
                {
                    var lastLogged = (_db.LastRemainingFilesReported ?? DateTimeOffset.MinValue).ToUniversalTime();
                    var now = _.ToUniversalTime();

                    if (now.Date == lastLogged.Date && now.Hour == lastLogged.Hour)
                    {
                        return;
                    }

                    // A positive remaining count records both count and bytes; otherwise a single
                    // queue-empty metric is recorded.
                    var stats = _db.GetTransferRemainingStats(false, "ManualUpload");
                    if (stats.TransferRemainingCount > 0)
                    {
                        App.AddHealthMetric(HealthMetrics.Uploads.QueueCount, stats.TransferRemainingCount);
                        App.AddHealthMetric(HealthMetrics.Uploads.QueueBytes, stats.TransferRemainingBytes);
                    }
                    else
                    {
                        App.AddHealthMetric(HealthMetrics.Uploads.QueueEmpty);
                    }

                    var nodesRemaining = _db.GetReupdateNodesRemaining();

                    if (nodesRemaining > 0)
                    {
                        App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.BackupTotalRemainingNodes, nodesRemaining);
                    }

                    // Stored only after the metrics are sent, so a tick that throws earlier will
                    // report again on the next tick.
                    _db.LastRemainingFilesReported = now;
                });

            // Disposed with _scope, so the subscription ends when the worker is disposed.
            appStatus.WorkersStateMachine
                     .ObservableForPropertyValue(wsm => wsm.GlobalState)
                     .Subscribe(state => _globalState = state)
                     .WithScope(_scope);

            // A suspended schedule cancels the shared source for its id, which stops that
            // schedule's in-flight uploads without touching other schedules.
            eventService.OfType<ScheduleSuspendedEvent>()
                        .Subscribe(scheduleSuspendedEvent => CancelScheduleItems(scheduleSuspendedEvent.ScheduleId))
                        .WithScope(_scope);
        }

        /// <summary>
        /// Stops the current enumeration, runs the caller's action, then releases both waits so
        /// RunLoop makes a fresh pass at once; it always reports success.
        /// </summary>
        public Task<bool> Interrupt(Action intermediateAction = null)
        {
            _currentContext?.StopEnumerating();

            intermediateAction?.Invoke();

            _runningEvent.Set();
            _loopingEvent.Set();

            return Task.FromResult(true);
        }

        /// <summary>
        /// Only publishes an intent for other listeners to act on; the run loop itself keeps going,
        /// and true is returned whatever the listeners do.
        /// </summary>
        public Task<bool> Pause()
        {
            _eventService.Publish(new PauseAllBackupsIntent());
            return Task.FromResult(true);
        }

        public Task<bool> Resume()
        {
            _eventService.Publish(new ResumeAllBackupsIntent());
            return Task.FromResult(true);
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.ManualUploader;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.ManualUploader;

        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// Work is done only if the base start succeeds. Records left mid-transfer are returned to
        /// waiting, both waits are released so the first pass runs right away, and the cached queue
        /// count is dropped.
        /// </summary>
        public override async Task<bool> Start()
        {
            var result = await base.Start().ConfigureAwait(false);
            if (result)
            {
                _db.ResetNonFinalizedToWaiting();   // there should be nothing in these states but just in case there is an unclean previous exit of the app
                _runningEvent.Set();
                _loopingEvent.Set();
                _queues = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Enumeration cancellation is fired without being awaited, so the base stop can begin at
        /// once.
        /// </summary>
        public override async Task<bool> Stop()
        {
            _enumerationService.CancelManualUploadEnumeration().InBackground();
            await base.Stop().ConfigureAwait(false);

            // Waiting here ensures the reset below runs after any in-flight context's own finally
            // block, not alongside it.
            _transferring.WaitOne();
            _db.ResetNonFinalizedToWaiting();   // reset everything (not just Processing)

            // Stop returns only after enumeration of manual uploads signals idle.
            _enumerationService.ManualUploadsIdleEvent.WaitOne();

            return true;
        }

        /// <summary>
        /// The old count comes from the cache before it is cleared. It is compared with the raw
        /// customer setting: old 2 and new 4 returns true with no restart, while old 4 and new 2
        /// resets the run loop so fewer parallel uploads apply.
        /// </summary>
        public async Task<bool> RefreshCustomerSettings()
        {
            //clear cached queues
            var oldValue = GetQueues();
            _queues = null;
            //if our number of upload queues is less than or equal to the new value, then we're OK
            if (oldValue <= _customerSettings.UploadQueues)
            {
                return true;
            }
            else
            {
                //if it's greater than, we have to interrupt ourselves and restart the worker to make things consistent.
                return await ResetRunLoop().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The value is the customer setting, or when the app flag is true the smaller of the app
        /// and customer settings; for example app 4 and customer 6 gives 4. The delegate is rebuilt
        /// only after _queues has been cleared.
        /// </summary>
        public int GetQueues() => (_queues ?? (_queues = CacheHelper.CacheValue(() =>
        {
            return AppSettings.IgnoreCustomerSettingsUploadQueuesSetting
                ? Math.Min(AppSettings.UploadQueues, _customerSettings.UploadQueues)
                : _customerSettings.UploadQueues;
        },
        TimeSpan.FromSeconds(5.0))))();

        /// <summary>
        /// Any schedule's errored records are retried and counted in a metric. Only the manual
        /// upload id of "ManualUpload" then starts or resumes a batch, and only when at least one
        /// record was retried.
        /// </summary>
        public void RetryErrored(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            _logger.Debug("retrying errored upload records");
            var earliestTimestamp = (DateTimeOffset?)null;
            var retriedCount = _db.RetryErroredRecords(out earliestTimestamp, scheduleId);
            App.AddBusinessMetric(BusinessMetrics.StatusClick, retriedCount, "RetryUpload", "ManualUpload");
            var isManualUploadScheduleId = scheduleId == "ManualUpload";
            if (isManualUploadScheduleId && retriedCount > 0)
            {
                //if no batch is in progress, we're retrying from the state page, so a batch should start
                if (_db.BatchInProgress == false)
                {
                    _logger.Information("Batch started");
                    // The "n" format gives 32 hex digits with no hyphens.
                    _db.BatchId = Guid.NewGuid().ToString("n");
                    _db.LastBatchCanceled = false;
                    //if there is a retried record
                    //only save an earliest timestamp if one came back in case some weirdness kept retried from returning one
                    if (earliestTimestamp != null)
                    {
                        // Left unchanged when no timestamp came back, so the previous start date
                        // stays in place.
                        _db.LastBatchStartDate = earliestTimestamp.Value;
                    }
                }
                else //batch in progress state must be retrying from failed state (after a batch was auto "ended" due to pause/failure)
                {
                    _logger.Information("Batch resumed");
                }

            }
        }

        /// <summary>
        /// Wakes the loop only when something was actually requeued; with zero retried, the next
        /// poll picks up any change.
        /// </summary>
        public void RetryIOSDeduped()
        {
            var retried = _db.RetryIgnoredDueToPotentialConflictsWithiOSUploads();
            _logger.Information($"Retrying '{retried}' potentially deduped iOS conflicts");

            if (retried > 0)
            {
                _loopingEvent.Set();
            }
        }

        /// <summary>
        /// Both registrations signal the waits on cancellation, so a loop blocked in either WaitOne
        /// wakes, sees the token and exits instead of hanging.
        /// </summary>
        protected override async Task RunLoop(CancellationToken token)
        {
            using (token.Register(() => _loopingEvent.Set()))
            using (token.Register(() => _runningEvent.Set()))
            {
                while (true)
                {
                    // The result is ignored: a timeout and a signal both lead to the same check.
                    _loopingEvent.WaitOne(PollInterval);
                    _runningEvent.WaitOne();

                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    // An empty queue goes straight back to waiting without creating a context or
                    // touching _transferring.
                    var count = _db.GetRemainingFilesAndFoldersCount();
                    if (count == 0)
                    {
                        continue;
                    }

                    _transferring.Reset();

                    // The context is disposed once consumption ends, whether it finished, was
                    // canceled or failed.
                    using (var context = _uploadContextFactory())
                    {
                        await ConsumeContext(context, token).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one upload context from start to end. It clears old schedule cancellations,
        /// refreshes account info and remote changes, then uploads all slots in parallel. The
        /// finally block always requeues unfinished records, reports counts, may close the batch,
        /// and sets _transferring again.
        /// </summary>
        private async Task ConsumeContext(IManualUploadContext context, CancellationToken token)
        {
            var errorOccurred = false;
            var canceled = false;
            lock (_scheduleTokensLock)
            {
                // Sources left from the previous context are disposed and dropped, so a schedule
                // suspended earlier can upload again in this one.
                _scheduleCancellationTokens.ForEach(pair => pair.Value.Dispose());
                _scheduleCancellationTokens.Clear();
            }

            try
            {
                Interlocked.Exchange(ref _currentTransferCompletedCount, 0L);
                _currentContext = context;

                // Broadcast a publish for Settings Subscriptions
                _eventService.Publish(new UploadStartEvent());

                _db.CleanupBackupAndUploadsTable();

                // Both refreshes run at once, and the wait on them honors the run-loop token.
                await Task.WhenAll(
                    _accountService.UpdateAccountInfo(),
                    _changesService.GetLatestChanges()
                ).WaitAsync(token).ConfigureAwait(false);

                using (new PreventSleep("Uploading to Amazon Drive"))
                {
                    // The queue count is passed as a delegate, not a fixed number, so the
                    // parallelism limit comes from GetQueues rather than one snapshot.
                    await context.ForEach(
                        new ParallelAsyncOptions
                        {
                            MaxDegreeOfParallelism = GetQueues,
                            CancellationToken = token
                        },
                        Upload,
                        UnhandledException)
                    .ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported in the stopped event, not sent to the unhandled
                // exception handler.
                canceled = true;
            }
            catch (Exception e)
            {
                errorOccurred = true;
                UnhandledException(e);
            }
            finally
            {
                _currentContext = null;
                // Puts every record that did not reach a final state back to waiting, so the next
                // context picks it up again.
                _db.ResetNonFinalizedToWaiting();   // reset everything (not just Processing)

                // Reads and zeroes the counter in one step, so the metric counts each upload only
                // once.
                var transferCount = Interlocked.Exchange(ref _currentTransferCompletedCount, 0L);
                if (transferCount > 0)
                {
                    App.AddBusinessMetric(BusinessMetrics.ManualUploadComplete, transferCount);
                }

                var remainingCount = _db.GetRemainingFilesAndFoldersCount();
                // The batch ends only when nothing remains and no enumeration could still add
                // records.
                if (remainingCount == 0 && _enumerationService.IsManualUploadsEnumerating == false)
                {
                    _db.BatchId = null;
                    _logger.Information("Batch finished");
                }

                _eventService.Publish(new UploadStoppedEvent
                {
                    RemainingCount = remainingCount,
                    ErrorOccured = errorOccurred,
                    Canceled = canceled
                });

                _logger.Information("Files Uploaded {transferCount}, Files Remaining {remainingCount}",
                    transferCount, remainingCount);

                _transferring.Set();
            }
        }

        /// <summary>
        /// Uploads one slot's record. It skips the slot when the workers are not running or the
        /// record is no longer Processing, and otherwise writes the service result or passes any
        /// failure to HandleUploadException.
        /// </summary>
        private async Task Upload(Slot slot, CancellationToken cancellationToken)
        {
            if (_globalState != AggregatedWorkerState.Running)
            {
                return;
            }

            using (slot)
            {
                var record = slot.Record;
                //check to see if the record is processing.
                //If not, there is a chance that the status has been updated to paused by a listener for a schedule suspend event, but did not stop uploading very quickly
                const TransferStatus EXPECTED_STATUS = TransferStatus.Processing;
                if (record.Status != EXPECTED_STATUS)
                {                    
                    return;
                }

                // The per-schedule source is linked with the run-loop token so that either a
                // schedule suspension or a worker stop cancels this one upload. The link is disposed
                // when the upload ends, so its registrations don't pile up on the run-loop token.
                var combinedToken = GetScheduleCancellationToken(record.ScheduleId).Token;
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(combinedToken, cancellationToken);
                combinedToken = cts.Token;

                // Throws outside the try below, so an already canceled upload skips
                // HandleUploadException and its record is requeued by ConsumeContext's finally.
                combinedToken.ThrowIfCancellationRequested();

                _logger.Information($"Upload started: {slot}");

                try
                {
                    var result = await _backupStorageService.Upload(record, combinedToken).ConfigureAwait(false);

                    // The result's status is written whether or not it succeeded; only a result
                    // with no error counts toward the completed total.
                    _db.UpdateStatus(record, result.Status, DateTimeOffset.Now, result.Error, result.RetryReason, result.Node);

                    if (result.Error == TransferError.None)
                    {
                        Interlocked.Increment(ref _currentTransferCompletedCount);
                    }
                }
                catch (Exception e)
                {
                    // Gets the linked token, so a cancellation during the upload makes
                    // HandleUploadException rethrow instead of recording a failure.
                    await HandleUploadException(record, e, combinedToken).ConfigureAwait(false);
                }
            }
        }

        private CancellationTokenSource GetScheduleCancellationToken(string scheduleId)
        {
            lock (_scheduleTokensLock)
            {
                // GetOrAdd under the lock makes a canceled-then-cleared schedule get a fresh
                // source, never a disposed one.
                return _scheduleCancellationTokens.GetOrAdd(scheduleId, (s) => new CancellationTokenSource());
            }
        }

        /// <summary>
        /// The cancel runs under the same lock as the clear in ConsumeContext; the nested lock in
        /// GetScheduleCancellationToken is allowed because Monitor locks are re-entrant.
        /// </summary>
        public void CancelScheduleItems(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            lock (_scheduleTokensLock)
            {
                GetScheduleCancellationToken(scheduleId).Cancel();
            }
        }

        /// <summary>
        /// Turns a failed upload into a status, error code and retry reason, plus side effects on
        /// the schedule or database for some error kinds. Each branch adds to the log message, and
        /// the record is written once at the end unless a deleted file ended the method early.
        /// </summary>
        private async Task HandleUploadException(UploadRecord record, Exception e, CancellationToken cancellationToken)
        {
            // A canceled token rethrows, so a cancellation is not recorded as a failure here.
            cancellationToken.ThrowIfCancellationRequested();

            var logMessage = new StringBuilder();
            var logLevel = LogEventLevel.Error;

            var errorCode = e.ToTransferError();
            // The status comes from the original error code; later changes to errorCode alter the
            // stored code but not this status.
            var status = errorCode.ToTransferStatus();
            var retryReason = e.ToRetryReason(errorCode);

            var isScheduledBackup = record.IsAutoSave();

            if (e is OperationCanceledException)
            {
                logMessage.Append($"Upload Cancelled: {record}");
                logLevel = LogEventLevel.Warning;
            }
            else if (NeedsToResetLocalId(e) && _db.ResetLocalId(record) == true)
            {
                logMessage.Append($"Upload Failed: {record} | Reason: {e.GetType().Name} | Need to retry with a new local-id");
                record.LocalId = null;
                record.LocalIdCreated = null;
            }
            else if (errorCode == TransferError.ParentNodeUnavailable)
            {
                try
                {
                    // Only a non-empty destination id is checked against the network.
                    var parentNodeNotFound = !string.IsNullOrEmpty(record.DestinationNodeId) &&
                                              await _nodeService.IsNodeUnavailable(record.DestinationNodeId, NodeSource.Network)
                                                                .ConfigureAwait(false);

                    if (parentNodeNotFound)
                    {
                        // the destination Folder is Locally Unavailable -- both upload and schedule should thus stop next loop, also throw it to CUN
                        status = TransferStatus.Errored;

                        if (isScheduledBackup)
                        {
                            var scheduleRecord = _schedulesManager.GetScheduleRecordById(record.ScheduleId);

                            // Skipped when the schedule already has this error, so the schedule
                            // save and upload suspension happen once, not for every failing
                            // record.
                            if (scheduleRecord != null && scheduleRecord.ErrorCode != ScheduleError.DestinationNodeNotAvailable)
                            {
                                _schedulesManager.SaveScheduleRecord(scheduleRecord, ScheduleError.DestinationNodeNotAvailable);

                                _db.SuspendUploadsForSchedule(record.ScheduleId);
                            }
                        }
                    }
                    else
                    {
                        // When the parent still exists, remote changes are refreshed, and the
                        // record falls through to its derived status.
                        await _changesService.GetLatestChanges().ConfigureAwait(false);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                catch (Exception)
                {
                }

                logMessage.Append($"Upload Failed: {record} | Reason: {"ParentNodeUnavailable"}");
            }
            else if (errorCode.IsFileOrFolderMissingError())
            {
                logMessage.Append($"Upload Failed {record} | Reason: MissingFromFileSystem | ErrorCode: {errorCode}");

                if (isScheduledBackup)
                {
                    // A missing volume root means the whole drive is gone, not just the file, so
                    // the schedule is flagged instead of the record being removed.
                    var volumeRootPath = _fileSystem.GetPathRoot(record.Path);

                    if (_fileSystem.Exists(volumeRootPath) == false)
                    {
                        logMessage.Append($" | Volume Detached: {volumeRootPath} | Schedule Backup Error: {ScheduleError.ExternalDriveMissing.ToString()}");
                        var scheduleRecord = _schedulesManager.GetScheduleRecordById(record.ScheduleId);
                        if (scheduleRecord != null)
                        {
                            _schedulesManager.SaveScheduleRecord(scheduleRecord, ScheduleError.ExternalDriveMissing);
                        }
                    }
                    // handle photo library edited image content not existing in iCloud yet, record retried instead of abandoned
                    else if (record.UploadType == UploadType.PhotosImport && _fileSystem.Exists(record.Path))
                    {
                        // Only the stored error code changes here; the status derived earlier
                        // still applies.
                        errorCode = TransferError.PhotoLibraryEditedContentNotFound;
                    }
                    else
                    {
                        // A matching autosave record means the file was really deleted, so both
                        // records are removed and the method returns without any status update.
                        var autoSaveRecord = _autoSaveDb.GetAutoSaveRecordByLocalPath(record.Path, record.ScheduleId);

                        if (autoSaveRecord != null)
                        {
                            // file has been deleted--cleanup all records referencing file and do not retry
                            logMessage.Append(" | Removing Record From Database");
                            _autoSaveDb.DeleteAutoSaveRecord(autoSaveRecord);
                            _db.DeleteUploadRecord(record);
                            return;
                        }
                    }
                }
            }
            else if (errorCode == TransferError.FileConflict && record.TargetType == TargetType.Folder)
            {
                var scheduleRecord = _schedulesManager.GetScheduleRecordById(record.ScheduleId);
                if (scheduleRecord != null)
                {
                    //If path == localPath, then it means it's a root folder conflict, and we should mark as abandoned (for schedules)
                    var isRootFolderNameConflict = record.Path.Equals(scheduleRecord.LocalPath, StringComparison.OrdinalIgnoreCase);
                    if (isRootFolderNameConflict)
                    {
                        //Log statement for schedule upload name conflicts of the schedule folder root
                        logMessage.Append($"Upload Failed: {record} | Reason: RootFolderNameConflict | {e.GetType().Name}");
                        _schedulesManager.SaveScheduleRecord(scheduleRecord, ScheduleError.NameConflict);
                    }
                    else
                    {
                        //This is a subfolder name conflict. We'll retry and rename
                        logMessage.Append($"Upload Failed: {record} | Reason: {e.GetType().Name}");
                    }
                }
            }
            else
            {
                logMessage.Append($"Upload Failed: {record} | Reason: {e.GetType().Name}");
            }

            _logger.Write(logLevel, logMessage.ToString());

            // Waiting records go through ResetToWaiting; any other status is written as is, with
            // no node.
            if (status == TransferStatus.Waiting)
            {
                _db.ResetToWaiting(record, DateTimeOffset.Now, errorCode, retryReason);
            }
            else
            {
                _db.UpdateStatus(record, status, DateTimeOffset.Now, errorCode, retryReason);
            }
        }

        /// <summary>
        /// True for the four resumable-upload failure types, or for an HTTP error whose type is
        /// "ID_ALREADY_EXISTS"; every other exception keeps the current local id.
        /// </summary>
        private static bool NeedsToResetLocalId(Exception e)
        {
            if (e is ResumableFileFailedException ||
                e is ResumableFileAbortedException ||
                e is ResumableFileFailedForUnknownReasonException ||
                e is PendingNodeAbortRetryException)
            {
                return true;
            }

            if (e is AmazonHttpResponseException amazonException && amazonException.ErrorType == "ID_ALREADY_EXISTS")
            {
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the disposing path releases the wait handles and the subscription scope; the
        /// null-conditional calls skip fields that are null.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loopingEvent?.Dispose();
                _scope?.Dispose();
                _transferring?.Dispose();
                _runningEvent?.Dispose();
            }
        }
    }
}

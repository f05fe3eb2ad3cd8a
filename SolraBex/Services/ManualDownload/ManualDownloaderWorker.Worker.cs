/*
 * Queues user-requested downloads of cloud nodes and carries them out as a background worker.
 * DownloadNodes walks the chosen nodes recursively and writes one download record per file and
 * folder into the manual-download database under a batch id, while an enumerating counter and a
 * shared cancellation token source track the walks and let them be cancelled. RunLoop wakes on an
 * auto-reset event or after the poll interval, and when records remain it runs them in parallel
 * through the database's ForEach with DownloadNode, which executes the download command and stores
 * the resulting status. Pause, Interrupt and Stop halt the loop, wait for the _transferring flag
 * to clear and reset unfinished records to waiting, so a later Start picks them up again. A timer
 * reports remaining-queue health metrics at most once per UTC hour.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    public class ManualDownloaderWorker : RunLoopWorker, IPausableWorker, IManualDownloadService, IDisposable
    {
        readonly ManualDownloadCommand _command;
        readonly ICustomerSettings _customerSettings;
        readonly INodeService _nodeService;
        readonly IManualDownloadDatabase _db;
        readonly DownloadDestinationMapper _destinationMapper;
        /// <summary>
        /// Wakes RunLoop before its poll interval ends; set after a walk completes, on Start, and
        /// when the run loop's token is cancelled.
        /// </summary>
        readonly AutoResetEvent _event;
        readonly IEventService _eventService;
        readonly ILogger _logger;
        readonly IFileSystem _fileSystem;
        readonly CompositeDisposable _scope;
        /// <summary>
        /// Downloads finished without error in the current pass; parallel DownloadNodeGetStatus
        /// calls increment it with Interlocked, and each pass swaps it back to zero at its start
        /// and end.
        /// </summary>
        long _currentTransferCompletedCount;
        /// <summary>
        /// True while RunLoop is inside a transfer pass; Pause, Interrupt and Stop poll it every
        /// 200 ms, so they reset records only after the pass has ended.
        /// </summary>
        bool _transferring;
        /// <summary>
        /// Latest aggregated worker state from the constructor's subscription; DownloadNode refuses
        /// to start a record unless it is Running.
        /// </summary>
        AggregatedWorkerState _globalState;
        /// <summary>
        /// Shared by every DownloadNodes walk in flight; Cancel and Stop swap in a fresh source and
        /// cancel the old one, so running walks stop while later calls get a live token.
        /// </summary>
        CancellationTokenSource _enumeratingCancellationTokenSource;
        /// <summary>
        /// Number of DownloadNodes calls walking right now; the rise from 0 to 1 publishes the
        /// start event and the fall to 0 the end event, so overlapping calls give one pair.
        /// </summary>
        int _enumeratingCount;
        /// <summary>
        /// Cached getter built lazily by GetQueues; setting it to null makes the next call build a
        /// new cache.
        /// </summary>
        Func<int> _queues;

        /// <summary>
        /// Opens a batch if none is running, maps localPath into the download folder, looks up each
        /// id and walks it; ids the node service cannot resolve are skipped without error.
        /// Cancellation surfaces to the caller as OperationCanceledException, and the finally block
        /// still lowers the count.
        /// </summary>
        public async Task DownloadNodes([NotNull] string[] nodeIds, [NotNull] string localPath)
        {
            if (nodeIds == null) throw new ArgumentNullException(nameof(nodeIds), "[NullGuard] nodeIds is null.");
            if (localPath == null) throw new ArgumentNullException(nameof(localPath), "[NullGuard] localPath is null.");

            TryCreateBatch();

            if (Interlocked.Increment(ref _enumeratingCount) == 1)
            {
                _eventService.Publish(new DownloadEnumeratingStartEvent());
            }

            try
            {
                localPath = GetLocalPath(localPath);

                _logger.Debug("walking nodes {nodes} for folder download", string.Join(",", nodeIds));
                // The token is captured once, so a Cancel during the walk still cancels it even
                // though the field then holds a new source.
                var enumeratingToken = _enumeratingCancellationTokenSource.Token;
                foreach (var nodeId in nodeIds)
                {
                    enumeratingToken.ThrowIfCancellationRequested();

                    if (_nodeService.TryGetNode(nodeId, out var node) && node != null)
                    {
                        // Every top-level node starts a walk at level 0, with the mapped download
                        // folder as its parent path.
                        await AddNodes(new List<Node> { node }, localPath, 0, enumeratingToken)
                            .ConfigureAwait(false);
                    }
                }
                // Reached only when every walk finished; on cancellation or failure the run loop
                // is not woken here, although records already added stay in the database.
                _event.Set();
            }
            finally
            {
                if (Interlocked.Decrement(ref _enumeratingCount) == 0)
                {
                    _eventService.Publish(new DownloadEnumeratingEndEvent());
                }
            }
        }

        [ExcludeFromCodeCoverage]
        public void RetryErrored()
        {
            _logger.Debug("retrying errored download records");

            // changed is the number of records put back for retry; the returned timestamp becomes
            // the batch start date when a new batch is opened. The metric is recorded even when
            // changed is zero.
            var changed = _db.RetryErroredRecords(out var timestamp);
            App.AddBusinessMetric(BusinessMetrics.StatusClick, changed, "RetryDownload", "Downloads");

            if (changed > 0)
            {
                // Mirrors TryCreateBatch, except the start date comes from the database's retry
                // timestamp instead of the current time.
                if (!_db.BatchInProgress)
                {
                    _logger.Information("Batch started");
                    _db.BatchId = Guid.NewGuid().ToString("n");
                    _db.LastBatchStartDate = timestamp.Value;
                    _db.LastBatchCanceled = false;
                }
                else
                {
                    _logger.Information("Batch resumed");
                }
            }
        }

        /// <summary>
        /// Cancels only the walks started by DownloadNodes; downloads already running in RunLoop go
        /// on. Always returns true.
        /// </summary>
        public bool Cancel()
        {
            var oldCts = Interlocked.Exchange(ref _enumeratingCancellationTokenSource, new CancellationTokenSource());
            oldCts?.Cancel();
            return true;
        }

        /// <summary>
        /// A plain read of the counter, so it is a snapshot that may change right after.
        /// </summary>
        public bool IsEnumerating => _enumeratingCount > 0;

        /// <summary>
        /// Across app usages this is used to indicate an active user batch has started. The batch
        /// is stored in the database in the case of app crashes or restarts.
        /// </summary>
        void TryCreateBatch()
        {
            // A new id and start date are written only when no batch is in progress, so repeated
            // calls inside one batch keep the same id. RunLoop clears BatchId once a pass ends
            // with nothing remaining and no walk running.
            if (!_db.BatchInProgress)
            {
                _logger.Information("Batch started");
                _db.LastBatchStartDate = TimestampHelper.UtcNow();
                _db.BatchId = Guid.NewGuid().ToString("n");
                _db.LastBatchCanceled = false;
            }
        }

        [NotNull]
        public string GetLocalPath([NotNull] string localPath)
        {
            if (localPath == null) throw new ArgumentNullException(nameof(localPath), "[NullGuard] localPath is null.");

            if (string.IsNullOrWhiteSpace(localPath))
            {
                localPath = _fileSystem.DesktopPath;
            }

            return System.IO.Path.Combine(localPath, Strings.clouddrive_desktop_download_foldername);
        }

        /// <summary>
        /// Nodes are grouped by Kind; kinds other than FILE, FOLDER and VISUAL_COLLECTION are not
        /// looked at. Files of this level are recorded before any folder is descended into.
        /// </summary>
        private async Task AddNodes(
            IEnumerable<Node> nodes,
            string parentPath,
            int level,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var nodesByType = nodes.ToLookup(n => n.Kind);
            // The AddFolders tasks are awaited, so this method returns only after subfolders have
            // been walked. Their exceptions, including cancellation, reach DownloadNodes, so the
            // enumerating count and the end event are tied to the recursive walk.
            AddFiles(nodesByType["FILE"], parentPath, cancellationToken);
            await AddFolders(nodesByType["FOLDER"], parentPath, level, cancellationToken).ConfigureAwait(false);
            await AddFolders(nodesByType["VISUAL_COLLECTION"], parentPath, level, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Each folder's record is written before its children are fetched, and the children get
        /// the folder's mapped path as their parent path. Children come from the database, or the
        /// network when the database lacks them.
        /// </summary>
        private async Task AddFolders(
            IEnumerable<Node> nodes,
            string parentPath,
            int level,
            CancellationToken cancellationToken)
        {
            foreach (var node in nodes)
            {
                var localPath = _destinationMapper.GetLocalPathForNode(parentPath, node);

                // add the folder to make sure it exists after the sync
                var record = new DownloadRecord
                {
                    NodeId = node.NodeId,
                    NodeKind = node.Kind,
                    Path = localPath,
                    Size = node.ContentProperties?.Size ?? 0,
                    Md5 = node.ContentProperties?.MD5,
                    CreatedDate = node.ClientProperties?.DateCreated ?? node.CreatedDate,
                    ModifiedDate = node.ClientProperties?.DateUpdated ?? node.ModifiedDate
                };

                // Checked after the record is built but before it is stored, so once the walk is
                // cancelled no further record is added.
                cancellationToken.ThrowIfCancellationRequested();
                _db.AddDownloadRecord(record);

                // walk subfolder
                var children = await _nodeService
                    .GetChildren(node.NodeId, null, "AVAILABLE", NodeSource.NetworkIfNotInDatabase)
                    .ConfigureAwait(false);
                await AddNodes(children, localPath, ++level, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Records files only and awaits nothing. Size is 0 when the node has no content
        /// properties, and dates prefer the client properties, falling back to the node's own
        /// dates.
        /// </summary>
        private void AddFiles(
            IEnumerable<Node> nodes,
            string parentPath,
            CancellationToken cancellationToken)
        {
            foreach (var node in nodes)
            {
                var localPath = _destinationMapper.GetLocalPathForNode(parentPath, node);

                var record = new DownloadRecord
                {
                    NodeId = node.NodeId,
                    NodeKind = node.Kind,
                    Path = localPath,
                    Size = node.ContentProperties?.Size ?? 0,
                    Md5 = node.ContentProperties?.MD5,
                    CreatedDate = node.ClientProperties?.DateCreated ?? node.CreatedDate,
                    ModifiedDate = node.ClientProperties?.DateUpdated ?? node.ModifiedDate
                };

                cancellationToken.ThrowIfCancellationRequested();
                _db.AddDownloadRecord(record);
            }
        }

        /// <summary>
        /// Every argument is null-checked before any field is set. Besides storing services, it
        /// schedules the queue-metric timer and subscribes to the global worker state; the
        /// subscription lives in _scope until Dispose.
        /// </summary>
        public ManualDownloaderWorker(
            INodeService nodeService,
            IManualDownloadDatabase database,
            IAppSettings appSettings,
            ICustomerSettings customerSettings,
            ILogger logger,
            IFileSystem fileSystem,
            ManualDownloadCommand command,
            IEventService eventService,
            TickTockTimer timer,
            IAppStatus appStatus)
            : base(appSettings, timer, logger)
        {
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService), "[NullGuard] nodeService is null.");
            if (database == null) throw new ArgumentNullException(nameof(database), "[NullGuard] database is null.");
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
            if (logger == null) throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem), "[NullGuard] fileSystem is null.");
            if (command == null) throw new ArgumentNullException(nameof(command), "[NullGuard] command is null.");
            if (eventService == null) throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
            if (timer == null) throw new ArgumentNullException(nameof(timer), "[NullGuard] timer is null.");
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus), "[NullGuard] appStatus is null.");

            _nodeService = nodeService;
            _db = database;
            _customerSettings = customerSettings;
            _logger = logger;
            _fileSystem = fileSystem;
            _command = command;
            _eventService = eventService;
            _destinationMapper = new DownloadDestinationMapper(logger);
            _event = new AutoResetEvent(false);
            _scope = new CompositeDisposable();
            _enumeratingCancellationTokenSource = new CancellationTokenSource();
            // Runs every 30 minutes and skips when the tick falls in the same UTC date and hour as
            // the last report; for example, last report 10:05 and tick 10:35 skips, tick 11:05
            // reports. With no earlier report, MinValue never matches, so the first tick reports.
            Timer.TickEvery(() => TimeSpan.FromMinutes(30), date =>
            {
                var lastReported = _db.LastRemainingFilesReported.GetValueOrDefault(DateTimeOffset.MinValue).ToUniversalTime();
                var now = date.ToUniversalTime();
                if (now.Date == lastReported.Date && now.Hour == lastReported.Hour)
                {
                    return;
                }

                // Uses DateTimeOffset.MinValue as the cutoff, the same value RunLoop passes for
                // its counts.
                var stats = _db.GetTransferRemainingStats(DateTimeOffset.MinValue);
                // A non-empty queue reports both count and bytes; an empty one reports only
                // QueueEmpty with the value 1.
                if (stats.TransferRemainingCount > 0)
                {
                    App.AddHealthMetric(HealthMetrics.Downloads.QueueCount, stats.TransferRemainingCount);
                    App.AddHealthMetric(HealthMetrics.Downloads.QueueBytes, stats.TransferRemainingBytes);
                }
                else
                {
                    App.AddHealthMetric(HealthMetrics.Downloads.QueueEmpty, 1);
                }
                _db.LastRemainingFilesReported = now;
            });
            appStatus.WorkersStateMachine
                .ObservableForPropertyValue(wsm => wsm.GlobalState)
                .Subscribe(state => _globalState = state)
                .WithScope(_scope);
        }

        /// <summary>
        /// Read from settings on every wait, so a changed setting applies from the next wait on.
        /// </summary>
        public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.ManualDownloadPollIntervalInSeconds);

        /// <summary>
        /// Stops the loop, waits for the pass to end, resets records, runs the optional action
        /// while nothing is transferring, then restarts. Returns false without running the action
        /// if the loop could not be stopped. Unlike Stop, it does not cancel running walks.
        /// </summary>
        public async Task<bool> Interrupt(Action intermediateAction = null)
        {
            if (!await StopRunLoop().ConfigureAwait(false))
            {
                return false;
            }

            while (_transferring)
            {
                await Task.Delay(200).ConfigureAwait(false);
            }
            _db.ResetNonFinalizedToWaiting();

            intermediateAction?.Invoke();

            return await Start().ConfigureAwait(false);
        }

        /// <summary>
        /// Same as Interrupt without the restart; walks already running go on adding records while
        /// paused.
        /// </summary>
        public async Task<bool> Pause()
        {
            if (!await StopRunLoop().ConfigureAwait(false))
            {
                return false;
            }

            while (_transferring)
            {
                await Task.Delay(200).ConfigureAwait(false);
            }
            _db.ResetNonFinalizedToWaiting();

            return true;
        }

        public Task<bool> Resume()
        {
            return Start() ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.ManualDownload.ManualDownloaderWorker::Resume()' is null.");
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.ManualDownloader;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.ManualDownloader;

        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// After the base start, records are reset, the loop is woken at once instead of waiting a
        /// poll interval, and the cached queue getter is dropped so the next pass reads the
        /// settings anew.
        /// </summary>
        public override async Task<bool> Start()
        {
            var started = await base.Start().ConfigureAwait(false);
            if (!started)
            {
                return false;
            }

            _db.ResetNonFinalizedToWaiting();
            _event.Set();

            _queues = null;

            return true;
        }

        /// <summary>
        /// Walks are cancelled first so they wind down while the loop stops. The method then waits
        /// for the pass to end, resets records, and waits for _enumeratingCount to reach zero, so
        /// no walk is still adding records when it returns. Always returns true.
        /// </summary>
        public override async Task<bool> Stop()
        {
            var oldCts = Interlocked.Exchange(ref _enumeratingCancellationTokenSource, new CancellationTokenSource());
            oldCts?.Cancel();

            await base.Stop().ConfigureAwait(false);

            while (_transferring)
            {
                await Task.Delay(200).ConfigureAwait(false);
            }
            _db.ResetNonFinalizedToWaiting();

            while (_enumeratingCount > 0)
            {
                await Task.Delay(200).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Compares the queue count in use with the current customer setting, then drops the cache.
        /// Only a decrease resets the run loop; for example 4 in use and a setting of 2 resets,
        /// while 2 in use and 4 returns true at once.
        /// </summary>
        public async Task<bool> RefreshCustomerSettings()
        {
            var queues = GetQueues();

            _queues = null;

            if (queues <= _customerSettings.DownloadQueues)
            {
                return true;
            }

            return await ResetRunLoop().ConfigureAwait(false);
        }

        /// <summary>
        /// The value is wrapped by CacheHelper.CacheValue with a five-second span. With the flag
        /// on, the smaller of the app and customer values is used; for example app 3 and customer 5
        /// give 3. With it off, the customer value is used.
        /// </summary>
        public int GetQueues()
        {
            return (_queues ?? (_queues = CacheHelper.CacheValue(() =>
                AppSettings.IgnoreCustomerSettingsDownloadQueuesSetting
                    ? Math.Min(AppSettings.DownloadQueues, _customerSettings.DownloadQueues)
                    : _customerSettings.DownloadQueues, TimeSpan.FromSeconds(5))))();
        }

        protected override async Task RunLoop(CancellationToken token)
        {
            // Setting the event on cancellation wakes a waiting loop at once, so it can see the
            // token and exit.
            using (token.Register(() => _event.Set()))
            {
                while (true)
                {
                    // WaitOne returns true if wait handle signaled.
                    // returns false if timeout reached.
                    _event.WaitOne(PollInterval);
                    // Checked after every wake, whether the event was set, the wait timed out, or
                    // the token was cancelled.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    // Check first, if there's nothing to do, we will
                    // avoid the cost of coming to life.
                    var remainingCount = _db.GetRemainingFilesAndFoldersCount(DateTimeOffset.MinValue);
                    if (remainingCount == 0)
                    {
                        continue;
                    }

                    // These flags are carried into the DownloadStoppedEvent published in the
                    // finally block.
                    var errorOccured = false;
                    var canceled = false;
                    try
                    {
                        _transferring = true;
                        Interlocked.Exchange(ref _currentTransferCompletedCount, 0);
                        _eventService.Publish(new DownloadStartEvent());
                        _db.ResetNonFinalizedToWaiting();
                        // Keeps the machine awake only for the length of the parallel pass;
                        // disposal ends it even when the pass throws.
                        using (new PreventSleep("Downloading from Amazon Drive"))
                        {
                            // MaxDegreeOfParallelism is given the GetQueues method itself, not a
                            // number read once; failures are routed to UnhandledException.
                            await _db
                                .ForEach(
                                    new ParallelAsyncOptions
                                    {
                                        MaxDegreeOfParallelism = GetQueues,
                                        CancellationToken = token
                                    }, DownloadNode, UnhandledException)
                                .ConfigureAwait(false);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // when we get cancelled through a pause or shutdown
                        canceled = true;
                        // The finally block still runs before the loop continues, and the next
                        // iteration breaks if the token was cancelled.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        errorOccured = true;
                        // The loop goes on after reporting, and the stopped event carries
                        // ErrorOccured.
                        UnhandledException(ex);
                    }
                    finally
                    {
                        _transferring = false;
                        _db.ResetNonFinalizedToWaiting();
                        // Swapping to zero yields this pass's success count; the business metric
                        // is recorded only when it is positive.
                        var finished = Interlocked.Exchange(ref _currentTransferCompletedCount, 0);
                        if (finished > 0)
                        {
                            App.AddBusinessMetric(BusinessMetrics.DownloadComplete, finished);
                        }

                        // Check the wait queue again to see if we really need to ping out an event.
                        // Ping at the end of our activity.
                        remainingCount = _db.GetRemainingFilesAndFoldersCount(DateTimeOffset.MinValue);
                        // The batch ends only when no record remains and no walk is running, so a
                        // walk still adding records keeps the batch open.
                        if (remainingCount == 0 && _enumeratingCount == 0)
                        {
                            _db.BatchId = null;
                            _logger.Information("Batch finished");
                        }
                        // Published after every pass, whether it finished, failed or was
                        // cancelled.
                        _eventService.Publish(new DownloadStoppedEvent
                        {
                            RemainingCount = remainingCount,
                            ErrorOccured = errorOccured,
                            Canceled = canceled
                        });
                        _logger.Information("Files Downloaded {transferCount}, Files Remaining {remainingCount}", finished, remainingCount);
                    }
                }
            }
        }

        /// <summary>
        /// Requires the record to be Processing. Exceptions from the command, other than
        /// cancellation, become a status and error code through the extension methods; cancellation
        /// is rethrown for DownloadNode. Any status the command returns without throwing counts as
        /// completed.
        /// </summary>
        private async Task<Tuple<TransferStatus, TransferError>> DownloadNodeGetStatus(DownloadRecord record, CancellationToken cancellationToken)
        {
            Require.AreEqual(record.Status, TransferStatus.Processing, nameof(record));

            var status = TransferStatus.Waiting;
            TransferError errorCode = TransferError.None;
            try
            {
                status = await _command.Execute(record, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while trying to download file {path}", record.Path);
                errorCode = ex.ToTransferError();
                status = ex.ToTransferStatus();
            }

            if (errorCode == TransferError.None)
            {
                Interlocked.Increment(ref _currentTransferCompletedCount);
                _logger.Information("download {status} {path}", status, record.Path);
            }
            else
            {
                _logger.Error("download {status} ({error}) {path}", status, errorCode, record.Path);
            }

            return new Tuple<TransferStatus, TransferError>(status, errorCode);
        }

        /// <summary>
        /// Per-record callback for the database's ForEach. If the global state is not Running, it
        /// throws before reading or writing the database.
        /// </summary>
        private async Task DownloadNode(DownloadRecord record, CancellationToken cancellationToken)
        {
            // Make sure interrupt has completed before trying to update the database
            if (_globalState != AggregatedWorkerState.Running)
            {
                throw new OperationCanceledException();
            }

            Require.AreEqual(record.Status, TransferStatus.Processing, nameof(record));

            // Checked after the state test, so a cancelled token also stops work before the
            // download begins.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                _logger.Information("download started {path}", record.Path);

                // Download the node
                var (status, errorCode) = await DownloadNodeGetStatus(record, cancellationToken).ConfigureAwait(false);

                // Update the status of the download record
                _db.UpdateStatus(record, status, DateTimeOffset.Now, errorCode);
            }
            catch (OperationCanceledException e)
            {
                var error = e.ToTransferError();
                // when we get cancelled through a pause or shutdown
                _logger.Warning("download cancelled {path}", record.Path);
                // A cancelled record goes back to waiting along with its error, so a later pass
                // picks it up again.
                _db.ResetToWaiting(record, DateTimeOffset.Now, error);
            }
            catch (Exception e)
            {
                // Other failures, including any thrown by UpdateStatus in the try block, are
                // stored with a status and error derived from the exception.
                var status = e.ToTransferStatus();
                var error = e.ToTransferError();
                _logger.Error(e, "download {status} ({error}) {path}", TransferStatus.Retrying, TransferError.Unknown, record.Path);
                _db.UpdateStatus(record, status, DateTimeOffset.Now, error);
            }
        }

        /// <summary>
        /// Releases the event, the token source and the state subscription; it does not stop the
        /// run loop.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _event?.Dispose();
                _enumeratingCancellationTokenSource?.Dispose();
                _scope?.Dispose();
            }
        }
    }
}

/*
 * Runs a background worker that queues, checks and runs quick and deep backup scans for saved
 * schedules. Requests come from callers, a periodic timer, photo-library permission errors at
 * start, drive arrivals and the enumeration service's requeue stream. RequestScan validates each
 * request and puts it in a priority queue, then signals an AutoResetEvent. RunLoop wakes on that
 * signal or after PollInterval, runs the queue's head only once it is due, and RunScan validates
 * the schedule again before handing it to the enumeration service. The queue doubles as the lock
 * object for every read and change of it.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Workers;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HealthMetrics = Amazon.CloudDrive.HealthMetrics;

namespace Amazon.CloudDrive.Services.Schedules
{
    public class BackupScannerWorker : RunLoopWorker, IBackupScannerService, IDisposable
    {
        /// <summary>
        /// Orders requests by scan type first, then by DequeueDate, then by the schedule's
        /// LastScanTime, so two requests of one type and due time are ordered by how long ago their
        /// schedule was scanned.
        /// </summary>
        private static readonly IComparer<BackupScanRequest> ScanRequestComparer =
            new ExpressionComparer<BackupScanRequest>((req1, req2) =>
            {
                if (req1.BackupScanType != req2.BackupScanType)
                {
                    return req1.BackupScanType.CompareTo(req2.BackupScanType);
                }
                if (req1.DequeueDate != req2.DequeueDate)
                {
                    return DateTimeOffset.Compare(req1.DequeueDate, req2.DequeueDate);
                }
                return DateTimeOffset.Compare(req1.Record.LastScanTime, req2.Record.LastScanTime);
            });

        [ExcludeFromCodeCoverage]
        public override Action<Exception> UnhandledException { get; set; }

        [ExcludeFromCodeCoverage]
        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.ScheduleService;

        [ExcludeFromCodeCoverage]
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.ScheduleService;

        /// <summary>
        /// Shared between callers of RequestScan and the run loop; every access locks on this
        /// object.
        /// </summary>
        private readonly IPriorityQueue<BackupScanRequest> _scanRequests;
        private readonly IEventService _eventService;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly IManualUploadService _manualUploadService;
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;
        private readonly IEnvironment _environment;
        /// <summary>
        /// Auto-reset signal that wakes RunLoop early: set after an enqueue, after subscribing
        /// watchers and on cancellation.
        /// </summary>
        private readonly AutoResetEvent _event;

        private readonly IExternalDriveService _externalDriveService;
        private readonly IBackupPathMapper _backupPathMapper;
        private readonly IBackupWatcherService _backupWatcherService;
        private readonly IEnumerationService _enumerationService;
        private readonly IObservableHardwareChangeWatcherFactory _observableHardwareChangeWatcherFactory;
        private readonly ICustomerSettings _customerSettings;
        private readonly IClock _clock;
        private readonly IWorkersStateMachine _wsm;

        /// <summary>
        /// Handle for the periodic scan check started in Start; disposed in Stop and Dispose.
        /// </summary>
        private IDisposable _periodicScanCheckTimer;

        /// <summary>
        /// The request RunLoopTask is running; it is null whenever no scan is in progress.
        /// </summary>
        private BackupScanRequest _currentRequest;

        private IObservableHardwareChangeWatcher _hardwareChangeWatcher;
        private IDisposable _backupWatcherServiceSubscription;
        private IDisposable _backupWatcherServiceErrorSubscription;
        private IDisposable _enumerationServiceRequeueSubscription;

        [ExcludeFromCodeCoverage]
        public BackupScannerWorker(
            IEventService eventService,
            ISchedulesManager schedulesManager,
            IManualUploadDatabase manualUploadDatabase,
            IManualUploadService manualUploadService,
            INodeService nodeService,
            IAppSettings appSettings,
            IFileSystem fileSystem,
            IEnvironment environment,
            TickTockTimer timer,
            ILogger logger,
            IExternalDriveService externalDriveService,
            IBackupPathMapper backupPathMapper,
            IBackupWatcherService backupWatcherService,
            IEnumerationService enumerationService,
            IObservableHardwareChangeWatcherFactory observableHardwareChangeWatcherFactory,
            ICustomerSettings customerSettings,
            IClock clock,
            IWorkersStateMachine wsm)
            : base(appSettings, timer, logger)
        {
            _eventService = eventService;
            _schedulesManager = schedulesManager;
            _manualUploadDatabase = manualUploadDatabase;
            _manualUploadService = manualUploadService;
            _fileSystem = fileSystem;
            _environment = environment;
            _nodeService = nodeService;
            _externalDriveService = externalDriveService;
            _backupPathMapper = backupPathMapper;
            _backupWatcherService = backupWatcherService;
            _enumerationService = enumerationService;
            _observableHardwareChangeWatcherFactory = observableHardwareChangeWatcherFactory;
            _customerSettings = customerSettings;
            _clock = clock;
            _wsm = wsm;
            // The queue is built with the comparer above, so its head follows scan type and then
            // due time.
            _scanRequests = new PriorityQueue<BackupScanRequest>(ScanRequestComparer);
            _event = new AutoResetEvent(false);
        }

        /// <summary>
        /// Ignores a request that is already queued, otherwise validates it through
        /// ProcessScanRequest and enqueues it only if that returns ScheduleError.None. The caller
        /// blocks on .Result until validation, which may await network checks, finishes.
        /// </summary>
        public void RequestScan(BackupScanRequest backupScanRequest)
        {
            if (backupScanRequest == null)
            {
                throw new ArgumentNullException(nameof(backupScanRequest));
            }

            Logger.Information($"Requesting Backup Scan: {backupScanRequest}");
            // This check happens before validation, so a duplicate costs no drive or node lookup.
            lock (_scanRequests)
            {
                if (_scanRequests.Any(backupScanRequest.Equals))
                {
                    Logger.Information($"Ignoring Backup Scan Request: {backupScanRequest} | Reason: AlreadyQueued");
                    return;
                }
            }

            var errorCode = ProcessScanRequest(backupScanRequest).Result;
            if (errorCode != ScheduleError.None)
            {
                return;
            }

            // The lock is not held while validating, so another thread may queue an equal request
            // in the meantime; checking again here keeps one copy in the queue.
            lock (_scanRequests)
            {
                if (_scanRequests.Any(backupScanRequest.Equals))
                {
                    Logger.Information($"Ignoring Backup Scan Request: {backupScanRequest} | Reason: AlreadyQueued");
                    return;
                }

                _scanRequests.Enqueue(backupScanRequest);
                // The state is set and the queue event is published inside the lock, so a listener
                // sees Queued before the loop can dequeue the request and mark it Dequeued.
                backupScanRequest.ScanRequestState = ScanRequestState.Queued;
                _eventService.Publish(new ScheduleBackupRequestQueueEvent { ScanRequest = backupScanRequest });
            }
            // Wakes RunLoop so it can check the new head without waiting out PollInterval.
            _event.Set();
        }

        /// <summary>
        /// Creates a schedule for the given folder, uploading to a "Backup" folder named after this
        /// machine, and starts a quick scan of it if the record is saved.
        /// </summary>
        public async Task CreateAndScanDefaultBackup(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var destinationNode = await _backupPathMapper.GetOrCreateBackupDestination(new[] {
                "Backup",
                _environment.MachineName
            }).ConfigureAwait(false);


            var record = new ScheduleRecord
            {
                LocalPath = path,
                DestinationNodeId = destinationNode?.NodeId,
                ContentFilter = AppSettings.DefaultOnboardingContentFilter,
                Interval = new BackupItemInterval
                {
                    Option = AppSettings.DefaultPostOnboardingIntervalOption
                }.ConvertToIntervalExpression()?.ToString(),
                DeduplicateOptions = AppSettings.DefaultOnboardingContentFilter == ContentFilter.Everything
                    ? DeduplicateOptions.None
                    : AppSettings.DefaultOnboardingDedupeChecked
                      ? DeduplicateOptions.PhotosAndVideos
                      : DeduplicateOptions.None
            };
            // The scan is requested only when the save reports success, so a rejected record never
            // reaches the queue.
            if (_schedulesManager.SaveScheduleRecord(record, ScheduleError.None))
            {
                RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan)
                {
                    DeferUploads = false,
                });
            }
        }
        /// <summary>
        /// Connects file, error, hardware and requeue streams to the handlers below, then signals
        /// the loop so anything already queued is looked at at once.
        /// </summary>
        private void SubscribeWatchers()
        {
            _backupWatcherServiceSubscription = _backupWatcherService.BackupChangedSubject.Subscribe(HandleFileEvent);
            _backupWatcherServiceErrorSubscription = _backupWatcherService.WatcherOnErrorSubject.Subscribe(HandleWatcherError);
            _hardwareChangeWatcher = _observableHardwareChangeWatcherFactory.CreateWatcher();
            // The factory may return no watcher, in which case drive arrival and removal go
            // unhandled; these two subscriptions are not stored and end with the watcher when it
            // is disposed.
            _hardwareChangeWatcher?.DeviceArrival.Subscribe(HandleDeviceArrival);
            _hardwareChangeWatcher?.DeviceRemoval.Subscribe(HandleDeviceRemoval);
            // Requests the enumeration service asks to requeue go through RequestScan, so they are
            // validated and checked for duplicates like any other request.
            _enumerationServiceRequeueSubscription = _enumerationService.OnNeedsRequeue.Subscribe(RequestScan);
            _event.Set();
        }


        /// <summary>
        /// Releases each subscription and nulls its field, so a later SubscribeWatchers starts from
        /// a clean state.
        /// </summary>
        private void UnsubscribeWatchers()
        {
            _backupWatcherServiceSubscription?.Dispose();
            _backupWatcherServiceSubscription = null;
            _backupWatcherServiceErrorSubscription?.Dispose();
            _backupWatcherServiceErrorSubscription = null;
            _hardwareChangeWatcher?.Dispose();
            _hardwareChangeWatcher = null;
            _enumerationServiceRequeueSubscription?.Dispose();
            _enumerationServiceRequeueSubscription = null;
        }

        /// <summary>
        /// Hands each file change straight to the enumeration service; null changes are dropped.
        /// </summary>
        private void HandleFileEvent(BackupWatcherChange backupWatcherChange)
        {
            if (backupWatcherChange == null)
            {
                return;
            }

            _enumerationService.ProcessFileEvent(backupWatcherChange.FileSystemPath, backupWatcherChange.TargetType, backupWatcherChange.BackupRecord);
        }

        /// <summary>
        /// Stores the watcher's error code on the schedule that owns the failing path; an error for
        /// a path with no schedule is ignored.
        /// </summary>
        private void HandleWatcherError(BackupWatcherError backupWatcherError)
        {
            var scheduleRecord = _schedulesManager.GetScheduleRecordByPath(backupWatcherError.Path);
            if (scheduleRecord == null)
            {
                return;
            }

            _schedulesManager.SaveScheduleRecord(scheduleRecord, backupWatcherError.ErrorCode);
        }

        /// <summary>
        /// Reacts to a drive that carries an external identifier: updates a renamed drive's
        /// identifier, registers read-only external drives, offers auto-connect when no backup uses
        /// the drive, and resumes watching and scanning the backups that do.
        /// </summary>
        private void HandleDeviceArrival(ObservableHardwareChangeWatcherArgs args)
        {
            if (string.IsNullOrEmpty(args.NewDetails?.ExternalDriveIdentifier))
            {
                return;
            }

            // When a drive is present and renamed, it gets removed and then arrives back with the new name
            if (!string.IsNullOrEmpty(args.OldDetails?.ExternalDriveIdentifier))
            {
                _schedulesManager.UpdateExternalDriveIdentifier(args.OldDetails.ExternalDriveIdentifier, args.NewDetails.ExternalDriveIdentifier);
            }

            // Only drives that are both external and read-only are passed to
            // AddExternalDriveIdentifier, together with their mount path.
            if (args.NewDetails.IsReadOnly && args.NewDetails.IsExternal)
            {
                _schedulesManager.AddExternalDriveIdentifier(args.NewDetails.ExternalDriveIdentifier, args.Path);
            }

            // Looked up by the new identifier, so after a rename the update above lets the drive's
            // existing backups be found here.
            var backupsOnNewExternalDrive = _schedulesManager.ListSchedules(driveIdentifier: args.NewDetails.ExternalDriveIdentifier);
            if (!backupsOnNewExternalDrive.Any()
                && _customerSettings.EnableAutoConnect
                && args.NewDetails != null)
            {
                _eventService.Publish(new ShowAutoConnectWindowIntent(args.NewDetails));
            }

            foreach (var backupOnNewExternalDrive in backupsOnNewExternalDrive)
            {
                // Watching resumes before the scan request, so file changes made while the request
                // waits are not missed.
                _backupWatcherService.AddFileSystemWatcherForPath(backupOnNewExternalDrive.LocalPath);
                RequestScan(new BackupScanRequest(backupOnNewExternalDrive, BackupScanType.QuickScan)
                {
                    // When an external drive is plugged in, we should try to force this to start "running" if they aren't paused
                    ForceScan = !backupOnNewExternalDrive.IsPaused,
                });
            }
        }

        /// <summary>
        /// Marks every backup stored under the removed drive's path as ExternalDriveMissing, stops
        /// watching it and announces the change, then pauses those schedules from a background task
        /// while the uploader worker is interrupted.
        /// </summary>
        private void HandleDeviceRemoval(ObservableHardwareChangeWatcherArgs args)
        {
            if (string.IsNullOrEmpty(args.Path))
            {
                return;
            }

            // Cached drive details are expired before anything else, so later drive lookups for
            // this path do not reuse them.
            _fileSystem.ExpireDriveDetails(args.Path);

            // Matching is by path prefix with a trailing separator on both sides, and ignores case,
            // so /Volumes/Cam2 is no backup on /Volumes/Cam. The query is lazy and is evaluated
            // again each time it is enumerated, including inside the background pause below.
            var volumePath = args.Path.NormalizePathWithTrailingSlash();
            var backupsOnExternalDrive =
                _schedulesManager
                .ListSchedules()
                .Where(s => s.LocalPath.NormalizePathWithTrailingSlash().StartsWith(volumePath, StringComparison.OrdinalIgnoreCase));

            if (!backupsOnExternalDrive.Any()
                && _customerSettings.EnableAutoConnect)
            {
                // The drive root, on a Mac the volume's own path, identifies which prompt to hide.
                _eventService.Publish(new HideAutoConnectWindowIntent(args.Path));
            }

            foreach (var backupOnExternalDrive in backupsOnExternalDrive)
            {
                _schedulesManager.SaveScheduleRecord(backupOnExternalDrive, ScheduleError.ExternalDriveMissing);
                _backupWatcherService.RemoveFileSystemWatcherForPath(backupOnExternalDrive.LocalPath);
                _eventService.Publish(new ScheduleChangedEvent(backupOnExternalDrive, ScheduleChangeType.Modify));
            }

            // The task is not awaited, so the removal handler returns before the uploader is
            // interrupted; its faults go to ObserveFaults.
            Task.Run(() => _wsm.Interrupt<BackupUploaderWorker>(PauseSource.SystemPaused, () =>
            {
                foreach (var backupOnExternalDrive in backupsOnExternalDrive)
                {
                    _schedulesManager.UpdateSchedulePauseState(backupOnExternalDrive, true);
                }
            })).ObserveFaults();
        }
        /// <summary>
        /// Seconds from settings, read on each get: with a setting of 30 the idle loop checks the
        /// queue at least every 30 seconds even without a signal.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TimeSpan PollInterval
        {
            get { return TimeSpan.FromSeconds(AppSettings.AutoSaveSchedulePollIntervalInSeconds); }
        }

        /// <summary>
        /// Subscriptions are made only if the base worker started, but the periodic timer and the
        /// photo-library rescans are set up either way, and the base result is returned unchanged.
        /// </summary>
        public async override Task<bool> Start()
        {
            var success = await base.Start().ConfigureAwait(false);
            if (success)
            {
                SubscribeWatchers();
            }

            // The interval is supplied as a function over the hours setting rather than a fixed
            // span, and each tick calls RequestPeriodicScans with the tick time.
            _periodicScanCheckTimer =
                Timer.TickEvery(
                    () => TimeSpan.FromHours(AppSettings.BackupScannerCheckIntervalInHours),
                    RequestPeriodicScans,
                    UnhandledException
                );

            // We want to "rescan" any backups (IScheduleRecord) that need to deal with a photo library permission request on startup.
            RequestScanOfPhotoLibraryOnPermissionsError();
            return success;
        }

        /// <summary>
        /// Requests a quick scan for each schedule whose last quick scan is at or before now minus
        /// the quick interval, and a deep scan on the same test with the deep interval. With a
        /// 24-hour quick interval at noon, a schedule last scanned at 11:00 the day before is due,
        /// since 11:00 is at or before the noon cutoff.
        /// </summary>
        private void RequestPeriodicScans(DateTimeOffset dateTimeOffset)
        {
            var shouldRequestQuickScanTimestamp = dateTimeOffset.Subtract(TimeSpan.FromHours(AppSettings.BackupScanIntervalInHours));
            var shouldRequestDeepScanTimestamp = dateTimeOffset.Subtract(TimeSpan.FromHours(AppSettings.BackupDeepScanIntervalInHours));

            var allBackups = _schedulesManager.ListSchedules();
            foreach (var backupRecord in allBackups)
            {
                if (backupRecord.LastScanTime <= shouldRequestQuickScanTimestamp)
                {
                    RequestScan(new BackupScanRequest(backupRecord, BackupScanType.QuickScan));
                }
                // The two tests are independent, so one schedule can get both a quick and a deep
                // request in one tick.
                if (backupRecord.LastDeepScanTime <= shouldRequestDeepScanTimestamp)
                {
                    RequestScan(new BackupScanRequest(backupRecord, BackupScanType.DeepScan));
                }
            }
        }

        /// <summary>
        /// Finds uploads of any age that failed for lack of photo-library permission and queues a
        /// quick scan of each one's schedule; uploads whose schedule is gone are skipped, and
        /// repeats for one schedule go through RequestScan's queued check.
        /// </summary>
        private void RequestScanOfPhotoLibraryOnPermissionsError()
        {
            var uploadsWithErrors = _manualUploadDatabase.GetAll(DateTimeOffset.MinValue, transferStatus: TransferStatus.Errored,
                transferError: TransferError.NeedsPhotoLibraryPermissions);
            foreach (var upload in uploadsWithErrors)
            {
                var scheduleRecord = _schedulesManager.GetScheduleRecordById(upload.ScheduleId);
                if (scheduleRecord != null)
                {
                    RequestScan(new BackupScanRequest(scheduleRecord, BackupScanType.QuickScan));
                }
            }
        }

        /// <summary>
        /// The timer is disposed first so no periodic requests arrive while the base worker stops;
        /// watchers are unsubscribed afterwards, and the result is always true.
        /// </summary>
        public async override Task<bool> Stop()
        {
            _periodicScanCheckTimer?.Dispose();
            _periodicScanCheckTimer = null;

            await base.Stop().ConfigureAwait(false);
            UnsubscribeWatchers();
            return true;
        }

        protected async override Task RunLoop(CancellationToken cancellationToken)
        {
            // Registering the signal on cancellation wakes a loop blocked in WaitOne, so it sees
            // cancellation at once instead of after PollInterval.
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (!HasRequestsToTrigger())
                    {
                        // Waiting with a timeout is needed because a request can become due by
                        // time alone, with no enqueue to signal the event.
                        _event.WaitOne(PollInterval);
                        continue;
                    }

                    await RunLoopTask(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Only the head of the queue is examined: a quick scan is due once the clock reaches its
        /// DequeueDate, a deep scan also needs non-business hours, and an empty head (null) falls
        /// to the default and yields false. A request behind a head that is not yet due waits with
        /// it.
        /// </summary>
        private bool HasRequestsToTrigger()
        {
            lock (_scanRequests)
            {
                var nextRequest = _scanRequests.Peek();

                switch (nextRequest?.BackupScanType)
                {
                    case BackupScanType.QuickScan:
                        return _clock.Now >= nextRequest.DequeueDate;
                    case BackupScanType.DeepScan:
                        return _clock.IsNonBusinessHours() && _clock.Now >= nextRequest.DequeueDate;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Process a request from the queue and performs the specified backup scan.
        /// </summary>
        private async Task RunLoopTask(CancellationToken cancellationToken = default)
        {
            // Flags feed the ScheduleStoppedEvent sent in the finally block, which runs even when
            // the queue was empty and the method returns early.
            var errored = false;
            var canceled = false;

            try
            {
                lock (_scanRequests)
                {
                    // The head is taken under the lock, so a RequestScan running at the same time
                    // cannot enqueue mid-dequeue.
                    if (!_scanRequests.TryDequeue(out _currentRequest))
                    {
                        return;
                    }
                }

                _currentRequest.ScanRequestState = ScanRequestState.Dequeued;
                _eventService.Publish(new ScheduleBackupRequestQueueEvent { ScanRequest = _currentRequest });

                await RunScan(_currentRequest, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                canceled = true;
            }
            catch (Exception e)
            {
                // Any other failure, including an unhandled scan type from RunScan, is passed to
                // UnhandledException and the loop carries on with the next request.
                errored = true;
                UnhandledException(e);
            }
            finally
            {
                _currentRequest = null;
                _eventService.Publish(new ScheduleStoppedEvent
                {
                    ErrorOccured = errored,
                    Canceled = canceled
                });
            }
        }

        /// <summary>
        /// Checks that a schedule can be scanned, records the outcome on it and returns it. It is
        /// run at enqueue time from RequestScan and again at run time from RunScan, because the
        /// drive, destination or folder may change while the request waits.
        /// </summary>
        private async Task<ScheduleError> ProcessScanRequest(BackupScanRequest request)
        {
            var scanType = request.BackupScanType.ToString();
            Logger.Debug($"Enqueue/Dequeue Processing Backup: {request.Record} | ScanType: {scanType}");

            // Check if an external drive has a new filepath
            bool externalDriveMissing = false;
            if (!string.IsNullOrEmpty(request.Record.DriveIdentifier))
            {
                var newDetails = _externalDriveService.HasExternalDriveChanged(request.Record.DriveIdentifier, request.Record.LocalPath);
                // Item2 flags that the drive moved, and then the schedule's stored path is updated
                // to Item1. A null Item1, or no result at all, since the null-conditional then
                // yields null, counts as the drive missing.
                if (newDetails?.Item2 == true)
                {
                    _schedulesManager.UpdateExternalDrivePath(request.Record, newDetails.Item1);
                }
                externalDriveMissing = newDetails?.Item1 == null;
            }

            // Map the destination path to the node id only once if it wasn't cached on creation
            if (string.IsNullOrEmpty(request.Record.DestinationNodeId))
            {
                await request.Record.LoadDestinationNode(_backupPathMapper).ConfigureAwait(false);
            }

            // Errors are checked in priority order: missing drive, then a destination that is
            // empty or deleted, then a missing local folder. Once one check fails, the checks
            // after it are skipped, so a schedule with no destination never reaches the node
            // lookup.
            var errorCode = ScheduleError.None;
            if (externalDriveMissing)
            {
                errorCode = ScheduleError.ExternalDriveMissing;
            }
            else if (string.IsNullOrEmpty(request.Record.DestinationNodeId)
                     || await _nodeService.IsNodeDeleted(request.Record.DestinationNodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false))
            {
                errorCode = ScheduleError.DestinationNodeNotAvailable;
            }
            else if (!_fileSystem.Exists(request.Record.LocalPath))
            {
                errorCode = ScheduleError.LocalFolderNotFound;
            }

            switch (errorCode)
            {
                case ScheduleError.None:
                    break;
                case ScheduleError.LocalFolderNotFound:
                case ScheduleError.DestinationNodeNotAvailable:
                case ScheduleError.NeedsPhotoLibraryPermissions:
                case ScheduleError.ExternalDriveMissing:
                    Logger.Debug($"{scanType} Failed ProcessScanRequest: {request.Record}");
                    // On any failure the folder stops being watched, and the uploader is
                    // interrupted while the schedule's pending uploads are suspended, so no
                    // uploads continue for a schedule that cannot be scanned.
                    _backupWatcherService.RemoveFileSystemWatcherForPath(request.Record.LocalPath);
                    await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.SystemPaused, () =>
                    {
                        _manualUploadDatabase.SuspendUploadsForSchedule(request.Record.ScheduleId);
                    }).ConfigureAwait(false);
                    break;
            }

            // Saved with ScheduleError.None too, so a success is recorded on the schedule as well
            // as a failure.
            _schedulesManager.SaveScheduleRecord(request.Record, errorCode);
            return errorCode;
        }

        /// <summary>
        /// Runs one dequeued request: validates it again, resumes watching, optionally unpauses and
        /// retries uploads, stamps the scan time, runs the scan, and saves the schedule unless the
        /// scan was cancelled.
        /// </summary>
        private async Task RunScan(BackupScanRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Captured before validation and scanning, so the stored scan time marks when this run
            // began, not when it ended.
            var now = _clock.Now;
            var scanType = request.BackupScanType.ToString();
            Logger.Debug($"PreScanning Backup: {request.Record} | ScanType: {scanType}");
            // A token cancelled by an earlier run is reset first, otherwise this scan would see
            // itself as cancelled from the start.
            if (request.Record.Token.IsCancellationRequested)
            {
                request.Record.ResetCancellation();
            }

            var errorCode = await ProcessScanRequest(request);
            if (errorCode != ScheduleError.None)
            {
                return;
            }

            // If we've successfully processed the scan request, then save the scan timestamp
            var mutableRecord = (IMutableScheduleRecord) request.Record;
            _backupWatcherService.AddFileSystemWatcherForPath(request.Record.LocalPath);

            // A forced scan, such as one for a drive that was just plugged back in, unpauses the
            // schedule, resumes its suspended uploads and retries the ones that failed.
            if (request.ForceScan)
            {
                if (mutableRecord.IsPaused)
                {
                    mutableRecord.IsPaused = false;
                    _schedulesManager.UpdateSchedulePauseState(mutableRecord, false);
                }

                _manualUploadDatabase.ResumeUploadsForSchedule(request.Record.ScheduleId);
                _manualUploadService.RetryErrored(request.Record.ScheduleId);
            }

            switch (request.BackupScanType)
            {
                case BackupScanType.QuickScan:
                    mutableRecord.LastScanTime = now;

                    // Calculate the next upload time for this enqueued scan from the GUI, since the deferred upload logic will get it wrong in some cases otherwise.
                    DateTimeOffset? fromTime = null;
                    if (request.DeferUploads)
                    {
                        fromTime = _manualUploadDatabase.GetUploadTimeForDeferredUploads(request.Record.ScheduleId);
                        // A stored time earlier than now is replaced by the schedule's next upload
                        // time after now. If nothing is stored, the comparison with null is false
                        // and fromTime stays null.
                        if (fromTime < now)
                        {
                            fromTime = request.Record.GetNextUploadTime(now);
                        }
                    }

                    await _enumerationService.QuickScan(request.Record, fromTime).ConfigureAwait(false);
                    break;
                case BackupScanType.DeepScan:
                    mutableRecord.LastDeepScanTime = now;
                    await _enumerationService.DeepScan(request.Record).ConfigureAwait(false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unhandled ScanType: {scanType}");
            }

            // After a cancelled scan the record is not saved, so the new scan time is kept only on
            // the in-memory record and the schedule is scanned again on a later check.
            if (request.Record.Token.IsCancellationRequested)
            {
                Logger.Debug($"{scanType} Cancelled: {request.Record}");
            }
            else
            {
                _schedulesManager.SaveScheduleRecord(mutableRecord, ScheduleError.None);
                Logger.Debug($"{scanType} Complete: {request.Record}");
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the wake event, the periodic timer, the hardware watcher and the two backup
        /// watcher subscriptions when called with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _event?.Dispose();
                _periodicScanCheckTimer?.Dispose();
                _hardwareChangeWatcher?.Dispose();
                _backupWatcherServiceSubscription?.Dispose();
                _backupWatcherServiceErrorSubscription?.Dispose();
            }
        }
    }
}

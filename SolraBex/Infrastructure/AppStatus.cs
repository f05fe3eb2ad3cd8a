/*
 * Gathers the app's state into one object and republishes that object through Changed whenever
 * something relevant happens. The state covers sign-in, sync, backup enumeration, transfer
 * activity, error totals, network and service availability, and unread notifications. The
 * constructor stores its dependencies and then calls WireObservables, which subscribes to transfer
 * events, cloud drive events, network and service detectors, and a five-second timer. Some
 * subscriptions first call UpdateStatus to refresh the cached sync flag, folder status, error
 * total and transferring flag; the rest only publish. UpdateStatus is guarded by the _updateLock
 * flag, so an overlapping call is dropped rather than queued. Disposing ends every subscription
 * through the single composite held in _scope.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.StartupTasks;
using ReactiveUI;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Most getters read live from the Mutable holders or detectors on each access, while
    /// IsSyncEnabled, IsTransferring, TotalErroredCount and the folder status are snapshots that
    /// change only when UpdateStatus runs.
    /// </summary>
    public class AppStatus : ReactiveLiteObject, IAppStatus
    {
        /// <summary>
        /// Each Mutable holder is read through TryInvoke, and every read in this class handles a
        /// null result as "not available yet" instead of failing.
        /// </summary>
        private readonly Mutable<ICustomerInfo> _customerInfo;
        private readonly Mutable<IAccountInfo> _accountInfo;
        private readonly IObservable<ICloudDriveEvent> _cloudDriveEvents;
        private readonly Mutable<IAppSyncFolder> _appSyncFolder;
        /// <summary>
        /// Exposed as Changed; subscriptions call OnNext from task pool threads, so subscribers can
        /// receive notifications on different threads.
        /// </summary>
        private readonly Subject<IAppStatus> _changedSubject;
        private readonly INetworkDetector _network;
        private readonly IServiceDetector _serviceDetector;
        private readonly Mutable<ISyncEngine> _syncEngine;
        private readonly Mutable<IEnumerationService> _enumerationService;
        private readonly IObservable<ITransferEvent> _transferEvents;
        private readonly ISchedulers _schedulers;
        private readonly ILogger _logger;
        private readonly TickTockTimer _timer;
        private readonly Mutable<IGlobalBackupTransferState> _backupTransferStateMutable;
        private readonly Mutable<IGlobalDownloadTransferState> _downloadTransferStateMutable;
        private readonly Mutable<IGlobalSyncTransferState> _syncTransferStateMutable;

        /// <summary>
        /// Passed by ref to Interlock: UpdateStatus takes it with TryLock and releases it in
        /// finally, and the event pipelines test IsLocked to skip or wait.
        /// </summary>
        private long _updateLock;
        /// <summary>
        /// Set once by the get-changes-completed subscription; from then on IsColdBooting is false
        /// whatever the boot flag says.
        /// </summary>
        private bool _firstGetChangesCompleted;
        /// <summary>
        /// Latch used by IsCustomerSignedIn; once true it is never reset.
        /// </summary>
        private bool _customerSignedIn;
        private bool _syncEnabled;

        /// <summary>
        /// Holds the CompositeDisposable built in WireObservables; disposing it ends every
        /// subscription and the timer registration.
        /// </summary>
        private IDisposable _scope; // should not be readonly, initialized in constructor by calling method
        /// <summary>
        /// Starts at None, which orders below Synced, but IsSyncing ignores it until IsSyncEnabled
        /// has been set by an update.
        /// </summary>
        private SyncStatus _syncFolderStatus;

        public AppStatus(IWorkersStateMachine wsm, INetworkDetector network, IServiceDetector serviceDetector,
            Mutable<ISyncEngine> syncEngine, Mutable<ICustomerInfo> customerInfo, Mutable<IAppSyncFolder> appSyncFolder,
            Mutable<IAccountInfo> accountInfo, Mutable<IEnumerationService> enumerationService,
            IObservable<ICloudDriveEvent> cloudDriveEvents, IObservable<ITransferEvent> transferEvents,
            ISchedulers schedulers, ILogger logger, TickTockTimer timer, 
            Mutable<IGlobalBackupTransferState> backupTransferStateMutable,
            Mutable<IGlobalDownloadTransferState> downloadTransferStateMutable,
            Mutable<IGlobalSyncTransferState> syncTransferStateMutable)
        {
            // Every dependency is required, so later code uses these references without checks;
            // only the values inside the Mutable holders are null-checked.
            if (wsm == null) throw new ArgumentNullException(nameof(wsm), "[NullGuard] wsm is null.");
            if (network == null) throw new ArgumentNullException(nameof(network), "[NullGuard] network is null.");
            if (serviceDetector == null) throw new ArgumentNullException(nameof(serviceDetector), "[NullGuard] serviceDetector is null.");
            if (syncEngine == null) throw new ArgumentNullException(nameof(syncEngine), "[NullGuard] syncEngine is null.");
            if (customerInfo == null) throw new ArgumentNullException(nameof(customerInfo), "[NullGuard] customerInfo is null.");
            if (appSyncFolder == null) throw new ArgumentNullException(nameof(appSyncFolder), "[NullGuard] appSyncFolder is null.");
            if (accountInfo == null) throw new ArgumentNullException(nameof(accountInfo), "[NullGuard] accountInfo is null.");
            if (enumerationService == null) throw new ArgumentNullException(nameof(enumerationService), "[NullGuard] enumerationService is null.");
            if (cloudDriveEvents == null) throw new ArgumentNullException(nameof(cloudDriveEvents), "[NullGuard] cloudDriveEvents is null.");
            if (transferEvents == null) throw new ArgumentNullException(nameof(transferEvents), "[NullGuard] transferEvents is null.");
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers), "[NullGuard] schedulers is null.");
            if (logger == null) throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            if (timer == null) throw new ArgumentNullException(nameof(timer), "[NullGuard] timer is null.");
            if (backupTransferStateMutable == null) throw new ArgumentNullException(nameof(backupTransferStateMutable), "[NullGuard] backupTransferStateMutable is null.");
            if (downloadTransferStateMutable == null) throw new ArgumentNullException(nameof(downloadTransferStateMutable), "[NullGuard] downloadTransferStateMutable is null.");
            if (syncTransferStateMutable == null) throw new ArgumentNullException(nameof(syncTransferStateMutable), "[NullGuard] syncTransferStateMutable is null.");

            WorkersStateMachine = wsm;
            _network = network;
            _serviceDetector = serviceDetector;
            _syncEngine = syncEngine;
            _customerInfo = customerInfo;
            _appSyncFolder = appSyncFolder;
            _accountInfo = accountInfo;
            _cloudDriveEvents = cloudDriveEvents;
            _transferEvents = transferEvents;
            _schedulers = schedulers;
            _logger = logger;
            _timer = timer;
            _enumerationService = enumerationService;
            _backupTransferStateMutable = backupTransferStateMutable;
            _downloadTransferStateMutable = downloadTransferStateMutable;
            _syncTransferStateMutable = syncTransferStateMutable;

            // Must be created before WireObservables, because the subscriptions call OnNext on it.
            _changedSubject = new Subject<IAppStatus>();
            _firstGetChangesCompleted = false;
            _customerSignedIn = false;
            _syncFolderStatus = SyncStatus.None;

            // Called last, after every field is assigned, because subscriptions observe on the
            // task pool and may read these fields as soon as they are made.
            WireObservables();
        }

        public IObservable<IAppStatus> Changed => _changedSubject;

        public bool IsCustomerOverQuota
        {
            get
            {
                var accountInfo = _accountInfo.TryInvoke();
                return accountInfo == null || accountInfo.IsOverQuota; // If we can't establish we're not over quota, assume we are to be safe
            }
        }

        public bool IsSyncing
        {
            get
            {
                // Before the first update sets the flag, or when the app mode lacks sync, this
                // returns false, so the initial None status never reports syncing.
                if (!_syncEnabled)
                {
                    return false;
                }

                // A live engine that reports syncing wins even when the cached folder status
                // already says Synced.
                var syncEngine = _syncEngine.TryInvoke();
                if (syncEngine != null && syncEngine.IsSyncing)
                {
                    return true;
                }

                // Any folder status that orders below Synced, including the initial None, counts
                // as syncing. The status is refreshed only in UpdateStatus while sync is enabled,
                // so it can lag behind the folder.
                return _syncFolderStatus < SyncStatus.Synced;
            }
        }

        public bool IsBackupEnumerating
        {
            get
            {
                var enumerationService = _enumerationService.TryInvoke();
                // Either scheduled or manual-upload enumeration counts; with no service available
                // yet the result is false.
                return enumerationService != null && (enumerationService.IsAnyScheduleEnumerating || enumerationService.IsManualUploadsEnumerating);
            }
        }
        /// <summary>
        /// Sum of failed counts across backup, download and sync, recomputed only by UpdateStatus.
        /// </summary>
        public int TotalErroredCount { get; private set; }

        public bool IsNetworkAvailable => _network.IsAvailable;
        public bool IsServiceAvailable => _serviceDetector.IsAvailable;
        /// <summary>
        /// Before the first get-changes completion this follows BootPerformanceTasks.ColdBoot, with
        /// an unset value treated as false.
        /// </summary>
        public bool IsColdBooting => _firstGetChangesCompleted ? false : BootPerformanceTasks.ColdBoot ?? false;

        /// <summary>
        /// Snapshot set by UpdateStatus; it can stay true until a later update clears it.
        /// </summary>
        public bool IsTransferring { get; private set; }
        /// <summary>
        /// Mirrors the Unread flag of the latest PopupNotificationEvent.
        /// </summary>
        public bool HasUnreadNotifications { get; private set; }
        public IWorkersStateMachine WorkersStateMachine { get; }

        public bool IsSyncEnabled
        {
            get { return _syncEnabled; }
            // RaiseAndSetIfChanged raises a property change notification only when the value
            // actually differs.
            private set { this.RaiseAndSetIfChanged(ref _syncEnabled, value); }
        }

        public bool IsCustomerSignedIn
        {
            get
            {
                // Once customer info has been seen, later calls skip TryInvoke and stay true even
                // if the holder later returns null.
                if (!_customerSignedIn)
                {
                    _customerSignedIn = _customerInfo.TryInvoke() != null;
                }

                return _customerSignedIn;
            }
        }

        public void UpdateStatus()
        {
            if (!Interlock.TryLock(ref _updateLock)) // Updates are queued continuously at times, so discard updates when another is being processed
            {
                return;
            }

            try
            {
                // Re-read from the app mode on every update, so a mode change is picked up on the
                // next event.
                IsSyncEnabled = StartupExtensions.AppMode.HasFlag(AppMode.Sync);
                if (IsSyncEnabled)
                {
                    var appSyncFolder = _appSyncFolder.TryInvoke();
                    // When the folder is not available, the previous status is kept.
                    if (appSyncFolder != null)
                    {
                        _syncFolderStatus = appSyncFolder.Status;
                    }
                }

                var backupStats = _backupTransferStateMutable.TryInvoke()?.Stats;
                var downloadStats = _downloadTransferStateMutable.TryInvoke()?.Stats;
                var syncStats = _syncTransferStateMutable.TryInvoke()?.Stats;
                // The failed counts of backup, download and sync are summed; a stats object that
                // is not available counts as zero.
                TotalErroredCount = (backupStats?.FailedCount ?? default(int)) + (downloadStats?.FailedCount ?? default(int)) + (syncStats?.FailedCount ?? default(int));

                // Sync, download and backup are checked in that order, and the first with queued
                // plus in-progress above zero sets IsTransferring and returns. The return still
                // runs the finally that releases the lock. Example: sync 0 queued and 0 in
                // progress, download 2 queued gives true without reading backup.
                var progressCount = syncStats?.InProgressCount ?? 0;
                if ((syncStats?.QueuedCount ?? 0) + progressCount > 0)
                {
                    IsTransferring = true;
                    return;
                }

                progressCount = downloadStats?.InProgressCount ?? 0;
                if ((downloadStats?.QueuedCount ?? 0) + progressCount > 0)
                {
                    IsTransferring = true;
                    return;
                }

                progressCount = backupStats?.InProgressCount ?? 0;
                // Backup also counts suspended items, so a backup with only 3 suspended and
                // nothing queued or in progress still reports transferring.
                if ((backupStats?.QueuedCount ?? 0) + progressCount + (backupStats?.SuspendedCount ?? 0) > 0)
                {
                    IsTransferring = true;
                    return;
                }

                // Reached only when every available stats object has zero pending work, or none is
                // available.
                IsTransferring = false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occured while updating status.");
                // The error is logged and rethrown, and finally still releases the lock so a later
                // update can run.
                throw;
            }
            finally
            {
                Interlock.Unlock(ref _updateLock);
            }
        }

        [SuppressMessage("ReSharper", "RemoveToList.1")]
        public void WireObservables()
        {
            // Collects every subscription so Dispose can end them together.
            var cd = new CompositeDisposable();

            // Sampled transfer events and root-folder-status or transfer-started events are merged
            // into one trigger stream, and each surviving trigger refreshes the snapshot and then
            // publishes.
            _transferEvents
                .OfType<ITransferEvent>()
                .Sample(TimeSpan.FromSeconds(1)) // Transfer events can occur multiple times a second, so at most we want an event out 
                // once each second, taking the last. This is only used for the global transfer stats progress update.
                .ToUnit()
                .Merge(_cloudDriveEvents.Where(x => x is RootFolderStatusEvent || x is TransferStartedEvent).ToUnit())
                .Where(_ => !Interlock.IsLocked(ref _updateLock)) // Updates are queued continuously at times, so discard updates when another is being processed
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(_ =>
                {
                    // UpdateStatus runs before OnNext so subscribers read the fresh snapshot; if
                    // UpdateStatus throws, OnNext is not reached.
                    UpdateStatus();
                    _changedSubject.OnNext(this);
                })
                .WithScope(cd);

            // Milliseconds, because it is passed to Task.Delay as an int.
            const int refreshClearDelay = 1000;
            // On stop or cancel, a final refresh is forced so IsTransferring can fall back to
            // false. The refresh waits until no other update holds the lock, because UpdateStatus
            // would otherwise drop it through TryLock.
            _cloudDriveEvents
                .Where(x => x is TransferStoppedEvent || x is TransferCanceledEvent)
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(async _ =>
                {
                    // When the last snapshot already says not transferring, there is nothing to
                    // clear.
                    if (!IsTransferring)
                    {
                        return;
                    }

                    await Task.Delay(refreshClearDelay).ConfigureAwait(false); // UI performance can get affected if too many updates are in the pipeline all the time (usually because of enumeration or offline transfers), so sleep to flush extra updates that may be stuck here
                    while (Interlock.IsLocked(ref _updateLock))
                    {
                        await Task.Delay(refreshClearDelay).ConfigureAwait(false); // Wait until other updates are processing
                    }

                    UpdateStatus();
                    _changedSubject.OnNext(this);
                })
                .WithScope(cd);

            // Network changes only publish; IsNetworkAvailable reads the detector live, so no
            // update is needed.
            _network.ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(args =>
                {
                    _changedSubject.OnNext(this);
                })
                .WithScope(cd);

            // Same as the network case: IsServiceAvailable reads live.
            _serviceDetector.ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(args =>
                {
                    _changedSubject.OnNext(this);
                })
                .WithScope(cd);

            // Sync start and stop only publish; IsSyncing reads the engine live.
            _cloudDriveEvents
                .Where(x => x is SyncStartEvent || x is SyncStoppedEvent)
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(_ =>
                {
                    _changedSubject.OnNext(this);
                })
                .WithScope(cd);

            // Report account changes on completion
            _cloudDriveEvents.OfType<AccountStateEvent>()
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(_ =>
                {
                    _changedSubject.OnNext(this);
                })
                .WithScope(cd);

            _cloudDriveEvents.OfType<CloudDriveGetChangesStartCompletedEvent>()
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(_ =>
                {
                    // Set before publishing so subscribers already see IsColdBooting as false.
                    _firstGetChangesCompleted = true;
                    _changedSubject.OnNext(this);
                })
                .WithScope(cd);

            _cloudDriveEvents.OfType<PopupNotificationEvent>()
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(pne =>
                {
                    // Stored before OnNext so subscribers read the new value.
                    HasUnreadNotifications = pne.Unread;
                    _changedSubject.OnNext(this);
                })
                .WithScope(cd);

            // A heartbeat every five seconds republishes even without events, giving subscribers a
            // chance to re-read live getters such as IsBackupEnumerating and IsCustomerOverQuota.
            _timer.TickEvery(() => TimeSpan.FromSeconds(5), tick =>
            {
                _changedSubject.OnNext(this);
            }).WithScope(cd);

            // Assigned only after every subscription is attached to the composite.
            _scope = cd;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The constructor always runs WireObservables, so _scope is set by the time
                // Dispose can run.
                _scope.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

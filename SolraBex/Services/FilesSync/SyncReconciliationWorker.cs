/*
 * Runs as a background worker that reconciles the local sync folder with two databases: one of
 * cloud nodes and one of sync records. Start registers timers that queue cloud scans and
 * whole-folder scans into a shared request list guarded by its own lock, and each request wakes an
 * AutoResetEvent; a new request that matches a pending one is merged by ORing its flags. A cloud
 * scan publishes modified nodes through NodesChanged. A folder scan walks the local tree, compares
 * each entry with its sync record and passes both sets through a fixed chain of stages that
 * publish PathChange values and drop what they handled. Deletions are held back until subfolders
 * are scanned, so a move found deeper cancels the matching deletion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public partial class SyncReconciliationWorker : RunLoopWorker, ICloudDriveScannerService, IDisposable, IFolderScannerService
    {
        private readonly IAppSettings _appSettings;
        private readonly IAppSyncFolder _syncFolder;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly INodeService _nodeService;
        private readonly ICloudDriveChangesService _cloudChangesService;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ILogger _logger;
        /// <summary>
        /// Carries batches of nodes to NodesChanged subscribers. ScanNode, PublishImmediateChildren
        /// and ScanCloud are the only producers.
        /// </summary>
        private readonly SubjectLite<List<Node>> _nodesChangedSubject;
        private readonly TickTockTimer _timer;
        /// <summary>
        /// Holds the CompositeDisposable built in Start, so Stop and Dispose tear down all timers
        /// and the sampled event subscription in one call.
        /// </summary>
        private IDisposable _subscription;
        /// <summary>
        /// Backs the Changed property and is disposed in Dispose.
        /// </summary>
        private readonly Subject<PathChange> _changedSubject;
        private readonly IFilesSyncMetadata _metadata;
        private readonly ISelectiveSyncService _selectiveSync;
        /// <summary>
        /// Created signalled, so the first wait on it returns at once. Both RequestScan overloads
        /// set it even when the new request was merged into an existing one.
        /// </summary>
        private readonly AutoResetEvent _event;
        private readonly IObservable<ITransferEvent> _events;
        /// <summary>
        /// Pending scan requests. Every access locks on the list itself, and the cloud overload of
        /// RequestScan keeps at most one CloudScanRequest in it.
        /// </summary>
        private readonly List<ISyncReconciliationRequest> _requests;
        private readonly IAppStatus _appStatus;
        private readonly ICustomerSettings _customerSettings;
        private readonly IFileSystem _fileSystem;

        public System.IObservable<System.Collections.Generic.List<Amazon.CloudDrive.Services.CloudDrive.Model.Node>>
            NodesChanged
        {
            get { return _nodesChangedSubject; }
        }

        /// <summary>
        /// Publishes the node when the live node and the sync database's copy disagree, so
        /// subscribers can reconcile that single node.
        /// </summary>
        public void ScanNode(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), $"[NullGuard] {nameof(nodeId)} is null.");
            Node node;
            // The boolean result is ignored, and the null-conditional access below allows for node
            // being null when the lookup finds nothing.
            _nodeService.TryGetNode(nodeId, out node);
            Node databaseNode = _filesSyncDatabase.GetNodeByNodeId(nodeId);
            // && binds tighter than ||, so this reads as "available with no database row" or "node
            // != databaseNode", using whatever equality Node defines. Example: an AVAILABLE node
            // with no row publishes; both null publishes nothing; a null node with a row publishes
            // a list holding a null entry.
            if (node?.Status == "AVAILABLE" && databaseNode == null || node != databaseNode)
            {
                _nodesChangedSubject.OnNext(new List<Node> {node});
            }
        }

        /// <summary>
        /// Registers three timers and one sampled event subscription into one scope, then starts
        /// the base run loop.
        /// </summary>
        public override Task<bool> Start()
        {
            var scope = new CompositeDisposable();
            // Periodic cloud rescan: each tick goes through OnTick and queues or merges a
            // CloudScanRequest with default flags.
            _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.CloudDriveScannerRescanIntervalInSeconds),
                    OnTick, UnhandledException)
                .WithScope(scope);
            // Adds the periodic full folder scan of the sync root to the same scope.
            ScheduleIntervalBasedFolderScan(scope);
            // Unlike the other timers, this interval comes from the static AppSettings member
            // rather than the injected _appSettings instance.
            _timer.TickEvery(() => TimeSpan.FromSeconds(AppSettings.FolderStatusUpdateIntervalInSeconds),
                    OnTimerUpdateRootFolderStatus, UnhandledException).WithScope(scope);
            // Sample passes on at most the latest sync status event per 3-second window, so bursts
            // of transfer events cause one root folder status update, not one per event.
            _events.OfType<SyncStatusEvent>().Sample(TimeSpan.FromSeconds(3d))
                .Subscribe(OnSyncStatusEventUpdateRootFolderStatus).WithScope(scope);

            // Kept only after every registration has succeeded, so Stop and Dispose release all of
            // them together.
            _subscription = scope;

            return base.Start() ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncReconciliationWorker::Start()' is null.");
        }

        /// <summary>
        /// Queues one cloud scan or widens the pending one. Flags are ORed, never cleared. Example:
        /// a pending request with ForceGetChanges false and CheckForNewFolders true, called with
        /// (true, false), becomes (true, true).
        /// </summary>
        public void RequestScan(bool getChangesFirst = false, bool checkForNewFolders = true)
        {
            try
            {
                lock (_requests)
                {
                    // Only one CloudScanRequest is ever queued. A second call while one is pending
                    // updates it in place instead of adding another.
                    if (!_requests.Any(x => x is CloudScanRequest))
                    {
                        _requests.Add(new CloudScanRequest
                        {
                            ForceGetChanges = getChangesFirst,
                            CheckForNewFolders = checkForNewFolders
                        });
                        return;
                    }

                    var request = _requests.First(x => x is CloudScanRequest) as CloudScanRequest;
                    var index = _requests.IndexOf(request);
                    request.ForceGetChanges |= getChangesFirst;
                    request.CheckForNewFolders |= checkForNewFolders;
                    _requests[index] = request;
                }
            }
            finally
            {
                // Runs in finally so the worker wakes even if the lock body throws; merged
                // requests also wake it.
                _event.Set();
            }
        }

        /// <summary>
        /// Publishes every child of the node whose status is "AVAILABLE", as read from the cloud
        /// database. An empty list is still published.
        /// </summary>
        public void PublishImmediateChildren(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), $"[NullGuard] {nameof(nodeId)} is null.");
            var children = _cloudDriveDatabase.GetChildNodes(nodeId, null, "AVAILABLE");
            _nodesChangedSubject.OnNext(children);
        }

        /// <summary>
        /// The tick time is ignored; each tick simply queues or widens the single cloud scan
        /// request.
        /// </summary>
        private void OnTick(DateTimeOffset obj)
        {
            RequestScan();
        }

        /// <summary>
        /// Optionally pulls the latest cloud changes, then asks the sync database for modified
        /// nodes and publishes them as one batch.
        /// </summary>
        private async Task ScanCloud(CloudScanRequest request, CancellationToken cancellationToken)
        {
            _logger.Information("starting rescan of Amazon Drive for changes.");

            try
            {
                // The cancellation token only cuts short the wait. A cancelled wait throws
                // OperationCanceledException, which the catch below swallows, so the scan ends
                // without publishing.
                if (request.ForceGetChanges)
                    await _cloudChangesService.GetLatestChanges().WaitAsync(cancellationToken).ConfigureAwait(false);

                // CheckForNewFolders is passed straight through to the database query, which
                // returns the nodes to publish.
                var modifiedNodes =
                    _filesSyncDatabase.GetModifiedNodesAndPopulateNewDownloads(_cloudDriveDatabase,
                        request.CheckForNewFolders);
                // Published even when the list is empty.
                _nodesChangedSubject.OnNext(modifiedNodes);
    
            }
            catch (OperationCanceledException)
            {
                
            }
            catch (Exception ex)
            {
                // Any other failure is handed to the UnhandledException handler instead of
                // faulting the returned task.
                UnhandledException(ex);
            }
        }

        /// <summary>
        /// Every dependency is null-checked before any field is assigned, so a partly built worker
        /// never escapes the constructor.
        /// </summary>
        public SyncReconciliationWorker(IAppSettings appSettings, IAppSyncFolder syncFolder,
            TickTockTimer timer, ILogger logger, ICloudDriveDatabase cloudDriveDatabase,
            INodeService nodeService, ICloudDriveChangesService cloudChangesService,
            IFilesSyncDatabase filesSyncDatabase,
            IFilesSyncMetadata metadata,
            ISelectiveSyncService selectiveSync,
            IAppStatus appStatus,
            IObservable<ITransferEvent> events,
            ICustomerSettings customerSettings, IFileSystem fileSystem)
            : base(appSettings, timer, logger)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings), $"[NullGuard] {nameof(appSettings)} is null.");
            if (syncFolder == null) throw new ArgumentNullException(nameof(syncFolder), $"[NullGuard] {nameof(syncFolder)} is null.");
            if (timer == null) throw new ArgumentNullException(nameof(timer), $"[NullGuard] {nameof(timer)} is null.");
            if (logger == null) throw new ArgumentNullException(nameof(logger), $"[NullGuard] {nameof(logger)} is null.");
            if (cloudDriveDatabase == null) throw new ArgumentNullException(nameof(cloudDriveDatabase), $"[NullGuard] {nameof(cloudDriveDatabase)} is null.");
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService), $"[NullGuard] {nameof(nodeService)} is null.");
            if (cloudChangesService == null) throw new ArgumentNullException(nameof(cloudChangesService), $"[NullGuard] {nameof(cloudChangesService)} is null.");
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase), $"[NullGuard] {nameof(filesSyncDatabase)} is null.");
            if (metadata == null) throw new ArgumentNullException(nameof(metadata), $"[NullGuard] {nameof(metadata)} is null.");
            if (selectiveSync == null) throw new ArgumentNullException(nameof(selectiveSync), $"[NullGuard] {nameof(selectiveSync)} is null.");
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus), $"[NullGuard] {nameof(appStatus)} is null.");
            if (events == null) throw new ArgumentNullException(nameof(events), $"[NullGuard] {nameof(events)} is null.");
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings), $"[NullGuard] {nameof(customerSettings)} is null.");
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem), $"[NullGuard] {nameof(fileSystem)} is null.");

            _timer = timer;
            _appSettings = appSettings;
            _syncFolder = syncFolder;
            _logger = logger;
            _cloudDriveDatabase = cloudDriveDatabase;
            _nodeService = nodeService;
            _cloudChangesService = cloudChangesService;
            _filesSyncDatabase = filesSyncDatabase;
            _fileSystem = fileSystem;
            _nodesChangedSubject = new SubjectLite<List<Node>>();
            _metadata = metadata;
            _selectiveSync = selectiveSync;
            _events = events;
            _appStatus = appStatus;
            _customerSettings = customerSettings;
            _changedSubject = new Subject<PathChange>();
            _requests = new List<ISyncReconciliationRequest>();
            // Starts signalled so the first wait does not block.
            _event = new AutoResetEvent(true);
        }

        /// <summary>
        /// Read from the static AppSettings member each time the property is read.
        /// </summary>
        public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.SyncReconciliationPollIntervalInSeconds);

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.SyncReconciliation;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric
            => HealthMetrics.WorkerRestartedTooManyTimes.SyncReconciliation;

        /// <summary>
        /// Set from outside. It is the error handler passed to every timer registered in Start and
        /// is also called by ScanCloud.
        /// </summary>
        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// Rebuilds the root folder status when a sampled sync status event arrives. The exception
        /// is logged, then rethrown, so the caller of the handler still sees the failure.
        /// </summary>
        private void OnSyncStatusEventUpdateRootFolderStatus(SyncStatusEvent e)
        {
            try
            {
                _filesSyncDatabase.UpdateRootFolderStatus();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception occured while uploading root folder status");
                throw;
            }
        }

        /// <summary>
        /// Timer-driven counterpart of the handler above, with no local logging.
        /// </summary>
        private void OnTimerUpdateRootFolderStatus(DateTimeOffset dateTimeOffset)
        {
            _filesSyncDatabase.UpdateRootFolderStatus();
        }

        /// <summary>
        /// Uses FolderScannerRescanIntervalInSeconds from the injected settings and ties the
        /// timer's lifetime to the scope passed in from Start.
        /// </summary>
        private void ScheduleIntervalBasedFolderScan(CompositeDisposable scope)
        {
            _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.FolderScannerRescanIntervalInSeconds),
                    OnTimerScanRequested, UnhandledException)
                .WithScope(scope);
        }

        /// <summary>
        /// Builds a recursive change scan of the whole sync root. Deletions and not-selected
        /// entries are published. Ignored entries are still filtered out of later stages but not
        /// published. Pending records are excluded from the database query, because ScanFolder
        /// passes !PublishPending to GetAllByParentPath.
        /// </summary>
        private void OnTimerScanRequested(DateTimeOffset obj)
        {
            var request = new FolderScanRequest(_syncFolder.Path)
            {
                ScanSubFolders = true,
                FindChanges = true,
                IgnoredFileHealthCheck = true,
                PublishDeletions = true,
                PublishNotSelectedSynced = true,
                PublishNotSelectedUnsynced = true,
                PublishPending = false,
                PublishIgnored = false
            };
            RequestScan(request);
        }

        /// <summary>
        ///     Stops the worker asynchronously.
        /// </summary>
        /// <returns>
        ///     This returns true if the dependency was stopped successfully or have no effect if the dependency was already
        ///     stopped.
        /// </returns>
        public override async Task<bool> Stop()
        {
            // The base loop is stopped before the subscriptions are disposed. The method returns
            // true whatever state the worker was in.
            await base.Stop().ConfigureAwait(false);
            _subscription?.Dispose();
            return true;
        }

        /// <summary>
        /// Returns a cold observable, so each subscription runs a fresh ScanFolder for the request.
        /// Changes are pushed synchronously from the scan through obs.OnNext.
        /// </summary>
        public IObservable<PathChange> Scan(FolderScanRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request), $"[NullGuard] {nameof(request)} is null.");

            // GetBaseException unwraps the task's AggregateException, so observers get the inner
            // exception. Because the token is also passed to ContinueWith, a cancellation before
            // the continuation runs cancels it, and then neither OnError nor OnCompleted is
            // raised.
            Func<IObserver<PathChange>, Task> asyncObservable = obs => ScanFolder(obs.OnNext, request, cancellationToken)
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                        obs.OnError(t.Exception.GetBaseException());
                    else
                    {
                        obs.OnCompleted();
                    }
                }, cancellationToken);

            return Observable.Create(asyncObservable) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IObservable`1<Amazon.CloudDrive.Services.FilesSync.PathChange> Amazon.CloudDrive.Services.FilesSync.SyncReconciliationWorker::Scan(Amazon.CloudDrive.Services.FilesSync.Model.FolderScanRequest,System.Threading.CancellationToken)' is null.");
        }

        /// <summary>
        /// Compares one path and, as needed, its children and subfolders with the sync database,
        /// and reports each difference as a PathChange through changeCallBack. Without FindChanges
        /// it returns without doing anything.
        /// </summary>
        private async Task ScanFolder(Action<PathChange> changeCallBack, FolderScanRequest request, CancellationToken cancellationToken)
        {
            var queueSubFolders = false;
            List<string> subFoldersToScan;
            HashSet<PathChange> deletedChanges;
            List<string> modifiedNodeChanges;
            if (cancellationToken.IsCancellationRequested)
                return;
            if (request.FindChanges)
            {
                _logger.Information("starting rescan of folder {0} for changes.", request.Path);
                var folder = _fileSystem.GetPath(request.Path);
                // Paths of unknown type are skipped unless the reason is NotFound. A missing path
                // goes on, lands in neither local set below, and its record can then be reported
                // as deleted.
                if (folder.TargetType == TargetType.Unknown &&
                    folder.UnknownReason != TargetTypeUnknownReason.NotFound)
                    return;

                var localFiles = new HashSet<LocalFileSystemObject>();
                var localFolders = new HashSet<LocalFileSystemObject>();
                var databaseRecords = new HashSet<FilesSyncRecord>();

                // First, stat the folder
                switch (folder.TargetType)
                {
                    case TargetType.File:
                        localFiles.Add(folder);
                        break;
                    case TargetType.Folder:
                        localFolders.Add(folder);
                        break;
                }

                // Loads the record for the scanned path itself, so it joins the comparison set and
                // can be reused by HasFileOrFolderChanged.
                var file = _filesSyncDatabase.GetFileByLocalPath(request.Path);
                if (file != null) databaseRecords.Add(file);
                PathChange folderChange = null;
                FilesSyncRecord localRecord;
                // Checks the scanned path first. Any change other than Create (rename, move,
                // modify, conflict) is published and ends the scan for this path, so children are
                // not visited. A Create falls through so the new folder's contents are listed.
                if (HasFileOrFolderChanged(folder, file, out localRecord, out folderChange) &&
                    folderChange.ChangeType != ChangeType.Create)
                {
                    changeCallBack.Invoke(folderChange);
                    return;
                }

                // New means there is no record or the record was never synced. Example: no row for
                // the path gives isNew true, and every entry found below is then published as a
                // Create.
                var isNew = file?.LastSynced == null;
                // Children are listed only for folders, and then only when the request asks for it
                // or the folder is new.
                var shouldScanChildren = folder.TargetType == TargetType.Folder &&
                                         (request.ScanChildren || isNew);

                // Second, stat the entries in the local file system,
                if (shouldScanChildren)
                {
                    if (folder.TargetType == TargetType.Folder && folder.UnknownReason == TargetTypeUnknownReason.None)
                        try
                        {
                            // Lists the top level only; subfolders are reached through
                            // ScanSubFolders. Hidden entries are excluded according to the
                            // customer setting.
                            var localFileList = _fileSystem
                                .Enumerate(folder.Path, SearchOption.TopDirectoryOnly, true, true,
                                    _customerSettings.ExcludeHiddenFilesAndFolders).ToList();

                            localFiles.UnionWith(localFileList.Where(x => x.TargetType == TargetType.File));
                            localFolders.UnionWith(localFileList.Where(x => x.TargetType == TargetType.Folder));
                        }
                        catch (Exception ex) when (ex.IsFilePermissionOrIOException())
                        {
                            // Permission and IO failures abandon this folder without publishing
                            // anything for it. Other exceptions are not caught by this filter and
                            // propagate.
                            _logger.Error(ex, "Could not enumerate path " + folder.Path);
                            return;
                        }


                    // Third, collect the entries in the database and add them to temp lists

                    var childFiles =
                        _filesSyncDatabase.GetAllByParentPath(folder.Path, (!request.PublishPending));
                    // Unioned with any record already added for the scanned path, so the folder's
                    // own record is part of the comparison.
                    databaseRecords.UnionWith(childFiles);
                }
                // Hack to make folders publish first
                if (isNew)
                {
                    // For a new folder nothing is compared. Every local folder, then every local
                    // file, then every database record is published as a Create, so folders reach
                    // subscribers before their contents.
                    Action<IEnumerable<IFileSystemObject>> publish = @group =>
                    {
                        foreach (var f in @group)
                        {
                            changeCallBack.Invoke(new PathChange
                            {
                                ChangeType = ChangeType.Create,
                                Path = f.Path,
                                TargetType = f.TargetType
                            });
                        }
                    };
                    publish(localFolders);
                    publish(localFiles);
                    publish(databaseRecords);
                    localFiles.Clear();
                    databaseRecords.Clear();
                    // Recurses with the caller's callback, one subfolder at a time.
                    if (request.ScanSubFolders)
                    {
                        var folders = localFolders.Select(x => x.Path).ToList();
                        folders.AddRange(databaseRecords.Where(x => x.TargetType == TargetType.Folder)
                            .Select(x => x.LocalPath));
                        await ScanSubFolders(changeCallBack, request, folders, cancellationToken)
                            .ConfigureAwait(false);
                    }
                }
                else
                {
                    // We've now made the first list, we need to check whats moved between the two lists and remove it to discount it from deletion, addition or suchlike
                    queueSubFolders = true;
                    subFoldersToScan = new List<string>();
                    deletedChanges = new HashSet<PathChange>();
                    modifiedNodeChanges = new List<string>();
                    // Rules: a folder Create is queued for a subfolder scan while queueSubFolders
                    // is true, and that folder's own Create is published when the subfolder scan
                    // finds it new. A Delete is held. Any other change records its node id, clears
                    // held deletions with the same path or node id, and is published. Example: a
                    // file moved from /a/x into /a/b has a Delete held while /a is scanned; the
                    // Move found under /a/b cancels it, so only the Move is published.
                    Action<PathChange> changeCallbackOverride = c =>
                    {
                        if (c == null) return;
                        if (queueSubFolders && c.TargetType == TargetType.Folder && c.ChangeType == ChangeType.Create)
                        {
                            subFoldersToScan.Add(c.Path);
                            return;
                        }

                        if (c.ChangeType == ChangeType.Delete)
                        {
                            deletedChanges.Add(c);
                            return;
                        }

                        if (c.NodeId != null)
                            modifiedNodeChanges.Add(c.NodeId);

                        deletedChanges.RemoveWhere(x => x.Path == c.Path ||
                                                        x.NodeId != null && c.NodeId != null &&
                                                        x.NodeId == c.NodeId);
                        changeCallBack.Invoke(c);
                    };
                    // Folder stages run in a fixed order: ignored, not selected while synced, not
                    // selected while unsynced, modifications, additions, deletions. Each stage
                    // drops what it handled from both sets, so later stages see only leftovers.
                    // For example, a Move removes the old record so it is not also reported as
                    // deleted.
                    HandleIgnoredPaths(changeCallbackOverride, ref localFolders, ref databaseRecords,
                        TargetType.Folder, request.PublishIgnored);
                    HandleNotSelected(changeCallbackOverride, ref localFolders, ref databaseRecords,
                        CloudStatus.Synced,
                        TargetType.Folder, request.PublishNotSelectedSynced);
                    HandleNotSelected(changeCallbackOverride, ref localFolders, ref databaseRecords,
                        CloudStatus.Unsynced,
                        TargetType.Folder, request.PublishNotSelectedUnsynced);
                    PublishModifications(changeCallbackOverride, ref localFolders, ref databaseRecords,
                        TargetType.Folder, true);
                    PublishAdditions(changeCallbackOverride, ref localFolders, ref databaseRecords,
                        TargetType.Folder,
                        true);
                    HandleDeletedPaths(changeCallbackOverride, ref localFolders, ref databaseRecords,
                        TargetType.Folder,
                        request.PublishDeletions);
                    // Folders still left after every stage are unchanged existing folders. They
                    // are scanned along with the queued new ones.
                    subFoldersToScan.AddRange(localFolders.Select(x => x.Path));

                    // The same chain for files. Folder records left in databaseRecords are
                    // untouched, because each stage filters by target type.
                    HandleIgnoredPaths(changeCallbackOverride, ref localFiles, ref databaseRecords, TargetType.File,
                        request.PublishIgnored);
                    HandleNotSelected(changeCallbackOverride, ref localFiles, ref databaseRecords, CloudStatus.Synced,
                        TargetType.File, request.PublishNotSelectedSynced);
                    HandleNotSelected(changeCallbackOverride, ref localFiles, ref databaseRecords, CloudStatus.Unsynced,
                        TargetType.File, request.PublishNotSelectedUnsynced);
                    PublishModifications(changeCallbackOverride, ref localFiles, ref databaseRecords,
                        TargetType.File,
                        true);
                    PublishAdditions(changeCallbackOverride, ref localFiles, ref databaseRecords, TargetType.File, true);
                    HandleDeletedPaths(changeCallbackOverride, ref localFiles, ref databaseRecords, TargetType.File,
                        request.PublishDeletions);
                    localFolders.Clear();
                    localFiles.Clear();
                    databaseRecords.Clear();

                    // We've now chopped the list up and sent off the publish messages - its time to handle subfolders- picking off the ones since the operations above may have changed them
                    if (request.ScanSubFolders && subFoldersToScan.Count > 0)
                    {
                        queueSubFolders = false;
                        var subFolders = subFoldersToScan.ToList();
                        subFoldersToScan.Clear();
                        await ScanSubFolders(changeCallbackOverride, request, subFolders, cancellationToken)
                            .ConfigureAwait(false);
                    }

                    // Now, publish everything but the modifications at this point.
                    foreach (var c in deletedChanges)
                    {
                        if (c.NodeId == null || modifiedNodeChanges.All(x => x != c.NodeId))
                            changeCallBack.Invoke(c);
                    }

                    // Skipped while the app is cold booting, and run only when the request asks
                    // for it.
                    if (request.IgnoredFileHealthCheck && !_appStatus.IsColdBooting)
                    {
                        var cloudAlias = "clouddb";
                        var syncAlias = "syncdb";
                        // Compare the state of the ignored files vs the cloud one last time
                        BaseDatabase.Attach((BaseDatabase)_cloudDriveDatabase, (BaseDatabase)_filesSyncDatabase, cloudAlias, syncAlias,
                            conn => conn.Execute($@"with recursive selected_nodes (id, path, parent_path) as (
	                    select id, '', null from {cloudAlias}.nodes where isRoot = 1
	                    union all
	                    select n.id, '{PathEx.DirectorySeparatorString}' || trim(r.path || '{PathEx.DirectorySeparatorString}' || n.name, '{PathEx.DirectorySeparatorString}'), r.path
	                    from {cloudAlias}.node_parents p
		                    join selected_nodes r on p.node_parent_id = r.id
		                    join {cloudAlias}.nodes n on p.node_id = n.id
	                    where p.node_id not in (select e.node_id from excluded_folders e)
	                    order by 2)
                    update files set status = ? where id in (
                    select f.id from selected_nodes s
	                    join files f on s.id = f.node_id or f.local_path = ? || s.path
	                    where f.status = ?
                    union all
                    select f.id from files f 
	                    where (f.status = ? or f.status = ?)
	                    and f.id not in (select f.id from files f join selected_nodes s on s.id = f.node_id or f.local_path = ? || s.path))",
                                SyncStatus.Waiting, _syncFolder.Path, SyncStatus.Ignored, SyncStatus.Synced,
                                SyncStatus.Errored, _syncFolder.Path),
                            5, nameof(ScanFolder));
                    }
                }
            }
        }

        /// <summary>
        /// Additions are local paths with no record of the same target type at that path. Example:
        /// local {a, b} and records {a} publish a Create for b. With filter set, the added paths
        /// are removed from both sets.
        /// </summary>
        private void PublishAdditions(Action<PathChange> changeCallBack,
            ref HashSet<LocalFileSystemObject> paths, ref HashSet<FilesSyncRecord> databaseRecords,
            TargetType targetType, bool publish,
            bool filter = true)
        {
            // Nothing to do when the caller neither publishes nor filters.
            if (!filter && !publish)
                return;
            var localPaths = databaseRecords.Where(x => x.TargetType == targetType).Select(x => x.LocalPath);
            // Materialised so the filter below does not re-evaluate the query against the sets it
            // replaces.
            var addedPaths = paths.Select(x => x.Path).Except(localPaths).ToList(); // enumerate for the addition below
            if (publish)
            {
                foreach (var path in addedPaths)
                    changeCallBack.Invoke(new PathChange
                    {
                        ChangeType = ChangeType.Create,
                        Path = path,
                        TargetType = targetType
                    });
            }

            if (filter)
            {
                // The sets are replaced with new instances through ref, so the caller's variables
                // point at the filtered copies.
                paths = new HashSet<LocalFileSystemObject>(paths.Where(x => !addedPaths.Contains(x.Path)));
                databaseRecords =
                    new HashSet<FilesSyncRecord>(databaseRecords.Where(x => !addedPaths.Contains(x.LocalPath)));
            }
        }

        /// <summary>
        /// Deletions are records of the target type whose path is no longer among the remaining
        /// local paths. Example: records {a, c} and local {a} publish a Delete for c, carrying c's
        /// node id so ScanFolder can match it against later moves.
        /// </summary>
        private void HandleDeletedPaths(Action<PathChange> changeCallBack,
            ref HashSet<LocalFileSystemObject> paths, ref HashSet<FilesSyncRecord> databaseRecords,
            TargetType targetType, bool publish,
            bool filter = true)
        {
            if (!filter && !publish)
                return;
            var tempPaths = paths.Select(x => x.Path).ToList(); // needs to be enumerated
            var pathsToDelete = databaseRecords
                .Where(x => x.TargetType == targetType)
                .Where(x => !tempPaths.Contains(x.LocalPath)).ToList(); // enumerate because of below modifications

            if (publish)
            {
                foreach (var fileObject in pathsToDelete)
                {
                    changeCallBack.Invoke(new PathChange
                    {
                        ChangeType = ChangeType.Delete,
                        NodeId = fileObject.NodeId,
                        Path = fileObject.LocalPath,
                        TargetType = targetType
                    });
                }
            }

            var pathsDeleted = pathsToDelete.Select(x => x.LocalPath).ToList(); // enumerate for the modifications below
            if (filter)
            {
                paths = new HashSet<LocalFileSystemObject>(paths.Where(x => !pathsDeleted.Contains(x.Path)));
                // ExceptWith removes the exact record instances found above from databaseRecords.
                databaseRecords.ExceptWith(pathsToDelete);
            }
        }

        /// <summary>
        /// Ignored entries are records with Ignored status whose path still exists locally. They
        /// are published as Ignored only when asked, but always removed from both sets when
        /// filtering, so no later stage reports them as modified, added or deleted.
        /// </summary>
        private void HandleIgnoredPaths(Action<PathChange> changeCallBack,
            ref HashSet<LocalFileSystemObject> paths, ref HashSet<FilesSyncRecord> databaseRecords, TargetType targetType,
            bool publish,
            bool filter = true)
        {
            if (!filter && !publish)
                return;
            var tempPaths = paths.Select(x => x.Path).ToList(); // enumerate because of modifications below
            var pathsToIgnore = databaseRecords
                .Where(x => x.Status == SyncStatus.Ignored)
                .Where(x => x.TargetType == targetType)
                .Where(x =>
                    tempPaths.Contains(
                        x.LocalPath)).ToList(); // enumerate because of modifications below and the calls to publish
            if (publish)
            {
                foreach (var fileObject in pathsToIgnore)
                {
                    changeCallBack.Invoke(new PathChange
                    {
                        ChangeType = ChangeType.Ignored,
                        NodeId = fileObject.NodeId,
                        Path = fileObject.LocalPath,
                        TargetType = targetType
                    });
                }
            }

            var pathsIgnored = pathsToIgnore.Select(x => x.LocalPath).ToList(); // enumerate for the modifications below
            if (filter)
            {
                paths = new HashSet<LocalFileSystemObject>(paths.Where(x => !pathsIgnored.Contains(x.Path)));
                // Hide from someone else in the chain
                databaseRecords.ExceptWith(pathsToIgnore);
            }
        }

        /// <summary>
        /// Not-selected entries are records of the target type whose cloud status contains the
        /// given flag, whose path exists locally and that selective sync does not select.
        /// ScanFolder calls this once for Synced and once for Unsynced; a record removed by the
        /// first call is not seen by the second.
        /// </summary>
        private void HandleNotSelected(Action<PathChange> changeCallBack,
            ref HashSet<LocalFileSystemObject> paths, ref HashSet<FilesSyncRecord> databaseRecords,
            CloudStatus cloudStatus, TargetType targetType, bool publish,
            bool filter = true)
        {
            if (!filter && !publish)
                return;
            var tempPaths = paths.Select(x => x.Path).ToList(); // enumerate because of below incl. modifications
            var pathsNotSelected =
                databaseRecords.Where(x => x.TargetType == targetType)
                    .Where(x => x.CloudStatus.HasFlag(cloudStatus))
                    .Where(x => tempPaths.Contains(x.LocalPath))
                    .Where(x => !_selectiveSync.IsRecordSelected(x))
                    .ToList(); // enumerate because of below incl. modifications and the publish call
            if (publish)
            {
                foreach (var fileObject in pathsNotSelected)
                {
                    changeCallBack.Invoke(new PathChange
                    {
                        ChangeType = ChangeType.NotSelected,
                        NodeId = fileObject.NodeId,
                        Path = fileObject.LocalPath,
                        TargetType = targetType
                    });
                }
            }

            var pathsNotSynced =
                pathsNotSelected.Select(x => x.LocalPath).ToList(); // enumerate for the modifications below
            if (filter)
            {
                paths = new HashSet<LocalFileSystemObject>(paths.Where(x => !pathsNotSynced.Contains(x.Path)));
                // Never queue these to the folder scanners to populate/hash/download/upload
                databaseRecords.ExceptWith(pathsNotSelected);
            }
        }

        /// <summary>
        /// Scans each path one after another, awaiting each before the next. It stops at the first
        /// check that finds cancellation requested.
        /// </summary>
        private async Task ScanSubFolders(Action<PathChange> changeCallBack,
            FolderScanRequest request, IEnumerable<string> directoryPaths, CancellationToken cancellationToken)
        {
            foreach (var directoryPath in directoryPaths)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                // The scanned folder itself appears in its own localFolders list; skipping it
                // stops a folder from rescanning itself forever.
                if (directoryPath == request.Path)
                    continue;
                // Every flag is copied except IgnoredFileHealthCheck and StartDelay, so nested
                // scans keep FolderScanRequest's own defaults for those.
                var subFolderRequest = new FolderScanRequest(directoryPath)
                {
                    ScanSubFolders = request.ScanSubFolders,
                    ScanChildren = request.ScanChildren,
                    FindChanges = request.FindChanges,
                    PublishDeletions = request.PublishDeletions,
                    PublishNotSelectedSynced = request.PublishNotSelectedSynced,
                    PublishNotSelectedUnsynced = request.PublishNotSelectedUnsynced,
                    PublishIgnored = request.PublishIgnored,
                    PublishPending = request.PublishPending
                };
                await ScanFolder(changeCallBack, subFolderRequest, cancellationToken).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Classifies one local entry by checking, in this order: Create, Rename, Move, Modify,
        /// Conflict, or no change. recordChanged returns the record the change affects, so callers
        /// can drop it from further stages. Example: a record for /A/x.txt with node N, and a file
        /// at /A/y.txt whose metadata names N, gives a Rename for N; at /B/x.txt it would be a
        /// Move.
        /// </summary>
        private bool HasFileOrFolderChanged(LocalFileSystemObject fso, [CanBeNull] FilesSyncRecord recordFromPath,
            out FilesSyncRecord recordChanged, out PathChange pathChange)
        {
            pathChange = null;
            recordChanged = null;

            // Determine if the record we have via FTS is related to what we have on the path
            recordFromPath = recordFromPath ?? _filesSyncDatabase.GetFileByLocalPath(fso.Path);
            var localFilePath = fso.Path;
            var recordFromMeta = _metadata.Get(localFilePath);

            FilesSyncRecord recordFromCloudIdentity = null;
            // Determine if the record, which can be distrusted, has a node association
            if (_metadata.ValidateFileId(recordFromMeta, localFilePath))
            {
                // Ask by node id if it exists, but not if we already have a row
                if (recordFromMeta.NodeId != null)
                    if (recordFromPath == null || recordFromMeta.NodeId != recordFromPath.NodeId)
                        recordFromCloudIdentity = _filesSyncDatabase.GetFileByNodeId(recordFromMeta.NodeId);
                // Ask if there is another download by uuid if we haven't got one from the above queries
                if (recordFromCloudIdentity == null && recordFromMeta.Uuid != null)
                    if (recordFromPath == null || recordFromMeta.Uuid != recordFromPath.Uuid)
                        recordFromCloudIdentity = _filesSyncDatabase.GetFileByUuid(recordFromMeta.Uuid);
            }

            // if we haven't got anything at all, its a create
            if (recordFromPath == null && recordFromCloudIdentity == null)
            {
                recordChanged = null;
                pathChange = new PathChange
                {
                    ChangeType = ChangeType.Create,
                    NodeId = null,
                    Path = fso.Path,
                    TargetType = fso.TargetType
                };
                return true;
            }

            // if we have a conflicted node, if they are in the same folder, its a rename. otherwise - a move.
            if (recordFromCloudIdentity?.LocalPath != null)
            {
                // Same parent folder with a different name is a Rename. Any other path difference
                // below is a Move; the record's old location is what recordChanged carries.
                if (recordFromCloudIdentity.LocalParentPath == fso.ParentPath &&
                    recordFromCloudIdentity.LocalName != fso.Name)
                {
                    recordChanged = recordFromCloudIdentity;
                    pathChange = new PathChange
                    {
                        ChangeType = ChangeType.Rename,
                        NodeId = recordChanged?.NodeId,
                        Path = fso.Path,
                        TargetType = fso.TargetType
                    };
                    return true;
                }

                if (recordFromCloudIdentity.LocalPath != fso.Path)
                {
                    recordChanged = recordFromCloudIdentity;
                    pathChange = new PathChange
                    {
                        ChangeType = ChangeType.Move,
                        NodeId = recordChanged?.NodeId,
                        Path = fso.Path,
                        TargetType = fso.TargetType
                    };
                    return true;
                }
            }

            // If we have the record from the filename, but its a file and it has changed on disk, needs to be a modification
            if (recordFromPath?.LocalPath != null &&
                fso.TargetType == TargetType.File)
            {
                var compareSize = (fso.Size != recordFromPath.Size);
                var compareLastModified = (!fso.ModifiedDate.EqualToSeconds(recordFromPath.ModifiedDate));
                if (compareSize || compareLastModified)
                {
                    // Modifications should know about conflicted nodes
                    recordChanged = recordFromPath;
                    pathChange = new PathChange
                    {
                        ChangeType = ChangeType.Modify,
                        NodeId = recordChanged?.NodeId,
                        Path = fso.Path,
                        TargetType = fso.TargetType
                    };
                    return true;
                }
            }

            // If we have two different rows, this is a conflification
            if (recordFromPath != null && recordFromCloudIdentity != null &&
                recordFromCloudIdentity != recordFromPath)
            {
                // Track the conflicts in the transfers
                recordChanged = recordFromPath;
                pathChange = new PathChange
                {
                    ChangeType = ChangeType.Conflict,
                    NodeId = recordChanged?.NodeId,
                    Path = fso.Path,
                    TargetType = fso.TargetType
                };
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs HasFileOrFolderChanged on every remaining local entry and collects the results
        /// before publishing any of them. Entries with no record at all come back as Create here,
        /// so they are published and removed before PublishAdditions runs.
        /// </summary>
        private void PublishModifications(Action<PathChange> changeCallBack,
            ref HashSet<LocalFileSystemObject> paths, ref HashSet<FilesSyncRecord> databaseRecords,
            TargetType targetType, bool publish, bool filter = true)
        {
            if (!filter && !publish)
                return;
            // ToDictionary throws if two records of this target type share a local path.
            var localPaths = databaseRecords
                .Where(x => x.TargetType == targetType)
                .ToDictionary(x => x.LocalPath, x => x);

            var modified = new List<PathChange>();
            var recordsModified = new List<FilesSyncRecord>();
            foreach (var fso in paths)
            {
                FilesSyncRecord fileFromPath = null;
                localPaths.TryGetValue(fso.Path, out fileFromPath);
                FilesSyncRecord recordChanged;
                if (HasFileOrFolderChanged(fso, fileFromPath, out recordChanged, out PathChange change))
                {
                    modified.Add(change);
                    if (recordChanged != null)
                        recordsModified.Add(recordChanged);
                }
            }

            if (publish)
            {
                foreach (var pathChange in modified)
                {
                    // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
                    changeCallBack.Invoke(pathChange);
                }
            }


            var pathsModified = modified.Select(x => x.Path).ToList(); // needs to be enumerated
            if (filter)
            {
                // Changed paths are removed from the local set. The records the changes point at
                // (old locations for moves, path records for modifications) are removed from the
                // record set, so they are not reported again as deletions.
                paths = new HashSet<LocalFileSystemObject>(paths.Where(x => !pathsModified.Contains(x.Path)));
                // Don't publish to anything else in the chain
                databaseRecords.ExceptWith(recordsModified);
            }
        }

        /// <summary>
        /// Only managed resources are released; calling it more than once is allowed by the
        /// null-conditional calls, though the disposals repeat.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _changedSubject?.Dispose();
                _event?.Dispose();
                _subscription?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IObservable<PathChange> Changed => _changedSubject;

        /// <summary>
        /// Queues a folder scan, or merges it into a pending one that is equal to it or that scans
        /// subfolders from an ancestor path. Example: a pending recursive scan of /Sync absorbs a
        /// new request for /Sync/Docs. A new recursive ancestor does not absorb pending child
        /// requests; both stay queued.
        /// </summary>
        public void RequestScan(FolderScanRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request), $"[NullGuard] {nameof(request)} is null.");

            try
            {
                lock (_requests)
                {
                    var existingRequest = _requests.OfType<FolderScanRequest>()
                        .FirstOrDefault(fsr => request.Equals(fsr) ||
                                               fsr.ScanSubFolders && request.Path.IsPathChildOf(fsr.Path));
                    if (existingRequest != null)
                    {
                        MergeRequestProperties(existingRequest, request);
                    }
                    else
                    {
                        _requests.Add(request);
                    }
                }
            }
            finally
            {
                _event.Set();
            }
        }

        /// <summary>
        /// Merged requests take the shorter start delay and the OR of every flag, so merging only
        /// widens a scan. Example: delays of 5 s and 0 s merge to 0 s.
        /// </summary>
        private void MergeRequestProperties(FolderScanRequest existingRequest, FolderScanRequest request)
        {
            existingRequest.StartDelay = new TimeSpan(Math.Min(existingRequest.StartDelay.Ticks,
                request.StartDelay.Ticks));
            existingRequest.ScanSubFolders = existingRequest.ScanSubFolders || request.ScanSubFolders;
            existingRequest.FindChanges = existingRequest.FindChanges || request.FindChanges;
            existingRequest.ScanChildren = existingRequest.ScanChildren || request.ScanChildren;
            existingRequest.PublishDeletions = existingRequest.PublishDeletions || request.PublishDeletions;
            existingRequest.PublishNotSelectedSynced =
                existingRequest.PublishNotSelectedSynced || request.PublishNotSelectedSynced;
            existingRequest.PublishNotSelectedUnsynced =
                existingRequest.PublishNotSelectedUnsynced || request.PublishNotSelectedUnsynced;
            existingRequest.PublishIgnored = existingRequest.PublishIgnored || request.PublishIgnored;
            existingRequest.PublishPending = existingRequest.PublishPending || request.PublishPending;
            existingRequest.IgnoredFileHealthCheck =
                existingRequest.IgnoredFileHealthCheck || request.IgnoredFileHealthCheck;
        }

        /// <summary>
        /// Uses the same lock as the enqueue paths. Merges therefore either land before removal or
        /// create a fresh entry afterwards.
        /// </summary>
        private void DequeueRequest(ISyncReconciliationRequest request)
        {
            lock (_requests)
            {
                _requests.Remove(request);
            }
        }

        /// <summary>
        /// Logs a failure from the database update, then rethrows it to the caller.
        /// </summary>
        public void UpdateFolderStatuses()
        {
            try
            {
                _filesSyncDatabase.UpdateFolderStatuses();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception occured while updating folder statuses.");
                throw;
            }
        }

        private void OnEventsStatusScanRequested()
        {
            UpdateFolderStatuses();
        }
    }
}

/*
 * Gathers change signals for the sync folder from the file system watcher, the folder and file
 * scanners and the cloud scanner into one concurrent queue, and turns each into a sync operation
 * on a single run loop. Producers enqueue a Change holding a path or a node and signal an
 * AutoResetEvent. RunLoop drains the queue, resolves each change against its database record, the
 * current cloud node and the last synced node, and publishes each non-null result on
 * OperationFound. Start sets up the subscriptions and the watcher; Stop and Dispose tear them
 * down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Watches the sync folder and listens to the folder, file and cloud scanners; each run of the cloud
    /// changes feed that completes asks the cloud scanner for the nodes it changed. Each change is
    /// resolved, with the item's record and nodes, into an operation that is handed to the sync
    /// worker through OperationFound.
    /// </summary>
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class SyncWatcherWorker : RunLoopWorker, ISyncWatcherService, IDisposable
    {
        private readonly IAppSyncFolder _syncFolder;
        private readonly IObservableFileSystemWatcherFactory _watcherFactory;
        private readonly IFileSystem _fileSystem;
        private readonly IFileSystemFilter _fileFilter;
        private readonly IFilesSyncDatabase _db;
        private readonly INodeService _nodeService;
        private readonly IResolver _resolver;
        private readonly IFolderScannerService _folderScanner;
        private readonly IFileScannerService _fileScanner;
        private readonly ICloudDriveScannerService _cloudScanner;
        private readonly ICloudDriveChangesService _cloudChanges;
        /// <summary>
        /// Only the run loop publishes here.
        /// </summary>
        private readonly Subject<Operation> _operationFound = new Subject<Operation>();
        /// <summary>
        /// Filled from scanner and watcher callbacks on any thread and drained only by RunLoop,
        /// hence the concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<Change> _changes = new ConcurrentQueue<Change>();
        /// <summary>
        /// Wakes the run loop early when work arrives or the token is cancelled; otherwise the loop
        /// waits PollInterval.
        /// </summary>
        private readonly AutoResetEvent _event = new AutoResetEvent(false);
        /// <summary>
        /// Guards _watcher across Watch and StopWatching, which watcher callbacks can reach from
        /// other threads.
        /// </summary>
        private readonly object _watcherLock = new object();
        /// <summary>
        /// Non-null only between Start and Stop; Watch reads it to tell whether the worker is
        /// running.
        /// </summary>
        private CompositeDisposable _subscriptions;
        private IObservableFileSystemWatcher _watcher;

        public SyncWatcherWorker([NotNull] IAppSettings appSettings, [NotNull] TickTockTimer timer, [NotNull] ILogger logger,
            [NotNull] IAppSyncFolder syncFolder, [NotNull] IObservableFileSystemWatcherFactory watcherFactory,
            [NotNull] IFileSystem fileSystem, [NotNull] IFileSystemFilter fileFilter, [NotNull] IFilesSyncDatabase db,
            [NotNull] INodeService nodeService, [NotNull] IResolver resolver, [NotNull] IFolderScannerService folderScanner,
            [NotNull] IFileScannerService fileScanner, [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] ICloudDriveChangesService cloudChanges)
            : base(appSettings, timer, logger)
        {
            _syncFolder = syncFolder ?? throw new ArgumentNullException(nameof(syncFolder));
            _watcherFactory = watcherFactory ?? throw new ArgumentNullException(nameof(watcherFactory));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _fileFilter = fileFilter ?? throw new ArgumentNullException(nameof(fileFilter));
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            _folderScanner = folderScanner ?? throw new ArgumentNullException(nameof(folderScanner));
            _fileScanner = fileScanner ?? throw new ArgumentNullException(nameof(fileScanner));
            _cloudScanner = cloudScanner ?? throw new ArgumentNullException(nameof(cloudScanner));
            _cloudChanges = cloudChanges ?? throw new ArgumentNullException(nameof(cloudChanges));
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.SyncWatcher;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.SyncWatcher;

        public override Action<Exception> UnhandledException { get; set; }

        public IObservable<Operation> OperationFound => _operationFound;

        /// <summary>
        /// An idle wait bound: a setting of 30 gives a 30 second wait when nothing signals the
        /// event.
        /// </summary>
        private TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.SyncPollIntervalInSeconds);

        public override Task<bool> Start()
        {
            // Disposing the old set first lets Start run again without doubling every handler; it
            // also stops the old watcher through the StopWatching entry.
            _subscriptions?.Dispose();
            // A finished cloud changes run that reports true only requests a rescan; the nodes
            // that scan finds come back through NodesChanged.
            _subscriptions = new CompositeDisposable
            {
                _folderScanner.Changed.Subscribe(c => EnqueueLocal(c.Path, new SyncEvent(PathChange.EventSource, c.ChangeType))),
                _fileScanner.Changed.Subscribe(c => EnqueueLocal(c.Path, new SyncEvent(PathChange.EventSource, c.ChangeType))),
                _cloudScanner.NodesChanged.Subscribe(OnNodesChanged),
                _cloudChanges.Completed.Where(completed => completed).Subscribe(_ => _cloudScanner.RequestScan()),
                Disposable.Create(StopWatching)
            };
            // Watch needs _subscriptions set, so it must follow the assignment above; called
            // earlier, it returns without watching.
            Watch();
            return base.Start();
        }

        public override Task<bool> Stop()
        {
            // Clearing the field after disposal, which also runs StopWatching, makes any later
            // Watch call return without creating a watcher.
            _subscriptions?.Dispose();
            _subscriptions = null;
            return base.Stop();
        }

        /// <summary>(Re)creates the watcher of the sync folder; it is set up again when it fails or completes.</summary>
        private void Watch()
        {
            lock (_watcherLock)
            {
                // The previous watcher is disposed first, so at most one is live; Monitor locks
                // are reentrant, so StopWatching's own lock does not block here.
                StopWatching();
                if (_subscriptions == null)
                {
                    return;
                }

                try
                {
                    // Only IOException and ArgumentException are caught and logged, leaving no
                    // watcher; other exceptions reach the caller.
                    _watcher = _watcherFactory.CreateWatcher(_syncFolder.Path);
                }
                catch (Exception ex) when (ex is IOException || ex is ArgumentException)
                {
                    Logger.Error(ex, "Failed to watch the sync folder {path}", _syncFolder.Path);
                    return;
                }

                // Callbacks capture this copy so they compare against the watcher they were made
                // for, not whatever _watcher holds later.
                var watcher = _watcher;
                watcher.Changed.Subscribe(e => EnqueueLocal(e.FullPath, new SyncEvent(EventSource.FileSystemWatcher, e.ChangeType)),
                    e => UnhandledException?.Invoke(e), () => RewatchIfCurrent(watcher));
                // Both completion and an Errored signal restart watching, but only through
                // RewatchIfCurrent.
                watcher.Errored.Subscribe(_ => RewatchIfCurrent(watcher));
            }
        }

        private void RewatchIfCurrent(IObservableFileSystemWatcher watcher)
        {
            // A replaced or stopped watcher no longer equals _watcher, so its late completion or
            // error starts nothing.
            if (ReferenceEquals(watcher, _watcher))
            {
                Watch();
            }
        }

        private void StopWatching()
        {
            lock (_watcherLock)
            {
                var watcher = _watcher;
                _watcher = null;
                // The field is cleared before disposal, so if disposing completes the stream,
                // RewatchIfCurrent finds no match.
                watcher?.Dispose();
            }
        }

        private void EnqueueLocal(string path, SyncEvent syncEvent)
        {
            if (string.IsNullOrEmpty(path) || _syncFolder.IsSyncFolder(path) || !_syncFolder.IsInSyncFolder(path) || _fileFilter.IsIgnored(path, true))
            {
                return;
            }

            // Normalizing drops a trailing separator, so the same folder queued in both forms
            // yields one path for the record lookup.
            _changes.Enqueue(new Change { Path = PathEx.NormalizePathWithoutTrailingSlash(path), Event = syncEvent });
            _event.Set();
        }

        private void OnNodesChanged(List<Node> nodes)
        {
            // A null list counts as empty, null and root nodes are skipped, and the event is
            // signalled even if nothing was queued.
            foreach (var node in nodes ?? new List<Node>())
            {
                if (node != null && !node.IsRoot)
                {
                    // Node changes carry no path and an Unknown change type; Resolve finds their
                    // record by node id.
                    _changes.Enqueue(new Change { Node = node, Event = new SyncEvent(EventSource.CloudDriveScanner, ChangeType.Unknown) });
                }
            }

            _event.Set();
        }

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Cancellation sets the event so a running WaitOne returns at once rather than sitting
            // out the poll interval.
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    while (!cancellationToken.IsCancellationRequested && _changes.TryDequeue(out var change))
                    {
                        try
                        {
                            var operation = await Resolve(change, cancellationToken).ConfigureAwait(false);
                            if (operation != null)
                            {
                                _operationFound.OnNext(operation);
                            }
                        }
                        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                        {
                            // The loop ends only when this worker's token asked for it; other
                            // cancellations fall to the general handler below.
                            return;
                        }
                        catch (Exception ex)
                        {
                            // The failed change is logged and dropped, and the loop goes on with
                            // the next one.
                            Logger.Error(ex, "Failed to resolve {event} for {item}", change.Event, change.Path ?? change.Node?.NodeId);
                        }
                    }

                    // A signal sent while the queue was draining stays set in the AutoResetEvent,
                    // so the next pass starts at once.
                    _event.WaitOne(PollInterval);
                }
            }
        }

        /// <summary>
        /// Finds the record of the change (a new, unsaved one for a local item the database does not
        /// know yet) and its cloud and last synced nodes, and asks the resolver for the operation.
        /// </summary>
        private Task<Operation> Resolve(Change change, CancellationToken cancellationToken)
        {
            // A node change finds its record by node id; a path change finds it by path and then
            // loads the cloud node from the record's node id.
            Node cloudNode = change.Node;
            FilesSyncRecord record;
            if (cloudNode != null)
            {
                record = _db.GetFileByNodeId(cloudNode.NodeId);
            }
            else
            {
                record = _db.GetFileByLocalPath(change.Path);
                // The sync engine has taken the record: its operation resolves it again from the item as it ends,
                // so what is found meanwhile is left to it (saving it would set the record back to Waiting under
                // that operation, which was then dispatched again until it ended, and once more after).
                if (record?.Status == SyncStatus.Processing)
                {
                    // The lookup stops here before any new record is built or any node is loaded.
                    return Task.FromResult<Operation>(null);
                }

                if (record == null)
                {
                    var fso = _fileSystem.GetPath(change.Path);
                    // With nothing at the path there is nothing to sync; otherwise a Waiting,
                    // Unsynced record built from the item goes to the resolver.
                    if (fso == null || !fso.Exists)
                    {
                        return Task.FromResult<Operation>(null);
                    }

                    record = new FilesSyncRecord(fso) { Status = SyncStatus.Waiting, CloudStatus = CloudStatus.Unsynced };
                }

                if (record.NodeId != null)
                {
                    _nodeService.TryGetNode(record.NodeId, out cloudNode);
                }
            }

            // The last synced node uses the cloud node's id, or the record's id when there is no
            // cloud node; with neither, as for a new local item, it stays null.
            var nodeId = cloudNode?.NodeId ?? record?.NodeId;
            var lastSyncNode = nodeId == null ? null : _db.GetNodeByNodeId(nodeId);
            return _resolver.GetOperation(cloudNode, lastSyncNode, record, change.Event, cancellationToken);
        }

        public void Dispose()
        {
            // The subscriptions, which include the watcher's stop, are disposed before the subject
            // and event they feed.
            _subscriptions?.Dispose();
            _operationFound.Dispose();
            _event.Dispose();
        }

        /// <summary>
        /// Path is set for local changes and Node for cloud changes; the other stays null.
        /// </summary>
        private class Change
        {
            public string Path { get; set; }

            public Node Node { get; set; }

            public SyncEvent Event { get; set; }
        }
    }
}

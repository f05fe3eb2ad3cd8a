/*
 * Schedules file-sync work. Records waiting in the sync database are pulled in batches into six
 * in-memory queues, picked in a rotating order of transfer types, and turned by the resolver into
 * operations. A caller takes an operation from TryMoveNext or through GetRunnableOperations,
 * claims it with TrySetRunning, and takes upload or download slots whose number is capped by the
 * customer settings; disposing the returned handles releases them. The running-operation list, the
 * two slot counters and the record queues each have their own lock, and Reset clears all of them.
 * Batched parent-path notifications from the database drop matching queued records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public class SyncContext : ISyncContext
    {
        /// <summary>
        /// Operations claimed by TrySetRunning and not yet released, guarded by
        /// _runningOperationsLock and used to detect overlapping work.
        /// </summary>
        private readonly List<Operation> _runningOperations;
        private readonly object _downloadLock = new object();
        private readonly object _uploadLock = new object();
        private readonly object _runningOperationsLock = new object();
        /// <summary>
        /// Slots currently held; each is compared with the matching limit below and changes only
        /// under its own lock.
        /// </summary>
        private int _downloadCount;
        private int _uploadCount;
        /// <summary>
        /// Slot limits copied from the customer settings at construction and again on each settings
        /// change.
        /// </summary>
        private int _downloadQueues;
        private int _uploadQueues;

        private readonly ICustomerSettings _customerSettings;
        private readonly IResolver _resolver;
        private readonly IGlobalSyncTransferState _syncTransferState;
        private readonly ILogger _logger;
        private readonly IFilesSyncDatabase _db;
        private readonly INodeService _nodeService;
        private readonly IDisposable _subscriptions;

        /// <summary>
        /// Minimum gap between two unforced database loads of the same queue.
        /// </summary>
        private static readonly TimeSpan NextDatabaseRequest = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Both the batch size of each database load and the starting capacity of every record
        /// queue.
        /// </summary>
        private const int Count = 50;

        /// <summary>
        /// Guards all six record queues; TryMoveNext holds it while loading, picking and resolving.
        /// </summary>
        private readonly object _recordQueueLock = new object();
        private readonly Queue<FilesSyncRecord> _deleteQueue = new Queue<FilesSyncRecord>(Count);
        private readonly Queue<FilesSyncRecord> _foldersQueue = new Queue<FilesSyncRecord>(Count);
        private readonly Queue<FilesSyncRecord> _nonBlockingQueue = new Queue<FilesSyncRecord>(Count);
        private readonly Queue<FilesSyncRecord> _uploadQueue = new Queue<FilesSyncRecord>(Count);
        private readonly Queue<FilesSyncRecord> _downloadQueue = new Queue<FilesSyncRecord>(Count);
        private readonly Queue<FilesSyncRecord> _completingQueue = new Queue<FilesSyncRecord>(Count);

        /// <summary>
        /// Per-queue earliest time for the next unforced database load, moved forward by LoadQueue.
        /// </summary>
        private DateTimeOffset _nextDeleteRequest;
        private DateTimeOffset _nextFolderRequest;
        private DateTimeOffset _nextNonBlockingRequest;
        private DateTimeOffset _nextUploadRequest;
        private DateTimeOffset _nextDownloadRequest;
        private DateTimeOffset _nextCompletingQueue;

        /// <summary>
        /// Transfer types that TryMoveNext tries in rotation; each value is cast to
        /// SyncTransferType before use.
        /// </summary>
        private static readonly int[] SyncTransferTypeValues = new[]
        {
            1,
            512,
            1024
        };

        private static readonly int SyncTransferTypeCount = SyncTransferTypeValues.Length;
        /// <summary>
        /// Where the next TryMoveNext starts in SyncTransferTypeValues, so successive calls begin
        /// from different types.
        /// </summary>
        private int _nextSyncTransferTypeValueIndex;

        public SyncContext(
            IFilesSyncDatabase db,
            INodeService nodeService,
            ICustomerSettings customerSettings,
            IResolver resolver,
            IGlobalSyncTransferState syncTransferState,
            ILogger logger)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService));
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (resolver == null)
            {
                throw new ArgumentNullException(nameof(resolver));
            }

            if (syncTransferState == null)
            {
                throw new ArgumentNullException(nameof(syncTransferState));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _db = db;
            _nodeService = nodeService;
            _customerSettings = customerSettings;
            _resolver = resolver;
            _syncTransferState = syncTransferState;
            _logger = logger;

            // Collects both subscriptions so Dispose can end them together.
            var subscriptions = new System.Reactive.Disposables.CompositeDisposable();

            _runningOperations = new List<Operation>();
            _downloadQueues = _customerSettings.DownloadQueues;
            _uploadQueues = _customerSettings.UploadQueues;

            // Path changes are gathered into five-second batches, and only non-empty batches purge
            // queued records under those paths.
            _db.ParentPathChanged
                .Buffer(TimeSpan.FromSeconds(5))
                .Where(x => x.Count > 0)
                .Subscribe(RemovePathFromCache)
                .WithScope(subscriptions);

            _customerSettings.Changed
                .Subscribe(OnCustomerSettingsChanged)
                .WithScope(subscriptions);

            _subscriptions = subscriptions;
        }

        private void OnCustomerSettingsChanged(ICustomerSettings customerSettings)
        {
            // New limits take effect for the next slot request; slots already held are kept, so a
            // lowered limit only refuses new slots until enough are released.
            _downloadQueues = _customerSettings.DownloadQueues;
            _uploadQueues = _customerSettings.UploadQueues;
        }

        public bool CanDownload
        {
            get
            {
                lock (_downloadLock)
                {
                    return _downloadCount < _downloadQueues;
                }
            }
        }

        public bool CanUpload
        {
            get
            {
                lock (_uploadLock)
                {
                    return _uploadCount < _uploadQueues;
                }
            }
        }

        /// <summary>
        /// Claims an operation for execution unless it or a conflicting operation is already
        /// running. On success the caller owns the returned handle, and disposing it goes through
        /// SetNotRunning, which removes the operation from the list and disposes it.
        /// </summary>
        public bool TrySetRunning(Operation operation, [CanBeNull] out IDisposable running)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            running = null;

            // The conflict check and the add share one lock hold so two callers cannot both claim
            // overlapping operations; IsInConflictWithRunningOperation re-enters the same lock on
            // this thread.
            lock (_runningOperationsLock)
            {
                if (IsInConflictWithRunningOperation(operation))
                {
                    _logger.Warning($"overlapping operation {operation}");
                    return false;
                }

                _runningOperations.Add(operation);
                _logger.Debug("running operation {operation}", operation);
            }

            running = new RunningOperation(this, operation);
            return true;
        }

        private class RunningOperation : IDisposable
        {
            private readonly Operation _operation;
            private readonly SyncContext _context;

            public RunningOperation(SyncContext context, Operation operation)
            {
                _context = context;
                _operation = operation;
            }

            public void Dispose()
            {
                _context.SetNotRunning(_operation);
            }
        }

        public bool TryGetDownloadSlot([CanBeNull] out IDisposable downloadSlot)
        {
            downloadSlot = null;
            // CanDownload takes the same lock again, which the monitor allows for the owning
            // thread, so check and increment form one step. Example: with a limit of 3 and 2 slots
            // held, the count becomes 3 and the next call returns false.
            lock (_downloadLock)
            {
                if (!CanDownload)
                {
                    return false;
                }

                _downloadCount++;
                downloadSlot = new DownloadSlot(this);
                return true;
            }
        }

        public bool TryGetUploadSlot([CanBeNull] out IDisposable uploadSlot)
        {
            uploadSlot = null;
            // Same scheme as downloads, against the upload limit and counter.
            lock (_uploadLock)
            {
                if (!CanUpload)
                {
                    return false;
                }

                _uploadCount++;
                uploadSlot = new UploadSlot(this);
                return true;
            }
        }

        private class UploadSlot : IDisposable
        {
            private readonly SyncContext _context;
            private bool _disposed;

            public UploadSlot(SyncContext context)
            {
                _context = context;
            }

            /// <summary>
            /// The flag makes repeat disposal harmless, so one slot lowers the counter at most
            /// once.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _context.ReleaseUploadSlot();
            }
        }

        private class DownloadSlot : IDisposable
        {
            private readonly SyncContext _context;
            private bool _disposed;

            public DownloadSlot(SyncContext context)
            {
                _context = context;
            }

            /// <summary>
            /// Same once-only release as UploadSlot, for the download counter.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _context.ReleaseDownloadSlot();
            }
        }

        /// <summary>
        /// Asks the resolver directly first; otherwise it asks for a fresh operation from the same
        /// cloud node, last-synced node and record, reported as an operation-finished event, and
        /// counts the original as resolved when that fresh operation is.
        /// </summary>
        public async Task<bool> IsResolved(Operation operation, CancellationToken cancellationToken)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            if (_resolver.IsResolved(operation))
                return true;

            var newOperation = await _resolver.GetOperation(operation.CloudNode, operation.LastSyncNode, operation.FileRecord, new SyncEvent(EventSource.OperationFinished, ChangeType.Unknown),
                    cancellationToken)
                .ConfigureAwait(false);

            var resolved = _resolver.IsResolved(newOperation);
            if (!resolved)
            {
                _logger.Information("COULD NOT RESOLVE {op} with new operation {newOp}", operation, newOperation);
            }

            return resolved;
        }

        private void ReleaseDownloadSlot()
        {
            lock (_downloadLock)
            {
                _downloadCount--;
            }
        }

        private void ReleaseUploadSlot()
        {
            lock (_uploadLock)
            {
                _uploadCount--;
            }
        }

        public void SetNotRunning(Operation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            // Removal and disposal happen together under the list lock, ending the ownership that
            // TrySetRunning started.
            lock (_runningOperationsLock)
            {
                _runningOperations.Remove(operation);
                operation.Dispose();
            }
        }

        /// <summary>
        /// Reports whether the operation must not start now. The same instance already running
        /// always counts as a conflict; otherwise any running operation that reports a conflict
        /// makes the result true, with the exception described at the cancel-and-rescan branch.
        /// </summary>
        public bool IsInConflictWithRunningOperation(
            Operation operation,
            bool cancelAndRescanOnConflict = false)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            // Operations flagged this way never conflict, not even with a running copy of the same
            // instance.
            if (operation.IgnoreConflictingOperationCheck)
                return false;

            lock (_runningOperationsLock)
            {
                if (_runningOperations.Contains(operation))
                {
                    return true;
                }

                var conflictingActions =
                    _runningOperations
                        .Where(x => x.IsConflictingOperation(operation))
                        .ToList();

                if (conflictingActions.Count == 0)
                    return false;

                // Each conflicting running operation is told of the new one. Those that reject it
                // are not counted, and those that accept may be cancelled. Example: of two
                // conflicts, one rejects and one accepts, so the count is 1 and the result true;
                // if both reject, the result is false.
                if (cancelAndRescanOnConflict)
                {
                    var conflictCount = 0;
                    foreach (var action in conflictingActions)
                    {
                        if (!action.AddConflict(operation))
                        {
                            _logger.Warning("rejected conflicting op: {0} was rejected from {1}", operation, action);
                            continue;
                        }

                        conflictCount++;
                        _logger.Warning("conflicting ops: {0} conflicted with {1}", operation, action);

                        if (action.ShouldCancelBecauseOfOperation(operation))
                        {
                            action.Cancel();
                            _logger.Warning("cancelling running op: {0} because of {1}", action, operation);
                        }
                    }

                    if (conflictCount == 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Cancels and forgets all work before ending the database and settings subscriptions.
        /// </summary>
        public void Dispose()
        {
            Reset();
            _subscriptions?.Dispose();
        }

        /// <summary>
        /// Locks are taken in the order running operations, downloads, uploads, then the queue lock
        /// inside ResetCache. Cancellable running operations are cancelled, each one is disposed,
        /// both slot counters return to zero and all queues are emptied.
        /// </summary>
        public void Reset()
        {
            lock (_runningOperationsLock)
            {
                lock (_downloadLock)
                {
                    lock (_uploadLock)
                    {
                        var operations = _runningOperations.ToList();
                        foreach (var operation in operations)
                        {
                            if (operation?.CanCancel == true)
                            {
                                operation.Cancel();
                            }

                            operation?.Dispose();
                        }

                        _downloadCount = 0;
                        _uploadCount = 0;
                        _runningOperations.Clear();

                        ResetCache();
                    }
                }
            }
        }

        private void ResetCache()
        {
            lock (_recordQueueLock)
            {
                _deleteQueue.Clear();
                _foldersQueue.Clear();
                _nonBlockingQueue.Clear();
                _foldersQueue.Clear();
                _uploadQueue.Clear();
                _downloadQueue.Clear();
                _completingQueue.Clear();
            }
        }

        /// <summary>
        /// A Queue cannot remove an item in place, so it is cleared and refilled, and only when at
        /// least one record's LocalPath satisfies IsPathChildOf for the path. Kept records stay in
        /// their original order.
        /// </summary>
        private static void RemovePathFromQueue(string path, Queue<FilesSyncRecord> queue)
        {
            var queuedItems = queue.ToArray();
            var toKeep = queuedItems.Where(x => !x.LocalPath.IsPathChildOf(path)).ToList();

            if (toKeep.Count != queuedItems.Length)
            {
                queue.Clear();

                foreach (var keep in toKeep)
                {
                    queue.Enqueue(keep);
                }
            }
        }

        /// <summary>
        /// Null or empty input does nothing; otherwise each path is applied to all six queues under
        /// the queue lock.
        /// </summary>
        public void RemovePathFromCache([CanBeNull] IList<string> paths)
        {
            if (paths == null)
                return;

            if (paths.Count == 0)
                return;

            lock (_recordQueueLock)
            {
                foreach (var path in paths)
                {
                    RemovePathFromQueue(path, _deleteQueue);
                    RemovePathFromQueue(path, _foldersQueue);
                    RemovePathFromQueue(path, _nonBlockingQueue);
                    RemovePathFromQueue(path, _uploadQueue);
                    RemovePathFromQueue(path, _downloadQueue);
                    RemovePathFromQueue(path, _completingQueue);
                }
            }
        }

        /// <summary>
        /// Read under _recordQueueLock by LoadQueues and the code it calls.
        /// </summary>
        private bool AllQueuesEmpty => _nonBlockingQueue.Count == 0 && _uploadQueue.Count == 0
                                       && _downloadQueue.Count == 0 && _deleteQueue.Count == 0
                                       && _foldersQueue.Count == 0 && _completingQueue.Count == 0;

        /// <summary>
        /// Refills one queue from the database with up to Count records of the given status and
        /// transfer type whose retry time is before now. A non-empty queue is never refilled, and
        /// an empty one loads only when forced or once its throttle time has passed. After any load
        /// the throttle moves to now plus five seconds, even when nothing was found.
        /// </summary>
        private void LoadQueue(SyncTransferType? type,
            DateTimeOffset now,
            bool overrideNextRequest,
            ref DateTimeOffset nextRequest,
            Queue<FilesSyncRecord> queue,
            bool onlyChildrenOfSynced, 
            SyncStatus status = SyncStatus.Waiting)
        {
            // Deletes sort local paths descending, so a path that extends another comes first.
            // Example: "dir/file" sorts before "dir", putting a file ahead of its folder.
            string orderBy = "local_path asc";
            if (type == SyncTransferType.Delete)
            {
                orderBy = "local_path desc";
            }

            if (queue.Count == 0)
            {
                if (overrideNextRequest || now > nextRequest)
                {
                    var all = _db.GetAll(retriableBefore: now,
                        filter: status,
                        targetType: null,
                        transferType: type,
                        count: Count,
                        orderBy: orderBy,
                        includeRoot: false,
                        onlyChildrenOfSynced: onlyChildrenOfSynced);

                    foreach (var record in all)
                    {
                        queue.Enqueue(record);
                    }

                    nextRequest = now + NextDatabaseRequest;
                }
            }
        }

        /// <summary>
        /// Pending deletes are returned first whatever the type. Uploads take completing records
        /// before new uploads, downloads use only their own queue, and every other type takes
        /// folders before non-blocking records. Upload and download records are handed out only
        /// while a slot is free, but the slot itself is not taken here. Returns null when nothing
        /// fits.
        /// </summary>
        private FilesSyncRecord GetSyncRecordForTransferType(SyncTransferType type)
        {
            if (_deleteQueue.Count > 0)
            {
                return _deleteQueue.Dequeue();
            }

            switch (type)
            {
                case SyncTransferType.Upload:
                    if (_completingQueue.Count > 0)
                    {
                        return _completingQueue.Dequeue();
                    }

                    if (CanUpload && _uploadQueue.Count > 0)
                    {
                        return _uploadQueue.Dequeue();    
                    }

                    break;
                case SyncTransferType.Download:
                    if (CanDownload && _downloadQueue.Count > 0)
                    {
                        return _downloadQueue.Dequeue();
                    }

                    break;
                default:
                    if (_foldersQueue.Count > 0)
                    {
                        return _foldersQueue.Dequeue();
                    }

                    if (_nonBlockingQueue.Count > 0)
                    {
                        return _nonBlockingQueue.Dequeue();
                    }

                    break;
            }

            return null;
        }

        private void LoadQueues()
        {
            var now = DateTimeOffset.Now;
            // Sum of in-progress and queued transfers from the global transfer state; when it is
            // zero no queue is loaded at all.
            var isTransferring = _syncTransferState.Stats.InProgressCount + _syncTransferState.Stats.QueuedCount;
            var operationCountBeforeCompute = _runningOperations.Count;

            if (isTransferring == 0)
            {
                return;
            }

            // Each pass loads every queue and forces the database query when all queues were empty
            // beforehand. Completing records load with no transfer type filter. The loop stops
            // once a pass either started from empty queues or left something queued.
            for (int i = 0; i < 2; i++)
            {
                var isAllQueueEmptyBeforeLoading = AllQueuesEmpty;
                
                LoadQueue(null, now, isAllQueueEmptyBeforeLoading, ref _nextCompletingQueue, _completingQueue, false, SyncStatus.Completing);
                LoadQueue(SyncTransferType.Delete, now, isAllQueueEmptyBeforeLoading, ref _nextDeleteRequest, _deleteQueue, false);
                LoadQueue(SyncTransferType.Folder, now, isAllQueueEmptyBeforeLoading, ref _nextFolderRequest, _foldersQueue, true);
                LoadQueue(SyncTransferType.NonBlocking, now, isAllQueueEmptyBeforeLoading, ref _nextNonBlockingRequest, _nonBlockingQueue, true);
                LoadQueue(SyncTransferType.Upload, now, isAllQueueEmptyBeforeLoading, ref _nextUploadRequest, _uploadQueue, true);
                LoadQueue(SyncTransferType.Download, now, isAllQueueEmptyBeforeLoading, ref _nextDownloadRequest, _downloadQueue, true);

                if (isAllQueueEmptyBeforeLoading || !AllQueuesEmpty)
                {
                    break;
                }
            }

            // If nothing was running, transfers are counted and every queue is still empty,
            // folders and non-blocking records are reloaded at once without the children-of-synced
            // restriction. Uploads and downloads are reloaded the same way only if that still
            // found nothing.
            if (operationCountBeforeCompute == 0 && isTransferring > 0 && AllQueuesEmpty)
            {
                LoadQueue(SyncTransferType.Folder, now, true, ref _nextFolderRequest,  _foldersQueue, false);
                LoadQueue(SyncTransferType.NonBlocking, now, true, ref _nextNonBlockingRequest, _nonBlockingQueue, false);

                if (AllQueuesEmpty)
                {
                    LoadQueue(SyncTransferType.Upload, now, true, ref _nextUploadRequest, _uploadQueue, false);
                    LoadQueue(SyncTransferType.Download, now, true, ref _nextDownloadRequest, _downloadQueue, false);
                }
            }
        }

        /// <summary>
        /// Adapts TryMoveNext to the parallel enumerator interface and wraps each operation with
        /// this context; the index and running count are not used.
        /// </summary>
        private class RunnableOperationEnumerator : IParallelEnumerator<RunnableOperation>
        {
            private readonly SyncContext _context;

            public RunnableOperationEnumerator(SyncContext context)
            {
                _context = context;
            }

            public bool TryMoveNext(int index, int runningCount, out RunnableOperation value, CancellationToken cancellationToken)
            {
                value = null;
                if (_context.TryMoveNext(out var op, cancellationToken))
                {
                    value = new RunnableOperation(_context, op);
                    return true;
                }

                return false;
            }

            public void Dispose()
            {}
        }

        public IParallelEnumerator<RunnableOperation> GetRunnableOperations()
        {
            return new RunnableOperationEnumerator(this);
        }

        /// <summary>
        /// Produces the next operation to run. Under the queue lock it refreshes the queues, tries
        /// up to three transfer types from the rotation index, looks up the record's cloud node and
        /// last-synced node, and asks the resolver for an operation for a database event. Returns
        /// false on cancellation, when no record is available or when the resolver gives no
        /// operation.
        /// </summary>
        public bool TryMoveNext([CanBeNull] out Operation op, CancellationToken cancellationToken)
        {
            op = null;

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            FilesSyncRecord record = null;
            lock (_recordQueueLock)
            {
                LoadQueues();

                int i = 0;
                // Example: with the index at 2, the first try uses the last value and moves the
                // index to 0, and further tries use indices 0 and 1. The clamp keeps the array
                // access in range.
                while (record == null && i++ < SyncTransferTypeCount)
                {
                    var value = SyncTransferTypeValues[Math.Max(0, Math.Min(SyncTransferTypeCount-1, _nextSyncTransferTypeValueIndex))];
                    record = GetSyncRecordForTransferType((SyncTransferType) value);

                    _nextSyncTransferTypeValueIndex = (_nextSyncTransferTypeValueIndex + 1) % SyncTransferTypeCount;
                }

                if (record != null)
                {
                    Node cloudNode = null;
                    Node lastSyncNode = null;
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    // Records without a node id are resolved with both nodes left null.
                    if (!string.IsNullOrEmpty(record.NodeId))
                    {
                        _nodeService.TryGetNode(record.NodeId, out cloudNode);
                        lastSyncNode = _db.GetNodeByNodeId(record.NodeId);
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }
                    
                    try
                    {
                        // The resolver is waited on synchronously while the queue lock is held, so
                        // other TryMoveNext callers block until it returns. Cancellation
                        // exceptions matched by the filter leave op null; others propagate out of
                        // this method.
                        op = _resolver.GetOperation(cloudNode, lastSyncNode, record, new SyncEvent(EventSource.Database, ChangeType.Unknown), cancellationToken)
                            .Result;
                        _logger.Debug("MoveNext {0}", op);
                    }
                    catch (Exception ex) when (ex.IsExceptionOfType<OperationCanceledException>())
                    {
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    if (op != null)
                    {
                        // Only records that produced an operation are marked as processing,
                        // stamped with the current time.
                        _db.SetProcessing(op.FileRecord, DateTimeOffset.Now);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

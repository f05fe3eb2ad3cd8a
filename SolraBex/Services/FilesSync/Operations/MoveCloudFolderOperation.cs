/*
 * Brings a folder's cloud parent in line with the parent of its local record by moving the node in
 * the cloud. InternalRun takes the current cloud parent from the cloud database and the target
 * parent from the record found at FileRecord.LocalParentPath. It returns false if either lacks a
 * node id and returns true with no change if they already match. Otherwise it moves the node with
 * RenameExisting, adopts the returned node, updates sub-folder paths in the database and, when
 * needed, updates the node through the selective sync service. Errors other than permission errors
 * become a fallback exception. PersistAsync saves the record before updating sub-folder paths, and
 * Complete queues a recursive folder scan.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class MoveCloudFolderOperation : CloudOperation, IRequiresAsyncPersist
    {
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly IFilesSyncStorageService _filesSyncStorageService;
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IFolderScannerService _folderScanner;
        private readonly ILogger _logger;

        public MoveCloudFolderOperation(IFilesSyncDatabase filesSyncDatabase,
                                        ILogger logger,
                                        IFileScannerService fileScanner,
                                        IFolderScannerService folderScanner,
                                        ICloudDriveDatabase cloudDriveDatabase,
                                        IFilesSyncStorageService filesSyncStorageService,
                                        ISyncPathMapper syncPathMapper,
                                        ISelectiveSyncService selectiveSyncService)
            : base(filesSyncDatabase, logger, fileScanner)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException(nameof(filesSyncDatabase));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (fileScanner == null)
            {
                throw new ArgumentNullException(nameof(fileScanner));
            }
            if (folderScanner == null)
            {
                throw new ArgumentNullException(nameof(folderScanner));
            }
            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveDatabase));
            }
            if (filesSyncStorageService == null)
            {
                throw new ArgumentNullException(nameof(filesSyncStorageService));
            }
            if (syncPathMapper == null)
            {
                throw new ArgumentNullException(nameof(syncPathMapper));
            }
            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException(nameof(selectiveSyncService));
            }

            _filesSyncDatabase = filesSyncDatabase;
            _cloudDriveDatabase = cloudDriveDatabase;
            _filesSyncStorageService = filesSyncStorageService;
            _syncPathMapper = syncPathMapper;
            _selectiveSyncService = selectiveSyncService;
            _folderScanner = folderScanner;
            _logger = logger;
        }

        public override SyncTransferType TransferType => SyncTransferType.Folder;

        /// <summary>
        /// Only PersistAsync can be used, because the path lookup it needs is asynchronous.
        /// </summary>
        public override bool Persist() => throw new NotSupportedException();

        public async Task<bool> PersistAsync()
        {
            // Sub-folder paths are updated only after the base save succeeds, and the result of
            // that update becomes the method's result.
            bool success = base.Persist();
            if (success)
            {
                // The old path is where the current CloudNode maps to; FileRecord.LocalPath
                // supplies the new path.
                string oldPath = await _syncPathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);
                success = _filesSyncDatabase.UpdateSubFolderPathsForMovedParent(oldPath, FileRecord.LocalPath);
            }
            return success;
        }

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            try
            {
                // Mapped before the move, so it reflects where the node sits now.
                string oldPath = await _syncPathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);
                var node = _cloudDriveDatabase.GetParentFolder(CloudNode.NodeId);
                var filesSyncRecord = _filesSyncDatabase.GetFileByLocalPath(FileRecord.LocalParentPath);

                // Without a known cloud parent, there is no source folder for the move.
                if (node == null || node.NodeId == null)
                {
                    return false;
                }

                // The destination comes from the local parent's record; a missing or unlinked
                // parent returns false until that parent is synced.
                if (filesSyncRecord?.NodeId == null)
                {
                    return false;
                }

                // already in the folder we want to be in
                if (node.NodeId == filesSyncRecord.NodeId)
                {
                    return true;
                }

                // Moves the node from its current parent to the local parent's node;
                // RenameExisting is the conflict resolution passed for a clash at the destination.
                var updatedItem = await _filesSyncStorageService.MoveNode(node.NodeId, filesSyncRecord.NodeId, CloudNode.NodeId, CloudDriveConflictResolution.RenameExisting).ConfigureAwait(false);
                // The returned node replaces CloudNode, so the selection check and later steps see
                // the moved node.
                CloudNode = updatedItem;
                _filesSyncDatabase.UpdateSubFolderPathsForMovedParent(oldPath, FileRecord.LocalPath);

                bool isPartOfSelectedPath = await _selectiveSyncService.IsNodeSelected(CloudNode).ConfigureAwait(false);
                // A node not covered by the selection after the move is passed to UpdateNode with
                // true.
                if (!isPartOfSelectedPath)
                {
                    await _selectiveSyncService.UpdateNode(CloudNode, true, null).ConfigureAwait(false);
                }
                return true;
            }
            catch (Exception ex) when (!ex.IsCdsPermissionException())
            {
                App.AddHealthMetric(HealthMetrics.SyncEngine.FallbackToCreateUpdateDelete, 1, null, Serilog.Events.LogEventLevel.Information);
                _logger.Error(ex, "Error while moving folder node with id {0} with Path {1}", CloudNode.NodeId, FileRecord.LocalPath);
                throw new FallbackToCreateDeleteException("Error while moving folder node with id " + CloudNode.NodeId + " with Path " + FileRecord.LocalPath, ex);
            }
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // The scan covers the moved folder, its sub-folders and its children, and looks for
            // changes.
            _folderScanner.RequestScan(new FolderScanRequest(FileRecord.LocalPath) { FindChanges = true, ScanSubFolders = true, ScanChildren = true });
            return base.Complete(isResolved, out operationStatus);
        }
    }
}

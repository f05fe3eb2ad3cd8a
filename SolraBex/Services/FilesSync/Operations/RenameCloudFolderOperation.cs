/*
 * Renames a cloud folder node to the local record's name and keeps the sync database's subfolder
 * paths in line with it. InternalRun resolves the node's old local path, renames the node, stores
 * the returned node, moves subfolder paths from the old path to the new one, and updates the
 * selective-sync entry when the renamed node is not selected. Persist throws, so persistence must
 * go through PersistAsync. Complete queues a recursive rescan of the new path before the inherited
 * completion.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class RenameCloudFolderOperation : CloudOperation, IRequiresAsyncPersist
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly IFolderScannerService _folderScanner;
        private readonly IFilesSyncStorageService _filesSyncStorageService;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly ISyncPathMapper _syncPathMapper;

        public RenameCloudFolderOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger,
            IFileScannerService fileScanner,
            IFolderScannerService folderScanner,
            IFilesSyncStorageService filesSyncStorageService,
            ISelectiveSyncService selectiveSyncService,
            ISyncPathMapper syncPathMapper)
            : base(filesSyncDatabase, logger, fileScanner)
        {
            _filesSyncDatabase = filesSyncDatabase;
            _folderScanner = folderScanner;
            _filesSyncStorageService = filesSyncStorageService;
            _selectiveSyncService = selectiveSyncService;
            _syncPathMapper = syncPathMapper;
        }

        public override SyncTransferType TransferType => SyncTransferType.Folder;

        public override bool Persist()
        {
            throw new NotSupportedException();
        }


        public async Task<bool> PersistAsync()
        {
            // The inherited persist runs first, and the subfolder path update happens only if it
            // succeeds.
            bool result = base.Persist();
            if (result)
            {
                // Resolved from CloudNode as it stands at persist time; subfolder records are
                // moved from that path to the record's local path.
                string oldpath = await _syncPathMapper.GetLocalPath(CloudNode)
                    .ConfigureAwait(false);
                result = _filesSyncDatabase.UpdateSubFolderPathsForMovedParent(oldpath,
                    FileRecord.LocalPath);
            }

            return result;
        }

        protected override async Task<bool> InternalRun(ISyncContext context,
            CancellationToken cancellationToken)
        {
            try
            {
                // Resolved before RenameNode and before CloudNode is replaced, so it reflects the
                // node as it was before renaming.
                string oldPath = await _syncPathMapper.GetLocalPath(CloudNode)
                    .ConfigureAwait(false);
                Node cloudNode = await _filesSyncStorageService.RenameNode(CloudNode,
                    FileRecord.LocalName,
                    CloudDriveConflictResolution.RenameExisting).ConfigureAwait(false);
                CloudNode = cloudNode;
                // The return value of the path update is ignored here, so a failed update does not
                // make the run fail.
                _filesSyncDatabase.UpdateSubFolderPathsForMovedParent(oldPath,
                    FileRecord.LocalPath);
                // A renamed folder that selective sync does not report as selected has its entry
                // updated with false.
                if (!await _selectiveSyncService.IsNodeSelected(CloudNode).ConfigureAwait(false))
                {
                    await _selectiveSyncService.UpdateNode(CloudNode, false).ConfigureAwait(false);
                }

                return true;
            }
            catch (Exception e) when (!e.IsCdsPermissionException())
            {
                App.AddHealthMetric(
                    HealthMetrics.SyncEngine.FallbackToCreateUpdateDelete,
                    1,
                    level: LogEventLevel.Information);
                Log.Error(e,
                    "Error while renaming folder node with id {0} with name {1} to name {2}",
                    CloudNode.NodeId, CloudNode.Name, FileRecord.LocalName);
                throw new FallbackToCreateDeleteException(
                    "Error while renaming folder node with id " + CloudNode.NodeId + " with name " +
                    CloudNode.Name + " to name " +
                    FileRecord.LocalPath, e);
            }
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // Requests a scan with change detection, subfolders and children at the new path. The
            // request is made even when the inherited completion then fails.
            _folderScanner.RequestScan(new FolderScanRequest(FileRecord.LocalPath)
                {FindChanges = true, ScanSubFolders = true, ScanChildren = true});
            return base.Complete(isResolved, out operationStatus);
        }
    }
}

/*
 * Creates a cloud folder that mirrors a local folder record. CanRun gates the operation: the
 * parent's local path must map to a NodeId in the sync database, and that parent node must exist
 * and not be deleted. Otherwise CanRun returns false, and a missing parent id also requests a file
 * scan of the parent path. InternalRun creates the folder through the storage service, keeps the
 * returned CloudNode and copies its NodeId onto FileRecord. Complete defers to the base class and,
 * when that reports Completed, queues a scan of the new folder so its contents are picked up.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Security;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;
using RetryReason = Amazon.CloudDrive.Database.RetryReason;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class CreateCloudFolderOperation : CloudOperation
    {
        [NotNull]
        private readonly IFolderScannerService _folderScanner;

        [NotNull]
        private readonly IFilesSyncStorageService _storageService;

        [NotNull]
        private readonly IFileSystem _fileSystem;

        [NotNull]
        private readonly INodeService _nodeService;

        public CreateCloudFolderOperation(
            [NotNull] IFilesSyncDatabase syncDatabase,
            [NotNull] ILogger logger,
            [NotNull] IFolderScannerService folderScanner,
            [NotNull] IFileScannerService fileScanner,
            [NotNull] IFilesSyncStorageService storageService,
            [NotNull] IFileSystem fileSystem,
            [NotNull] INodeService nodeService
            )
            : base(syncDatabase, logger, fileScanner)
        {
            // These checks run after the base constructor has already received syncDatabase,
            // logger and fileScanner, so a null in those arguments reaches the base first.
            if (syncDatabase == null)
            {
                throw new ArgumentNullException("syncDatabase", "[NullGuard] syncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (folderScanner == null)
            {
                throw new ArgumentNullException("folderScanner", "[NullGuard] folderScanner is null.");
            }

            if (fileScanner == null)
            {
                throw new ArgumentNullException("fileScanner", "[NullGuard] fileScanner is null.");
            }

            if (storageService == null)
            {
                throw new ArgumentNullException("storageService", "[NullGuard] storageService is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            }

            _folderScanner = folderScanner;
            _storageService = storageService;
            _fileSystem = fileSystem;
            _nodeService = nodeService;
        }

        public override SyncTransferType TransferType
        {
            get { return SyncTransferType.Folder; }
        }

        #region Can Run

        public override async Task<bool> CanRun(ISyncContext context, CancellationToken contextCancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context", "[NullGuard] context is null.");
            }

            // verify parent path has a NodeId
            var parentNodeId = FilesSyncDatabase.GetNodeIdByLocalPath(FileRecord.LocalParentPath);
            // An unsynced parent is recorded as a health metric and its path is rescanned.
            // Returning false leaves the folder uncreated until a later check finds the parent's
            // NodeId.
            if (parentNodeId == null)
            {
                App.AddHealthMetric(HealthMetrics.SyncEngine.ParentPathNotSynced, 1, FileRecord.LocalParentPath);
                FileScanner.RequestScan(new FileScanRequest(FileRecord.LocalParentPath));
                return false;
            }

            try
            {
                // The lookup can throw NodeNotFoundException, which the catch below treats as not
                // runnable.
                var parentFolder = await _nodeService.GetNode(parentNodeId, NodeSource.NetworkIfNotInDatabase)
                                                     .ConfigureAwait(false);

                var isParentFolderDeleted = await _nodeService.IsNodeDeleted(parentFolder, NodeSource.NetworkIfNotInDatabase)
                                                              .ConfigureAwait(false);

                // The operation refuses to create a folder under a deleted parent.
                if (isParentFolderDeleted)
                {
                    Log.Debug($"skipping upload for {FileRecord.LocalPath} since parent node: {parentNodeId} is deleted");
                    return false;
                }
            }
            catch (NodeNotFoundException)
            {
                // A parent id with no node behind it also blocks the run, but records no metric
                // and requests no rescan.
                return false;
            }

            return true;
        }

        #endregion

        #region Run

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            // Returns false when the local folder no longer exists, so no cloud folder is created
            // for a missing path.
            if (!_fileSystem.Exists(FileRecord.LocalPath))
            {
                return false;
            }

            /*
             * Cancelled at this point must not applied, because it is already finished,
             * so leave it finishing the operation, it can be solved by the file scan
             */
            Log.Debug("creating folder {local_path}", FileRecord.LocalPath);

            // in this case we know differently...no conflicts to resolve
            CloudNode = await _storageService.CreateFolder(FileRecord).ConfigureAwait(continueOnCapturedContext: false);

            // Links the record to the created cloud folder through its NodeId.
            FileRecord.NodeId = CloudNode.NodeId;
            return true;
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // The base call sets operationStatus. Only its out value is used here; its return
            // value is discarded.
            base.Complete(isResolved, out operationStatus);
            if (operationStatus == OperationStatus.Completed)
            {
                // queue folder scan so the folder created can be scanned for
                // any files that need to be synced
                _folderScanner.RequestScan(new FolderScanRequest(FileRecord.LocalPath) {FindChanges = true, ScanSubFolders = false});
            }

            // Returns true only for Completed, so CompletedWithProblems from the base gives false.
            return operationStatus == OperationStatus.Completed;
        }

        #endregion
    }
}

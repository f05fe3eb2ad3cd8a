/*
 * Moves a file's cloud node so that its cloud parent matches the folder the file now sits in
 * locally. InternalRun reads the node's current cloud parent from the cloud drive database, and
 * the sync record of the file's local parent folder, whose node id names the target. It returns
 * false when either id is unknown and returns true without a call when they already match.
 * Otherwise it calls MoveNode and keeps the returned node as CloudNode.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Moves a cloud file to match where it now is locally. The local parent's record gives the
    /// target folder id.
    /// </summary>
    public class MoveCloudFileOperation : CloudOperation
    {
        private readonly ILogger _logger;

        private readonly IFilesSyncStorageService _storageService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        /// <summary>
        /// This is the same database that is passed to the base constructor. InternalRun reads the
        /// local parent's record through this field.
        /// </summary>
        private readonly IFilesSyncDatabase _syncDatabase;
        public MoveCloudFileOperation(IFilesSyncStorageService storageService,
                                      ICloudDriveDatabase cloudDriveDatabase,
                                      IFilesSyncDatabase syncDatabase,
                                      ILogger logger,
                                      IFileScannerService fileScanner)
            :base(syncDatabase, logger, fileScanner)
        {
            if (storageService == null)
            {
                throw new ArgumentNullException(nameof(storageService));
            }
            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveDatabase));
            }
            if (syncDatabase == null)
            {
                throw new ArgumentNullException(nameof(syncDatabase));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (fileScanner == null)
            {
                throw new ArgumentNullException(nameof(fileScanner));
            }
            
            _storageService = storageService;
            _cloudDriveDatabase = cloudDriveDatabase;
            _syncDatabase = syncDatabase;
            _logger = logger;
        }

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            try
            {
                // This is the node's current cloud parent, found by the moved node's id. Its id is
                // passed first to MoveNode as the folder the node leaves.
                var node = _cloudDriveDatabase.GetParentFolder(CloudNode.NodeId);
                // The target is found by local path. For C:\Sync\Docs\a.txt this is the record
                // stored for C:\Sync\Docs, and its node id is the folder the node goes to.
                var filesSyncRecord = _syncDatabase.GetFileByLocalPath(FileRecord.LocalParentPath);

                // A missing cloud parent or an unsynced local parent gives false, so the step can
                // run again.
                if (node == null || node.NodeId == null)
                {
                    return false;
                }

                if (filesSyncRecord?.NodeId == null)
                {
                    return false;
                }

                // already in the folder we want to be in
                if (node.NodeId == filesSyncRecord.NodeId)
                {
                    return true;
                }

                // RenameExisting settles a name clash in the target folder. The returned node
                // replaces CloudNode.
                var updatedItem = await _storageService.MoveNode(node.NodeId, filesSyncRecord.NodeId, CloudNode.NodeId, CloudDriveConflictResolution.RenameExisting).ConfigureAwait(false);
                // Later steps work with the node returned by the move, not the one read before it.
                CloudNode = updatedItem;
                return true;
            }
            catch (Exception ex) when (!ex.IsCdsPermissionException())
            {
                // Permission exceptions are not caught and reach the caller unchanged. Any other
                // failure from the lookups or MoveNode is counted, logged with the node id and
                // path, and rethrown wrapped, with the original kept as the inner exception.
                App.AddHealthMetric(HealthMetrics.SyncEngine.FallbackToCreateUpdateDelete, 1, null, Serilog.Events.LogEventLevel.Information);
                _logger.Error(ex, "Error while moving file node with id {0} with Path {1}", CloudNode.NodeId, FileRecord.LocalPath);
                throw new FallbackToCreateDeleteException("Error while moving file node with id " + CloudNode.NodeId + " with Path " + FileRecord.LocalPath, ex);
            }
        }
    }
}

/*
 * Renames an existing cloud file node to the local record's name and keeps the node that storage
 * returns as the operation's CloudNode. A name clash in the cloud is resolved by renaming the
 * existing item. Any failure other than a permission error is counted, logged and rethrown as
 * FallbackToCreateDeleteException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class RenameCloudFileOperation : CloudOperation
    {
        private readonly IFilesSyncStorageService _storageService;

        public RenameCloudFileOperation(
            IFilesSyncDatabase syncDatabase,
            Serilog.ILogger logger,
            IFileScannerService fileScanner,
            IFilesSyncStorageService storageService)
            : base(syncDatabase, logger, fileScanner)
        {
            _storageService = storageService;
        }

        protected override async Task<bool> InternalRun(ISyncContext context,
            CancellationToken cancellationToken)
        {
            try
            {
                Node cloudNode = await _storageService
                    .RenameNode(CloudNode,
                        FileRecord.LocalName,
                        CloudDriveConflictResolution.RenameExisting)
                    .ConfigureAwait(false);
                // Replaces CloudNode with the node returned by the rename, so later steps see the
                // renamed node.
                CloudNode = cloudNode;
                return true;
            }
            catch (Exception e) when (!e.IsCdsPermissionException())
            {
                App.AddHealthMetric(
                    HealthMetrics.SyncEngine.FallbackToCreateUpdateDelete,
                    1,
                    level: LogEventLevel.Information);
                Log.Error(e, "Error while renaming file node with id {0} with name {1} to name {2}",
                    CloudNode.NodeId, CloudNode.Name, FileRecord.LocalName);
                throw new FallbackToCreateDeleteException(
                    "Error while renaming file node with id " + CloudNode.NodeId + " with name " +
                    CloudNode.Name + " to name " +
                    FileRecord.LocalPath, e);
            }
        }
    }
}

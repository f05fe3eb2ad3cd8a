/*
 * Makes a previously unselected local folder selected again in selective sync. PersistAsync finds
 * the parent's sync record and uses its NodeId to look up the cloud folder of the same name. It
 * marks that folder selected, marks its child folders with status "AVAILABLE" unselected,
 * publishes a settings-changed event and then runs the inherited persist. Persist throws, so
 * PersistAsync is the only persistence path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class SyncUnselectedFolderOperation : LocalOperation, IRequiresAsyncPersist
    {
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IEventService _eventService;

        public SyncUnselectedFolderOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger,
            ICloudDriveScannerService cloudScanner,
            ICloudDriveDatabase cloudDriveDatabase,
            ISelectiveSyncService selectiveSyncService,
            IEventService eventService)
            : base(filesSyncDatabase, logger, cloudScanner)
        {
            _cloudDriveDatabase = cloudDriveDatabase;
            _selectiveSyncService = selectiveSyncService;
            _eventService = eventService;
        }

        protected override Task<bool> InternalRun(ISyncContext context,
            CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        public override bool Persist()
        {
            throw new NotSupportedException();
        }

        public async Task<bool> PersistAsync()
        {
            var parentRecord = FilesSyncDatabase.GetFileByLocalPath(FileRecord.LocalParentPath);
            // Without a stored parent that has a NodeId, the cloud folder cannot be located, so
            // false is returned with nothing changed and no event published.
            if (parentRecord == null || parentRecord.NodeId == null)
            {
                return false;
            }

            Node unselectedCloudNode = _cloudDriveDatabase.GetNodeByNameAndParentIfExists(
                FileRecord.LocalName, parentRecord.NodeId, "FOLDER");
            if (unselectedCloudNode == null)
            {
                return false;
            }

            bool result = await _selectiveSyncService.UpdateNode(unselectedCloudNode, true)
                .ConfigureAwait(false);
            var childCloudNodes = _cloudDriveDatabase.GetChildNodes(unselectedCloudNode.NodeId,
                "FOLDER", "AVAILABLE");
            // Skipped when updating the folder itself failed, because of the &&.
            result = result && await _selectiveSyncService.UpdateNodes(childCloudNodes, false)
                        .ConfigureAwait(false);
            _eventService.Publish(new SyncSettingsChangedEvent());


            // base.Persist is evaluated first and runs even when the selection updates failed. The
            // result is false if either part failed.
            return base.Persist() && result;
        }
    }
}

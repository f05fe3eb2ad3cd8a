/*
 * Shared flow for operations that remove a local file to match the cloud. InternalRun can refresh
 * the cloud node, treats an already absent file as done, and lets the subclass's HandleFile remove
 * the file. It publishes a deletion event only when the file is gone and the cloud node counts as
 * deleted. Complete then drops the file's sync record and asks for a scan of each cloud parent
 * folder.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using CloudDrive;
    using CloudDrive.Model;
    using Database;
    using Events;
    using FileSystem;
    using Serilog;

    public abstract class BaseDeleteLocalFileOperation : LocalOperation
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ICloudDriveScannerService _cloudScanner;
        private readonly IEventService _eventService;
        private readonly INodeService _nodeService;

        protected BaseDeleteLocalFileOperation(IFilesSyncDatabase filesSyncDatabase,
            ILogger logger,
            ICloudDriveScannerService cloudScanner,
            IFileSystem fileSystem,
            IEventService eventService,
            INodeService nodeService)
            : base(filesSyncDatabase, logger, cloudScanner)
        {
            _filesSyncDatabase = filesSyncDatabase;
            FileSystem = fileSystem;
            _cloudScanner = cloudScanner;
            _eventService = eventService;
            _nodeService = nodeService;
        }

        protected IFileSystem FileSystem { get; }

        /// <summary>
        /// When true, InternalRun first replaces CloudNode with a copy fetched from the network, so
        /// the later IsNodeDeleted check reads the node's current state.
        /// </summary>
        public bool ReloadCloudNode { get; set; }

        public override SyncTransferType TransferType => SyncTransferType.Delete;

        protected abstract bool HandleFile(string path);

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            if (ReloadCloudNode)
            {
                CloudNode = await _nodeService.GetNode(CloudNode.NodeId, NodeSource.Network).ConfigureAwait(false);
            }

            // No local path, or no file on disk, means there is nothing to remove, so both cases
            // count as success without calling HandleFile or publishing an event.
            if (FileRecord.LocalPath == null)
            {
                return true;
            }

            if (!FileSystem.Exists(FileRecord.LocalPath))
            {
                return true;
            }

            var success = HandleFile(FileRecord.LocalPath);
            // The event needs three checks in order: the handler reported success, the file is
            // really gone from disk, and the cloud node counts as deleted. The node lookup runs
            // only after the two cheaper local checks pass.
            var shouldPublishEvent = success && !FileSystem.Exists(FileRecord.LocalPath);
            if (shouldPublishEvent)
            {
                shouldPublishEvent = await _nodeService.IsNodeDeleted(CloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            }

            if (shouldPublishEvent)
            {
                Log.Debug("Publishing SyncLocalFileDeletedEvent for file path {0}", FileRecord.LocalPath);
                _eventService.Publish(new SyncLocalFileDeletedEvent(1));
            }

            return success;
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // The record is removed even when InternalRun returned early; parent scans run only if
            // that removal succeeded and a cloud node is known.
            var completed = _filesSyncDatabase.DeleteFile(FileRecord, false);
            if (completed && CloudNode != null)
            {
                foreach (var parentId in CloudNode.Parents)
                {
                    // If a file is moved and replaced by another file, sync will first download the new file and then trash/delete
                    // the old one. As a result, we need to request a scan of the affected folders.
                    _cloudScanner.ScanNode(parentId);
                }
            }

            operationStatus = completed ? OperationStatus.Completed : OperationStatus.CompletedWithProblems;
            return completed;
        }
    }
}

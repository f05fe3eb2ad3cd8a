/*
 * Moves a synced item to the cloud trash and records the removal. InternalRun logs folder metrics,
 * trashes the node through the storage service, and publishes a trashed event sized by item count
 * once the node is confirmed deleted. Not-found and conflict responses from the server are
 * swallowed, so the run reports success whether or not the trash call took effect. Complete then
 * deletes the local sync record.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Database;
    using Amazon.CloudDrive.Diagnostics;
    using CloudDrive;
    using CloudDrive.Model;
    using Events;

    public class TrashCloudNodeOperation : CloudOperation
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly IEventService _eventService;
        private readonly INodeService _nodeService;
        private readonly IFilesSyncStorageService _storageService;

        public TrashCloudNodeOperation(IFilesSyncStorageService storageService, IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger, 
            IFileScannerService fileScanner, 
            IEventService eventService,
            INodeService nodeService)
            : base(filesSyncDatabase, logger, fileScanner)
        {
            if (storageService == null) throw new ArgumentNullException(nameof(storageService));
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (fileScanner == null) throw new ArgumentNullException(nameof(fileScanner));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));

            _storageService = storageService;
            _filesSyncDatabase = filesSyncDatabase;
            _eventService = eventService;
            _nodeService = nodeService;
        }

        public override SyncTransferType TransferType => SyncTransferType.Delete;

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            try
            {
                // if it's a cloud folder, see if it has excluded children (unselected on mobile)
                if (CloudNode.Kind == "FOLDER")
                {
                    // Metrics are recorded before the trash call, so a folder whose trash call
                    // then fails is still counted. Excluded children are looked up by local path
                    // in the sync database.
                    if (_filesSyncDatabase.PathHasExcludedChildren(FileRecord.LocalPath))
                    {
                        App.AddBusinessMetric(BusinessMetrics.SyncDeletedFolder, 1, "WithUnselectedChildren");
                        App.AddHealthMetric(HealthMetrics.SyncEngine.DeletingCloudFolderWithUnselectedChildren, 1);
                    }
                    else
                    {
                        App.AddBusinessMetric(BusinessMetrics.SyncDeletedFolder, 1, "WithoutUnselectedChildren");
                    }
                }

                // CloudNode is replaced by the node returned from the trash call, so the deletion
                // check and the Kind tests below read the updated node.
                CloudNode = await _storageService.TrashNode(CloudNode).ConfigureAwait(false);

                var isNodeDeleted = await _nodeService.IsNodeDeleted(CloudNode, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                if (isNodeDeleted)
                {
                    if (CloudNode.Kind == "FOLDER")
                    {
                        // For a folder, the event count comes from the descendant node ids held in
                        // the sync database rather than a fixed 1, so one trash call can account
                        // for many items.
                        var descendantsCount = FilesSyncDatabase.GetDescendantNodeIdCount(CloudNode.NodeId);
                        Log.Debug($"Publishing SyncCloudNodeTrashedEvent for {descendantsCount} files under folder path {FileRecord.LocalPath}");
                        _eventService.Publish(new SyncCloudNodeTrashedEvent(descendantsCount));
                    }
                    else if (CloudNode.Kind == "FILE")
                    {
                        Log.Debug("Publishing SyncCloudNodeTrashedEvent for file path {0}", FileRecord.LocalPath);
                        _eventService.Publish(new SyncCloudNodeTrashedEvent(1));
                    }
                }
            }
            catch (AmazonHttpResponseException e) when (e.StatusCode == HttpStatusCode.NotFound || e.StatusCode == HttpStatusCode.Conflict)
            {
                // Duplicate operation or local change to file just before remote delete. Nothing to do.
                Log.Debug("TrashNode failed due to status {0}. Ignoring.", e.StatusCode);
            }

            // Reached after a successful trash and after an ignored 404 or 409; any other
            // exception propagates to the caller.
            return true;
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // Passes true where the local delete operations pass false. The completion status
            // depends only on whether the record was removed.
            var completed = _filesSyncDatabase.DeleteFile(FileRecord, true);

            operationStatus = completed ? OperationStatus.Completed : OperationStatus.CompletedWithProblems;
            return completed;
        }
    }
}

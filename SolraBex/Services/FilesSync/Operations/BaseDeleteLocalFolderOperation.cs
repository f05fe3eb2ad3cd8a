/*
 * Removes the local folder behind a sync record and leaves the removal itself to subclasses
 * through HandleFile. InternalRun counts the entries under the folder before touching it, then
 * calls HandleFile. It publishes SyncLocalFileDeletedEvent with that count only when HandleFile
 * succeeds, the folder is gone and the cloud node is reported deleted. Complete then deletes the
 * database record and, on success, asks the cloud scanner to rescan each parent of the cloud node.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public abstract class BaseDeleteLocalFolderOperation : LocalOperation
    {
        [NotNull]
        private readonly ICloudDriveScannerService _cloudScanner;
        [NotNull]
        private readonly IEventService _eventService;
        [NotNull]
        private readonly INodeService _nodeService;

        protected BaseDeleteLocalFolderOperation(
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ICloudDriveScannerService cloudScanner,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IEventService eventService,
            [NotNull] INodeService nodeService)
            : base(filesSyncDatabase, logger, cloudScanner)
        {
            FileSystem = fileSystem;
            _cloudScanner = cloudScanner;
            _eventService = eventService;
            _nodeService = nodeService;
        }

        /// <summary>
        /// Returns true when the path was removed; each subclass chooses how the removal is done.
        /// </summary>
        protected abstract bool HandleFile(string path);

        protected IFileSystem FileSystem { get; }

        public override SyncTransferType TransferType
        {
            get { return SyncTransferType.Delete; }
        }

        #region Run

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            // A folder that is already gone counts as success and publishes no event.
            if (!FileSystem.Exists(FileRecord.LocalPath))
            {
                return true;
            }

            // The count is taken before HandleFile runs, because nothing is left to count
            // afterwards.
            var count = FileSystem.Count(FileRecord.LocalPath, SearchOption.AllDirectories, true, true, true);
            var success = HandleFile(FileRecord.LocalPath);

            // All three checks must pass before publishing; short-circuiting skips the node lookup
            // when either local check fails.
            if (success
                && !FileSystem.Exists(FileRecord.LocalPath)
                && await _nodeService.IsNodeDeleted(CloudNode, NodeSource.NetworkIfNotInDatabase)
                                     .ConfigureAwait(continueOnCapturedContext: false))
            {
                Log.Debug($"Publishing SyncLocalFileDeletedEvent for {count} files under folder path {FileRecord.LocalPath}");
                _eventService.Publish(new SyncLocalFileDeletedEvent(count));
            }

            return success;
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // delete records recursively flagged TransferAction.Delete
            var res = FilesSyncDatabase.DeleteFile(FileRecord);
            // Parents are rescanned only when the record was deleted and a cloud node is attached.
            if (res && CloudNode != null)
            {
                foreach (var p in CloudNode.Parents)
                {
                    _cloudScanner.ScanNode(p);
                }
            }

            // A failed record deletion gives CompletedWithProblems, not Failed, and a false
            // return.
            operationStatus = res ? OperationStatus.Completed : OperationStatus.CompletedWithProblems;
            return res;
        }

        #endregion
    }
}

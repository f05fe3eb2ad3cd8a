/*
 * Creates the local folder for a cloud folder node and records it in the sync database.
 * PersistAsync builds the record from the node's mapped local path when there is none yet, then
 * saves it through the base Persist. The synchronous Persist throws, so callers must use the async
 * path. InternalRun needs that record: it maps the node to a local path and gives up with false
 * while the parent directory is missing. Otherwise it stores the path on the record and, unless
 * the path already exists, creates the directory, tags it with the node id and copies the cloud
 * dates onto it. Complete asks the cloud scanner for a scan when the database holds no entries
 * under the folder.
 */
using JetBrains.Annotations;
using Serilog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class CreateLocalFolderOperation : DownloadOperation, IRequiresAsyncPersist
    {
        private readonly IFilesSyncMetadata _fileSyncMetadata;

        public CreateLocalFolderOperation([NotNull] IFilesSyncDatabase filesSyncDatabase,
                                          [NotNull] ILogger logger,
                                          [NotNull] ICloudDriveScannerService cloudScanner,
                                          [NotNull] ISyncPathMapper pathMapper,
                                          [NotNull] INodeService nodeService,
                                          [NotNull] IFileSystem fileSystem,
                                          [NotNull] IFilesSyncMetadata fileSyncMetadata)
            : base(filesSyncDatabase, logger, cloudScanner, pathMapper, nodeService, fileSystem)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException(nameof(filesSyncDatabase));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (cloudScanner == null)
            {
                throw new ArgumentNullException(nameof(cloudScanner));
            }
            if (pathMapper == null)
            {
                throw new ArgumentNullException(nameof(pathMapper));
            }
            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService));
            }
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }

            _fileSyncMetadata = fileSyncMetadata ?? throw new ArgumentNullException(nameof(fileSyncMetadata));
        }

        [CanBeNull]
        public override FilesSyncRecord FileRecord { get; set; }

        /// <summary>
        /// Before a record exists the status is None rather than null, so callers can read it at
        /// any point.
        /// </summary>
        public override SyncStatus Status =>
            FileRecord?.Status ?? SyncStatus.None;

        public override SyncTransferType TransferType =>
            SyncTransferType.Folder;

        /// <summary>
        /// Building the record needs the awaited path mapper, so persisting is only supported
        /// through PersistAsync.
        /// </summary>
        public override bool Persist() =>
            throw new NotSupportedException();

        public async Task<bool> PersistAsync()
        {
            // A record that was already assigned is kept; one is built from CloudNode only when
            // none is present, and it starts as Waiting.
            if (FileRecord == null)
            {
                FilesSyncRecord filesSyncRecord = await CreateFileRecord(CloudNode, TransferType).ConfigureAwait(false);
                FileRecord = filesSyncRecord;
            }

            return base.Persist();
        }

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            if (FileRecord == null)
            {
                // InternalRun relies on PersistAsync, or the creator, having set FileRecord first.
                throw new NullReferenceException(nameof(FileRecord) + " cannot be null.");
            }

            string path = await PathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);
            string parentPath = PathEx.GetParentPathLong(path);

            // IsParentPresent returns false whenever the parent directory is absent and, in that
            // case, queues records for the missing ancestors, so the folder is left for a later
            // attempt.
            if (!await IsParentPresent(CloudNode, parentPath).ConfigureAwait(false))
            {
                return false;
            }
            // The record takes the freshly mapped path before the existence check, so it stays
            // current even when nothing is created.
            FileRecord.SetPath(path);

            // A folder already present counts as success; its metadata and dates are not
            // rewritten.
            if (FileSystem.Exists(path))
            {
                return true;
            }

            DirectoryInfo directoryInfo = Directory.CreateDirectory(path);

            // Set Folder Metadata
            _fileSyncMetadata.Set(directoryInfo.FullName, CloudNode.NodeId, null, TargetType.Folder);
            // Creation and modified times come from the cloud node; the last access time is set to
            // now.
            SetFileSystemDates(directoryInfo);
            return true;
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // When no records sit under this folder's path, a cloud scan is requested so that the
            // folder's contents can be discovered.
            if (FilesSyncDatabase.GetFilesCountByParentPath(FileRecord.LocalPath) == 0)
            {
                CloudScanner.RequestScan(false, true);
            }

            return base.Complete(isResolved, out operationStatus);
        }
    }
}

/*
 * Shared upload flow for sending a local file to the cloud. CanRun gates the work on the file
 * existing and its parent folder being mapped to a live cloud node. InternalRun opens the file
 * through a hashing stream, lets the subclass's UploadFile transfer it, and stores the new node
 * id, size and computed hashes in the file record. Suspend saves a resumable upload that still
 * needs completion so it can be continued. The CRC hash reported as FileHash is computed lazily
 * from the local file.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Diagnostics;
    using Database;
    using Helpers;
    using CloudDrive;
    using CloudDrive.Model;
    using FileSystem;
    using Serilog;
    using Serilog.Events;

    public abstract class UploadOperation : CloudOperation
    {
        /// <summary>
        /// Shared across all instances and used only to pick the random upload delay.
        /// </summary>
        private static readonly Random _r = new Random();

        private readonly Lazy<string> _crcHash;
        private readonly IAppSettings _appSettings;
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;

        protected UploadOperation(IFilesSyncDatabase syncDatabase, ILogger logger, IFileScannerService fileScanner, IFastHashService fastHashService, IAppSettings appSettings, INodeService nodeService, IFileSystem fileSystem)
            : base(syncDatabase, logger, fileScanner)
        {
            _appSettings = appSettings;
            _nodeService = nodeService;
            _fileSystem = fileSystem;

            // The hash is computed on the first read of FileHash, not here, so it uses whatever
            // LocalPath holds at that moment and the operation's internal cancellation token.
            _crcHash = new Lazy<string>(() => fastHashService.Compute(FileRecord.LocalPath, GetInternalCancellationToken()));
        }

        public override FileHashType FileHashType => FileHashType.CRC32;

        public override string FileHash => _crcHash.Value;

        protected abstract Task<Node> UploadFile(FileInfo fileInfo, HashStream hashStream, CancellationToken cancellationToken);

        protected void SetCloudClientProperties(FileSystemInfo fileInfo)
        {
            try
            {
                // only set the DateCreated property if we can actually read the creation time. For some file
                // systems, the driver doesn't even support this so it throws an exception. In this case we don't
                // want to set it to the wrong value. Leaving it blank won't overwrite the server version
                CloudNode.ClientProperties.DateCreated = fileInfo.CreationTimeUtc;
            }
            catch (Exception e)
            {
                Log.Information(e, "failed to write creation time to {node}", CloudNode);
            }

            try
            {
                // Kept in its own try block so that a failed creation-time read doesn't stop the
                // modified time from being set, and the reverse.
                CloudNode.ClientProperties.DateUpdated = fileInfo.LastWriteTimeUtc;
            }
            catch (Exception e)
            {
                Log.Information(e, "failed to write modified time to {node}", CloudNode);
            }
        }

        protected override async Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            var localPath = FileRecord.LocalPath;
            var fileInfo = new FileInfo(localPath);
            if (!fileInfo.Exists)
            {
                // A file that vanished before the run returns false rather than throwing.
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (_appSettings.UploadDelayInSeconds > 0)
            {
                // Random.Next excludes its upper bound, so a setting of 5 waits a whole number of
                // seconds from 5 to 9. The wait ends early with an exception if the token is
                // cancelled.
                await Task.Delay(TimeSpan.FromSeconds(_r.Next(_appSettings.UploadDelayInSeconds, _appSettings.UploadDelayInSeconds * 2)), cancellationToken)
                          .ConfigureAwait(false);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // We need to leave the file stream open until after the thread has had a chance to consume it so we
            // can monitor the upload/delete it after upload
            using (var stream = _fileSystem.UploadStream(fileInfo.FullName))
            using (var hashStream = new MonitorSyncUploadMetricsStream(stream, localPath))
            {
                try
                {
                    var node = await UploadFile(fileInfo, hashStream, cancellationToken).ConfigureAwait(false);
                    CloudNode = node;

                    FileRecord.NodeId = CloudNode.NodeId;
                    // Size comes from the same FileInfo used for the existence check at the start
                    // of the run.
                    FileRecord.Size = fileInfo.Length;

                    return true;
                }
                finally
                {
                    // Runs even when UploadFile throws, so whatever CRC32 and MD5 the stream
                    // managed to compute are kept on the record. A null hash leaves the record's
                    // existing value.
                    if (hashStream.Crc32Hash != null)
                    {
                        FileRecord.Crc = hashStream.Crc32Hash.ToHexString();
                    }
                    if (hashStream.Md5Hash != null)
                    {
                        FileRecord.Md5 = hashStream.Md5Hash.ToHexString();
                    }
                }
            }
        }

        public override async Task<bool> CanRun(ISyncContext context, CancellationToken contextCancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (!_fileSystem.Exists(FileRecord.LocalPath))
            {
                return false;
            }

            // A parent folder with no node id in the database can't receive the upload. A scan of
            // the parent is requested so that a later attempt can find it mapped.
            var parentNodeId = FilesSyncDatabase.GetNodeIdByLocalPath(FileRecord.LocalParentPath);
            if (parentNodeId == null)
            {
                App.AddHealthMetric(HealthMetrics.SyncEngine.ParentPathNotSynced, 1, FileRecord.LocalParentPath, LogEventLevel.Error);
                FileScanner.RequestScan(new FileScanRequest(FileRecord.LocalParentPath));
                return false;
            }

            try
            {
                // Both lookups use the database and go to the network only when the node is
                // missing there. A deleted or unknown parent makes CanRun return false instead of
                // throwing.
                var node = await _nodeService.GetNode(parentNodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                var isNodeDeleted = await _nodeService.IsNodeDeleted(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                if (isNodeDeleted)
                {
                    Log.Debug($"skipping upload for {FileRecord.LocalPath} since parent node: {parentNodeId} is deleted");
                    return false;
                }
            }
            catch (NodeNotFoundException)
            {
                // if we get a 404 on the parent folder is the best we can do right now
                return false;
            }

            return true;
        }

        protected override bool Suspend(Exception exc)
        {
            // Only a resumable upload that needs completion is handled here: its node, size,
            // status and error code are saved so a later run can finish it, and the database save
            // result is returned. Other exceptions go to the base handling.
            var suspendIfPossible = (exc as ResumableFileNeedsCompletionException);
            if (suspendIfPossible != null)
            {
                CloudNode = suspendIfPossible.Node;
                FileRecord.NodeId = CloudNode.NodeId;
                var fileInfo = new FileInfo(FileRecord.LocalPath);
                FileRecord.Size = fileInfo.Length;
                FileRecord.Status = exc.ToSyncStatus();
                FileRecord.ErrorCode = exc.ToTransferError();
                return FilesSyncDatabase.SaveFile(FileRecord);
            }

            return base.Suspend(exc);
        }
    }
}

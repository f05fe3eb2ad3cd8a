/*
 * Downloads one cloud file node to its mapped local path as a single sync operation. A record must
 * exist before the operation runs: Persist always throws, and PersistAsync first builds the record
 * from the cloud node and then saves it through the base Persist. CanRun resolves the local path
 * again and writes any change to the database before handing over to the base checks. InternalRun
 * then calls DownloadFile, which skips the transfer when the local file already matches the cloud
 * MD5. Otherwise it fetches the file into a temporary file through the parallel download manager,
 * moves that file into place and copies its hashes and size onto the record. A private token
 * source, guarded by a lock and a disposed flag, lets Cancel and Dispose stop a download in
 * progress.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;

using JetBrains.Annotations;

using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class DownloadFileOperation : DownloadOperation, IRequiresAsyncPersist
    {
        private readonly IAppSettings _appSettings;
        private readonly IFilesSyncMetadata _fileSyncMetadata;
        private readonly ParallelDownloadManager _downloadManager;
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// Serializes Cancel and Dispose, so the token source is never cancelled after it has been
        /// disposed.
        /// </summary>
        private readonly object _disposeLock;
        /// <summary>
        /// Set only once, under the lock, but read without the lock in
        /// GetInternalCancellationToken.
        /// </summary>
        private bool _disposed;

        public DownloadFileOperation(
            IFilesSyncDatabase filesSyncDatabase,
            ISyncPathMapper pathMapper,
            IAppSettings appSettings,
            ILogger logger,
            ICloudDriveScannerService cloudScanner,
            INodeService nodeService,
            IFileSystem fileSystem,
            IFilesSyncMetadata fileSyncMetadata,
            ParallelDownloadManager downloadManager)
            : base(
                   filesSyncDatabase,
                   logger,
                   cloudScanner,
                   pathMapper,
                   nodeService,
                   fileSystem)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            if (pathMapper == null) throw new ArgumentNullException("pathMapper", "[NullGuard] pathMapper is null.");
            if (appSettings == null) throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            if (logger == null) throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            if (cloudScanner == null) throw new ArgumentNullException("cloudScanner", "[NullGuard] cloudScanner is null.");
            if (nodeService == null) throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            if (fileSyncMetadata == null) throw new ArgumentNullException("fileSyncMetadata", "[NullGuard] fileSyncMetadata is null.");
            if (downloadManager == null) throw new ArgumentNullException("downloadManager", "[NullGuard] downloadManager is null.");

            _disposeLock = new object();
            _appSettings = appSettings;
            _fileSyncMetadata = fileSyncMetadata;
            _downloadManager = downloadManager;
            _cts = new CancellationTokenSource();
        }

        [CanBeNull]
        public override FilesSyncRecord FileRecord { get; set; }

        public override SyncTransferType TransferType => SyncTransferType.Download;

        public override SyncStatus Status => FileRecord?.Status ?? SyncStatus.None;

        public override bool CanCancel => true;

        /// <summary>
        /// After Dispose this does nothing; before it, it cancels the token that
        /// GetInternalCancellationToken returned.
        /// </summary>
        public override void Cancel()
        {
            lock (_disposeLock)
            {
                if (_disposed)
                {
                    return;
                }

                _cts.Cancel();
            }
        }

        public override void Dispose()
        {
            lock (_disposeLock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;

                _cts.Dispose();
            }
        }

        public override FileHashType FileHashType => FileHashType.MD5;

        /// <summary>
        /// Null when there is no cloud node or it has no content properties, which matches how
        /// FileMatchesCloud treats a missing MD5.
        /// </summary>
        public override string FileHash => CloudNode?.ContentProperties?.MD5;

        protected override CancellationToken GetInternalCancellationToken()
        {
            // After disposal an already-cancelled token is returned instead of touching the
            // disposed source, so later waits stop at once.
            return _disposed ? new CancellationToken(true) : _cts.Token;
        }

        public override bool TryGetSlot(ISyncContext context, [CanBeNull] out IDisposable slot)
        {
            if (context == null) throw new ArgumentNullException("context", "[NullGuard] context is null.");

            // Both the result and the slot come straight from the context's download-slot request.
            return context.TryGetDownloadSlot(out slot);
        }
        public override bool ShouldCancelBecauseOfOperation(Operation op)
        {
            if (op == null) throw new ArgumentNullException("op", "[NullGuard] op is null.");

            // Returns false only when the other operation's CloudNode equals this one by ==, so
            // operations on a different node always cause a cancel.
            if (this.CloudNode == op.CloudNode)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This operation requires CreateFileRecord to be run asynchronously so throws NotSupportedException
        /// </summary>
        public override bool Persist()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asynchronously creates a <see cref="FilesSyncRecord"/> if it doesn't exist and then persists it
        /// using <see cref="Operation.Persist"/>
        /// </summary>
        public async Task<bool> PersistAsync()
        {
            // The record is created lazily on the first persist; a record that is already assigned
            // is kept and only saved.
            if (FileRecord == null)
            {
                FileRecord = await this.CreateFileRecord(this.CloudNode, SyncTransferType.Download).ConfigureAwait(false);
            }

            return base.Persist();
        }

        public override async Task<bool> CanRun(ISyncContext context, CancellationToken contextCancellationToken)
        {
            if (context == null) throw new ArgumentNullException("context", "[NullGuard] context is null.");

            // CanRun needs FileRecord to be set already, normally by PersistAsync.
            if (FileRecord == null)
            {
                throw new NullReferenceException("FileRecord cannot be null.");
            }

            string localPath = await this.PathMapper.GetLocalPath(this.CloudNode).ConfigureAwait(false);

            // If the node's mapped location changed after the record was created, the record takes
            // the new path and saves it; if that database update fails, the operation reports that
            // it cannot run.
            if (localPath != FileRecord.LocalPath)
            {
                Log.Information("record path changed from {0} to {1}", FileRecord.LocalPath, localPath);

                FileRecord.SetPath(localPath);

                if (!FilesSyncDatabase.UpdateLocalPath(FileRecord))
                {
                    return false;
                }
            }

            return await base.CanRun(context, contextCancellationToken).ConfigureAwait(false);
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return DownloadFile(cancellationToken, false);
        }

        /// <summary>
        /// When replace is true, an existing file at the destination is deleted before the move;
        /// InternalRun passes false.
        /// </summary>
        protected async Task<bool> DownloadFile(CancellationToken cancellationToken, bool replace)
        {
            if (FileRecord == null)
            {
                throw new NullReferenceException("FileRecord cannot be null.");
            }

            string localPath = FileRecord.LocalPath;
            string localParentPath = FileRecord.LocalParentPath;

            // A missing local parent folder ends the run with false before any download starts.
            if (!await IsParentPresent(CloudNode, localParentPath).ConfigureAwait(false))
            {
                return false;
            }

            FileInfo fileInfo = new FileInfo(localPath);

            // A match returns success without downloading, and FileMatchesCloud has already
            // refreshed the record's size and hashes.
            if (FileMatchesCloud(fileInfo, cancellationToken))
            {
                return true;
            }

            cancellationToken.ThrowIfCancellationRequested();

            FileInfo tempFileInfo = null;

            String md5;
            String crc32;
            Int64 size;

            try
            {
                // Random.Next excludes its upper bound, so a setting of 5 gives a wait of 5 to 9
                // whole seconds; the wait stops early if cancelled.
                if (this._appSettings.DownloadDelayInSeconds > 0)
                {
                    await Task.Delay(TimeSpan.FromSeconds(_r.Next(_appSettings.DownloadDelayInSeconds, _appSettings.DownloadDelayInSeconds * 2)), cancellationToken).ConfigureAwait(false);
                }

                cancellationToken.ThrowIfCancellationRequested();

                DownloadInfo downloadInfo = await this._downloadManager.DownloadForSync(CloudNode, fileInfo, cancellationToken).ConfigureAwait(false);

                // A null result or a missing temporary file counts as a failed download, not an
                // error.
                if (downloadInfo == null)
                {
                    return false;
                }

                tempFileInfo = downloadInfo.DestinationFile;

                if (!tempFileInfo.Exists)
                {
                    return false;
                }

                crc32 = downloadInfo.Crc32;
                md5 = downloadInfo.Md5;
                size = tempFileInfo.Length;

                cancellationToken.ThrowIfCancellationRequested();

                // Stores the node id in sync metadata, keyed by the temporary file's full path,
                // before the file is moved.
                _fileSyncMetadata.Set(tempFileInfo.FullName, CloudNode.NodeId, null, TargetType.File);

                cancellationToken.ThrowIfCancellationRequested();

                SetFileSystemDates(tempFileInfo);

                tempFileInfo.Refresh();

                // If nothing exists at the recorded path, the destination is resolved again from
                // the mapper, since the mapping may have changed during the download.
                if (!FileSystem.Exists(localPath))
                {
                    localPath = await PathMapper.GetLocalPath(CloudNode).ConfigureAwait(false);

                    localParentPath = PathEx.GetParentPathLong(localPath);
                }

                cancellationToken.ThrowIfCancellationRequested();
                if (replace && FileSystem.Exists(localPath))
                {
                    FileSystem.Delete(localPath);
                }

                // The move is the last step inside the try block, so cancellation or any failure
                // before it leaves the destination untouched.
                FileSystem.Move(tempFileInfo.FullName, localPath);
            }
            finally
            {
                // This runs on every exit, including cancellation and a failed move, so a leftover
                // temporary file is removed; after a successful move it targets the old temporary
                // path.
                if (tempFileInfo != null)
                {
                    FileSystem.TryDelete(tempFileInfo.FullName);
                }
            }

            // The record is updated only after a successful move: the hashes come from the
            // download manager and the size from the temporary file before it was moved.
            FileRecord.NodeId = CloudNode.NodeId;
            FileRecord.Md5 = md5;
            FileRecord.Crc = crc32;
            FileRecord.Size = size;
            FileRecord.SetPath(localPath);

            return true;
        }

        /// <summary>
        /// One static generator is shared by all instances and used only for the delay before a
        /// download.
        /// </summary>
        static readonly Random _r = new Random();
    }
}

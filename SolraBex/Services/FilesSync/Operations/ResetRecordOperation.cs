/*
 * Resets a sync record by asking the scanners to look at it again rather than transferring
 * anything. InternalRun queues a delayed local scan: a file gets a scan of its parent folder, and
 * a folder gets a recursive, change-finding scan of itself, both starting five seconds after the
 * request. It then waits the same five seconds and requests a cloud scan that fetches changes
 * first and checks for new folders. Persist always throws, so this operation never saves the
 * record.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class ResetRecordOperation : Operation
    {
        [NotNull]
        private readonly IFileSystem _fileSystem;
        [NotNull]
        private readonly IFolderScannerService _folderScannerService;
        [NotNull]
        private readonly IFileScannerService _fileScannerService;
        [NotNull]
        private readonly ICloudDriveScannerService _cloudScannerService;

        public ResetRecordOperation(
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IFolderScannerService folderScannerService,
            [NotNull] IFileScannerService fileScannerService,
            [NotNull] ICloudDriveScannerService cloudScannerService,
            [NotNull] ILogger logger)
            : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (folderScannerService == null)
            {
                throw new ArgumentNullException("folderScannerService", "[NullGuard] folderScannerService is null.");
            }

            if (fileScannerService == null)
            {
                throw new ArgumentNullException("fileScannerService", "[NullGuard] fileScannerService is null.");
            }

            if (cloudScannerService == null)
            {
                throw new ArgumentNullException("cloudScannerService", "[NullGuard] cloudScannerService is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            _fileSystem = fileSystem;
            _folderScannerService = folderScannerService;
            _fileScannerService = fileScannerService;
            _cloudScannerService = cloudScannerService;
        }

        /// <summary>
        ///     since we are resetting/deleting the record we cant just save them
        /// </summary>
        /// <returns></returns>
        public override bool Persist()
        {
            throw new InvalidOperationException("Persist is not permitted for record that is being reset/deleted");
        }

        /// <summary>
        /// Five seconds, shared by the local scan's StartDelay and the wait before the cloud scan
        /// request, so both scans become due at roughly the same time.
        /// </summary>
        private static readonly TimeSpan ScanStartDelayInSeconds = TimeSpan.FromSeconds(5);

        protected override async Task<bool> InternalRun(
            ISyncContext context,
            CancellationToken cancellationToken
        )
        {
            // queue scans to detect file changes if changes have occurred since the last run
            if (FileRecord.TargetType != TargetType.Folder)
            {
                // A file is rescanned through its parent folder's path, not through its own path.
                var scanRequest = new FileScanRequest(FileRecord.LocalParentPath);
                scanRequest.StartDelay = ScanStartDelayInSeconds;   // Only wait small amount of time before scanning
                _fileScannerService.RequestScan(scanRequest);
            }
            else
            {
                var folderScanRequest = new FolderScanRequest(FileRecord.LocalPath);
                // This takes effect only because the FolderScanRequest constructor already set
                // ScanChildren to true.
                folderScanRequest.ScanSubFolders = true;
                folderScanRequest.FindChanges = true;
                folderScanRequest.StartDelay = ScanStartDelayInSeconds;   // Only wait small amount of time before scanning
                _folderScannerService.RequestScan(folderScanRequest);
            }

            // ContinueWith runs whether the delay finishes or is canceled, so a canceled token
            // still requests the cloud scan. Awaiting the continuation does not rethrow the
            // cancellation, and the method returns true.
            await Task.Delay(ScanStartDelayInSeconds, cancellationToken)
                      .ContinueWith(task => _cloudScannerService.RequestScan(getChangesFirst: true, checkForNewFolders: true))
                      .ConfigureAwait(continueOnCapturedContext: false);

            return true;
        }
    }
}

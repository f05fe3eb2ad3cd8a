/*
 * Queues a scan of the local folder that a sync record belongs to. For a file record the parent
 * folder is scanned, and for a folder the folder itself is scanned. The request does not descend
 * into subfolders and looks for changes. The scan is only requested, not awaited, so the run
 * always reports success.
 */
using System;
using Serilog;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class FolderScanOperation : Operation
    {
        private readonly IFolderScannerService _folderScannerService;

        public FolderScanOperation(IFilesSyncDatabase filesSyncDatabase, ILogger logger, IFolderScannerService folderScannerService)
            :base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException(nameof(filesSyncDatabase));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (folderScannerService == null)
            {
                throw new ArgumentNullException(nameof(folderScannerService));
            }

            _folderScannerService = folderScannerService;
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            // Example: a file at C:\Sync\a\b.txt scans C:\Sync\a, while a folder at C:\Sync\a
            // scans C:\Sync\a.
            string path = FileRecord.TargetType == TargetType.File ? FileRecord.LocalParentPath : FileRecord.LocalPath;
            _folderScannerService.RequestScan(new FolderScanRequest(path) {ScanSubFolders = false, FindChanges = true});
            return Task.FromResult(true);
        }
    }
}

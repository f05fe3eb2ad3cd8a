namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    using System.Linq;
    using Database;

    /// <summary>
    /// Base for operations whose hash comes from the cloud node. It uses the MD5 from the node's
    /// content properties, which is null while CloudNode or its properties are unset.
    /// </summary>
    public abstract class CloudOperation : Operation
    {
        protected CloudOperation(IFilesSyncDatabase filesSyncDatabase, Serilog.ILogger logger, IFileScannerService fileScanner)
            : base(filesSyncDatabase, logger)
        {
            FileScanner = fileScanner;
        }

        public IFileScannerService FileScanner { get; }

        public override FileHashType FileHashType => FileHashType.MD5;

        public override string FileHash => CloudNode?.ContentProperties?.MD5;

        public override void RescanConflicts()
        {
            // Copied to a list first, so the loop does not run over Conflicts while scan requests
            // are being queued.
            var conflictingLocalOperations = Conflicts.ToList();
            foreach (var conflict in conflictingLocalOperations)
            {
                if (conflict?.FileRecord?.LocalPath != null)
                {
                    // request scan on local operation path so that we can check for conflicts again
                    FileScanner.RequestScan(new FileScanRequest(conflict.FileRecord.LocalPath));
                }
            }
        }

        public override void RescanOnUniqueConstraintViolation()
        {
            // if the unique violation is for the local file, we need to actually rescan the file to map the node id.
            // this can happen in a race condition between an upload and metadata refresh. move is a special case where
            // we allow the file to exist at a different path after the move operation completes so it's ok if we get a 
            // unique violation
            if(!string.IsNullOrWhiteSpace(FileRecord?.LocalPath))
            {
                FileScanner.RequestScan(new FileScanRequest(FileRecord.LocalPath));
            }
        }
    }
}

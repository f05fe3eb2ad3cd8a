/*
 * A placeholder operation whose only effect comes from persisting it. Persist queues a file scan
 * of the record's local path, starting after 5 seconds, and reports success. InternalRun throws
 * NotSupportedException if the operation is ever run.
 */
using System;
using Serilog;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class MissingFileScanOperation : Operation
    {
        private readonly IFileScannerService _fileScanner;

        public MissingFileScanOperation(IFilesSyncDatabase filesSyncDatabase, ILogger logger, IFileScannerService fileScanner)
            : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException(nameof(filesSyncDatabase));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (fileScanner == null)
            {
                throw new ArgumentNullException(nameof(fileScanner));
            }

            _fileScanner = fileScanner;
        }

        public override bool Persist()
        {
            // The scan is requested with a 5 second start delay and is not awaited; the result is
            // always true.
            _fileScanner.RequestScan(new FileScanRequest(FileRecord.LocalPath) { StartDelay = TimeSpan.FromSeconds(5) });
            return true;
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("MissingFileScanOperation should never be run.");
        }
    }
}

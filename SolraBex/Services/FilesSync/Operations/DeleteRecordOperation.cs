/*
 * Removes a sync record from the database; running it does nothing and always succeeds. The
 * deletion of FileRecord, with the ForceDelete flag passed through, is issued in both Persist and
 * Complete, and Complete maps its result to Completed or FailedForUnknownReason.
 */
using System;
using Serilog;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class DeleteRecordOperation : Operation
    {
        public DeleteRecordOperation(IFilesSyncDatabase filesSyncDatabase, ILogger logger)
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
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            // No file system work is involved, so the run always reports success and the operation
            // proceeds to Complete.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Passed as forceDelete on each of the two delete calls.
        /// </summary>
        public bool ForceDelete { get; set; }

        public override bool Persist()
        {
            return FilesSyncDatabase.DeleteFile(FileRecord, forceDelete: this.ForceDelete);
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            bool hasDeletedFile = FilesSyncDatabase.DeleteFile(FileRecord, forceDelete: ForceDelete);
            // Only a failed delete is reported, and it is reported as an unknown failure.
            operationStatus = hasDeletedFile ? OperationStatus.Completed : OperationStatus.FailedForUnknownReason;

            return hasDeletedFile;
        }
    }
}

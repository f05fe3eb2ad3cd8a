/*
 * Detaches a sync record from its cloud node so that the item will be fetched again. The run does
 * nothing; Complete clears the node id and last-synced time, sets the status to Waiting with a
 * fresh change time, and saves the record.
 */
using System;
using Serilog;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class DelinkRecordOperation : Operation
    {
        public DelinkRecordOperation(IFilesSyncDatabase filesSyncDatabase, ILogger logger)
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
            return Task.FromResult(true);
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            FileRecord.NodeId = null;
            FileRecord.LastSynced = null;
            FileRecord.Status = SyncStatus.Waiting; //allow file to be re-downloaded
            FileRecord.StatusChanged = DateTimeOffset.Now;
            // The cloud node goes along with the save only when the operation was resolved;
            // otherwise null is passed.
            bool success = FilesSyncDatabase.SaveFile(FileRecord, isResolved ? CloudNode : null);
            // A failed save suspends the operation instead of failing it.
            operationStatus = success ? OperationStatus.Completed : OperationStatus.Suspended;

            return success;
        }
    }
}

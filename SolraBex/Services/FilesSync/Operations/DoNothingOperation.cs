/*
 * Placeholder operation whose steps all succeed without side effects: running returns true at
 * once, Persist and Suspend report success without touching the database, and Complete reports
 * Completed. Only the constructor can fail, throwing ArgumentNullException for a null database or
 * logger.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Database;

    public class DoNothingOperation : Operation
    {
        public DoNothingOperation(IFilesSyncDatabase filesSyncDatabase, Serilog.ILogger logger) : base (filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            // Returns an already completed task, so callers awaiting it continue synchronously.
            return Task.FromResult(true);
        }

        public override bool Persist()
        {
            return true;
        }

        protected override bool Suspend(Exception exc)
        {
            return true;
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            operationStatus = OperationStatus.Completed;
            return true;
        }
    }
}

/*
 * Sets a record to waiting, with no work done in InternalRun. For a folder, Persist first sets the
 * finalized children under the folder's local path to waiting, then runs the inherited persist.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class SetStatusToWaitingOperation : Operation
    {
        public SetStatusToWaitingOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger)
            : base(filesSyncDatabase, logger)
        {
        }

        public override bool Persist()
        {
            if (FileRecord.TargetType == TargetType.Folder)
            {
                FilesSyncDatabase.SetFinalizedChildrenOfFolderPathToWaiting(FileRecord.LocalPath);
            }

            return base.Persist();
        }

        protected override Task<bool> InternalRun(ISyncContext context,
            CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            // Completion always reports Completed and true and does not call the inherited
            // Complete.
            operationStatus = OperationStatus.Completed;
            return true;
        }
    }
}

/*
 * An operation whose InternalRun does no work and succeeds at once. Any status change comes from
 * the members it inherits from Operation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class SetStatusToSyncedOperation : Operation
    {
        public SetStatusToSyncedOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger)
            : base(filesSyncDatabase, logger)
        {
        }

        protected override Task<bool> InternalRun(ISyncContext context,
            CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}

/*
 * Chooses the Operation for one item from its current cloud node, its last synced node, its
 * FilesSyncRecord and a SyncEvent. It can also check whether an operation is resolved.
 * ISyncContext.IsResolved is the async, cancellable counterpart of that check.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncResolver
{
    public interface IResolver
    {
        Task<Operation> GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord filesSyncRecord,
            Model.SyncEvent syncEvent, CancellationToken cancellationToken);

        bool IsResolved(Operation operation);
    }
}

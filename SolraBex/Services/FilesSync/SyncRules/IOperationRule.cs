/*
 * Adds an async, cancellable IsMatch test to IRule. IsMatch also receives the SyncEvent, which the
 * inherited GetOperation does not.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    public interface IOperationRule : IRule
    {
        Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord,
            Model.SyncEvent syncEvent, CancellationToken cancellationToken);
    }
}

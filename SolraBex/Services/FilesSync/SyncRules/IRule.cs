/*
 * Base rule contract: synchronously builds an Operation from the current cloud node, the last
 * synced node and the sync record.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    public interface IRule
    {
        Operation GetOperation(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord);
    }
}

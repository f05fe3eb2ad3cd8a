/*
 * Narrows the create-locally rule to file nodes, pairing a match with a download operation.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>File variant of the create-locally rule: the cloud file is downloaded.</summary>
    public class DownloadFileRule : CreateLocalRuleBase
    {
        public DownloadFileRule(LateBound<DownloadFileOperation> op, IFileSystem fileSystem, ISyncPathMapper syncPathMapper, ISelectiveSyncService selectiveSyncService)
            : base(op, fileSystem, syncPathMapper, selectiveSyncService)
        {
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null node, a folder or any other kind that is not a file returns false without
            // calling the base checks.
            return cloudNode?.Kind == NodeKind.File
                ? base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken)
                : Task.FromResult(false);
        }
    }
}

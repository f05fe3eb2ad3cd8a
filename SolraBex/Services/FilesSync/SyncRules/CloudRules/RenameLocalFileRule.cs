/*
 * Limits the local rename rule to files: a file node goes on to the rename checks in
 * RenameLocalRuleBase, and any other node is refused, so a match yields a
 * RenameLocalFileOperation.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>File variant of the local rename rule.</summary>
    public class RenameLocalFileRule : RenameLocalRuleBase
    {
        public RenameLocalFileRule(LateBound<RenameLocalFileOperation> op, IFilesSyncMetadata filesSyncMetadata) : base(op, filesSyncMetadata)
        {
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null cloud node fails this test too and never reaches the base, which would also
            // refuse it.
            return cloudNode?.Kind == NodeKind.File
                ? base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken)
                : Task.FromResult(false);
        }
    }
}

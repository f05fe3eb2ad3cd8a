/*
 * Narrows the local move rule to folders: a folder node goes on to the shared checks in
 * MoveLocalRuleBase, and any other node is refused at once, so a match yields a
 * MoveLocalFolderOperation from the late-bound factory.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>Folder variant of the local move rule.</summary>
    public class MoveLocalFolderRule : MoveLocalRuleBase
    {
        public MoveLocalFolderRule(LateBound<MoveLocalFolderOperation> op, ISyncPathMapper syncPathMapper, IFilesSyncMetadata filesSyncMetadata,
            ISelectiveSyncService selectiveSyncService, INodeService nodeService)
            : base(op, syncPathMapper, filesSyncMetadata, selectiveSyncService, nodeService)
        {
        }

        public override Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null cloud node makes this comparison false through the null-conditional, so the
            // base checks never see it; the refusal comes back as an already completed task.
            return cloudNode?.Kind == NodeKind.Folder
                ? base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken)
                : Task.FromResult(false);
        }
    }
}

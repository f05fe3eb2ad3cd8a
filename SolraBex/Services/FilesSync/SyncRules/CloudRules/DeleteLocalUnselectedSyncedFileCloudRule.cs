/*
 * Matches cloud file nodes whose synced local copy should be deleted because the node is no longer
 * selected for sync. It only filters on the node kind. The synced-record and selection checks come
 * from DeleteSyncedLocalUnselectedCloudRuleBase, and the match is bound to a late-bound
 * DeleteLocalFileOperation.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    [NullGuard(ValidationFlags.AllPublic)]
    public class DeleteLocalUnselectedSyncedFileCloudRule : DeleteSyncedLocalUnselectedCloudRuleBase
    {
        public DeleteLocalUnselectedSyncedFileCloudRule(LateBound<DeleteLocalFileOperation> op, ISelectiveSyncService selectiveSyncService) : base(op, selectiveSyncService)
        {   
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null cloud node never matches, so the base's selection query is never asked about
            // a missing node.
            if (cloudNode == null)
            {
                return Task.FromResult(false);
            }
            // Only nodes whose Kind is exactly "FILE" go on. Folders are handled by
            // DeleteLocalUnselectedSyncedFolderCloudRule.
            if (cloudNode.Kind == "FILE")
            {
                // The base decides the rest. It needs a record flagged Synced and a node that is
                // not selected.
                return base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken);
            }
            
            return Task.FromResult(false);
        }
    }
}

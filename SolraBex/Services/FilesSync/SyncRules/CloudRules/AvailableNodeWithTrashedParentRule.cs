/*
 * Matches a cloud node that is AVAILABLE and has a sync record, but that the node service still
 * reports as sitting in the trash. Such a node is answered with a move-local-file-to-trash
 * operation flagged to reload the cloud node. IsMatch runs the cheap null and status checks before
 * the awaited service call, and it records every match as a health metric. GetOperation takes its
 * operation from the base rule and only sets that flag on it.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class AvailableNodeWithTrashedParentRule : CloudRule
    {
        private readonly INodeService _nodeService;

        public AvailableNodeWithTrashedParentRule(LateBound<MoveLocalFileToTrashOperation> op, INodeService nodeService) : base(op)
        {
            _nodeService = nodeService;
        }

        public override Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            MoveLocalFileToTrashOperation moveToTrashOp = base.GetOperation(cloudNode, lastSyncNode, fileSyncRecord) as MoveLocalFileToTrashOperation;
            moveToTrashOp.ReloadCloudNode = true;

            return moveToTrashOp;
        }

        public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null || fileSyncRecord == null)
            {
                return false;
            }

            // A missing node or record, or any status other than AVAILABLE, ends the check before
            // the service call, so only recorded, available nodes reach the trash lookup.
            if (cloudNode.Status != "AVAILABLE")
            {
                return false;
            }

            bool match = await _nodeService.IsAvailableNodeInTrash(cloudNode).ConfigureAwait(false);
            if (match)
            {
                App.AddHealthMetric(HealthMetrics.SyncEngine.AvailableNodeInTrash, 1L, null, LogEventLevel.Information);
            }

            return match;
        }
    }
}

/*
 * Restricts the move-local check of MoveLocalRuleBase to file nodes and pairs it with a late-bound
 * MoveLocalFileOperation. Nodes of any other Kind are rejected before the base logic runs, so no
 * parent lookup, path mapping or metadata read happens for them.
 */
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class MoveLocalFileRule : MoveLocalRuleBase
    {
        public MoveLocalFileRule(LateBound<MoveLocalFileOperation> op,
                                 ISyncPathMapper syncPathMapper,
                                 IFilesSyncMetadata filesSyncMetadata,
                                 ISelectiveSyncService selectiveSyncService,
                                 INodeService nodeService)
            : base(op, syncPathMapper, filesSyncMetadata, selectiveSyncService, nodeService)
        {
            // These checks follow the base constructor call, because MoveLocalRuleBase stores its
            // dependencies without validating them.
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (syncPathMapper == null) throw new ArgumentNullException(nameof(syncPathMapper));
            if (filesSyncMetadata == null) throw new ArgumentNullException(nameof(filesSyncMetadata));
            if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
        }

        public override Task<bool> IsMatch(Node cloudNode,
                                           [CanBeNull] Node lastSyncNode,
                                           [CanBeNull] FilesSyncRecord fileSyncRecord,
                                           SyncEvent syncEvent,
                                           CancellationToken cancellationToken)
        {
            // Unlike the record-deletion rule, a null node here is an error rather than a
            // non-match.
            if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

            // The Kind test is an exact, case-sensitive string comparison, so only "FILE" passes.
            // For example, "FOLDER" yields false.
            if (cloudNode.Kind == "FILE")
            {
                return base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken);
            }
            else
            {
                // Returns an already completed task, because this override is not marked async.
                return Task.FromResult(false);
            }
        }
    }
}

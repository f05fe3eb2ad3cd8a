/*
 * Matches sync records for files that were synced but should now be removed locally, bound to a
 * late-bound DeleteLocalFileOperation. Unlike the cloud variant, it decides the kind from the
 * record's TargetType rather than from a cloud node. So it can match when cloudNode is null,
 * leaving the remaining decision to DeleteLocalUnselectedSyncedRuleBase.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    [NullGuard(ValidationFlags.AllPublic)]
    public class DeleteLocalUnselectedSyncedFileRule : DeleteLocalUnselectedSyncedRuleBase
    {
        public DeleteLocalUnselectedSyncedFileRule(LateBound<DeleteLocalFileOperation> op, ISelectiveSyncService selectiveSyncService) : base(op, selectiveSyncService)
        {
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // Without a record there is no target type or status to test, so there is no match.
            if (fileSyncRecord == null)
            {
                return Task.FromResult(false);
            }
            // Records whose target is not TargetType.File fall through to false.
            if (fileSyncRecord.TargetType == TargetType.File)
            {
                // HasFlag tests only the Synced bit, so a status carrying Synced together with
                // other flags still passes. Records without that bit are never matched here.
                if (!fileSyncRecord.CloudStatus.HasFlag(CloudStatus.Synced))
                {
                    return Task.FromResult(false);
                }
                // Defers the final decision to the base class, passing every argument on
                // unchanged.
                return base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken);
            }
            return Task.FromResult(false);
        }
    }
}

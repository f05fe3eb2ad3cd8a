/*
 * Treats a cloud change as needing no sync action when there is no cloud node or the node's status
 * is "PENDING". It supplies no operation to its base and answers synchronously with a completed
 * task.
 */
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
    public class CloudNoChangeRule : CloudRule
    {
        /// <summary>
        /// Passes null as the operation, because a match here means nothing is run.
        /// </summary>
        public CloudNoChangeRule() : base(null)
        {
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A missing cloud node and a pending one both count as no change. Any other status, or
            // a present node, gives false.
            var noChange = cloudNode == null || cloudNode.Status == "PENDING";
            return Task.FromResult(noChange);
        }
    }
}

/*
 * Matches a cloud node that is not available and has no sync record yet, and pairs it with a
 * do-nothing operation so such nodes stay untouched. The check needs no I/O, so it returns already
 * completed tasks.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class DoNothingWithUnavailableNodeNeverBeforeSeenRule : CloudRule
    {
        public DoNothingWithUnavailableNodeNeverBeforeSeenRule(LateBound<DoNothingOperation> op)
            : base(op)
        {
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (cloudNode == null)
                return Task.FromResult(false);

            // Any status other than AVAILABLE counts here, including PENDING or a null status.
            bool isUnavailable = cloudNode.Status != "AVAILABLE";
            bool neverBeforeSeen = fileSyncRecord == null;

            return Task.FromResult(isUnavailable && neverBeforeSeen);
        }
    }
}

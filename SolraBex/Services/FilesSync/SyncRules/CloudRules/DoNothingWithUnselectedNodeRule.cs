/*
 * Matches a cloud node that the selective sync service reports as unselected and whose record
 * lacks the Synced cloud flag, pairing it with a do-nothing operation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>A cloud node outside the selection with no synced local copy needs nothing.</summary>
    public class DoNothingWithUnselectedNodeRule : CloudRule
    {
        private readonly ISelectiveSyncService _selectiveSyncService;

        public DoNothingWithUnselectedNodeRule(LateBound<DoNothingOperation> op, ISelectiveSyncService selectiveSyncService) : base(op)
        {
            _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
        }

        public override async Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // HasFlag treats Synced combined with other flags as synced. A missing record counts
            // as not synced, so an unselected node with no record matches.
            if (cloudNode == null || (fileSyncRecord?.CloudStatus.HasFlag(CloudStatus.Synced) ?? false))
            {
                return false;
            }

            // The selection lookup is asynchronous and runs only for a non-null node that is not
            // synced.
            return !await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
        }
    }
}

/*
 * Holds the shared test for rules that delete a local item after its cloud node has been
 * unselected. The record must exist and carry the Synced flag, and only then is
 * ISelectiveSyncService asked whether the node is selected. Derived rules add their kind checks
 * first and call this last.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    [NullGuard(ValidationFlags.Arguments)]
    public abstract class DeleteSyncedLocalUnselectedCloudRuleBase : CloudRule
    {
        /// <summary>
        /// Decides whether a cloud node is currently included in selective sync.
        /// </summary>
        private readonly ISelectiveSyncService _selectiveSyncService;

        protected DeleteSyncedLocalUnselectedCloudRuleBase(LateBound<Operation> op, ISelectiveSyncService selectiveSyncService) : base(op)
        {
            _selectiveSyncService = selectiveSyncService;
        }

        public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // With no record, nothing is known to have been synced locally, so nothing is deleted.
            if (fileSyncRecord == null)
            {
                return false;
            }
            // Unsynced records never match, even if their node is unselected.
            if (!fileSyncRecord.CloudStatus.HasFlag(CloudStatus.Synced))
            {
                return false;
            }
            // cloudNode is passed exactly as received, which may be null for callers that do not
            // check it first.
            var isNodeSelected = await _selectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false);
            // The match is the inverse of the selection: a selected node is kept, an unselected
            // one is deleted.
            return !isNodeSelected;
        }
    }
}

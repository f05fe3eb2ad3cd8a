/*
 * Matches on selective sync state alone: a record counts when the selective sync service reports
 * it as not selected. Subclasses call this after their own checks, and LocalRule receives the
 * operation.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>
    /// Base class for any rule that deletes synced folders/files when remote deletion of unselected directory is encountered
    /// </summary>
    public abstract class DeleteLocalUnselectedSyncedRuleBase : LocalRule
    {
        /// <summary>
        /// Answers whether a given record is selected for sync.
        /// </summary>
        private readonly ISelectiveSyncService _selectiveSyncService;

        protected DeleteLocalUnselectedSyncedRuleBase(LateBound<Operation> op, 
            ISelectiveSyncService selectiveSyncService) : base(op)
        {
            _selectiveSyncService = selectiveSyncService;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A missing record counts as a match, so subclasses that need a record check for null
            // before calling this.
            if (fileSyncRecord == null)
                return Task.FromResult(true);

            // The nodes, event and token are ignored, and the answer is computed synchronously and
            // wrapped in a completed task.
            return Task.FromResult(!_selectiveSyncService.IsRecordSelected(fileSyncRecord));
        }
    }
}

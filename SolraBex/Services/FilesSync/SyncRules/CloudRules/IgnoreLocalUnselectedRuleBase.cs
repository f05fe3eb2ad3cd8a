/*
 * Shared base for rules that turn a sync record outside the selective-sync selection into an
 * ignored record. Derived rules call this check first and then add their own tests on top of it.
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
    public abstract class IgnoreLocalUnselectedRuleBase : LocalRule
    {
        private readonly ISelectiveSyncService _selectiveSyncService;

        protected IgnoreLocalUnselectedRuleBase(LateBound<Operation> op, ISelectiveSyncService selectiveSyncService)
            : base(op)
        {
            _selectiveSyncService = selectiveSyncService;
        }

        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null)
                return Task.FromResult(false);

            if (fileSyncRecord.Status == SyncStatus.Ignored)
                return Task.FromResult(false); // Already ignored, allow other rules to execute

            // The rule matches only when the selective sync service reports the record as not
            // selected. A selected record fails here, whatever its status.
            bool isSelected = _selectiveSyncService.IsRecordSelected(fileSyncRecord);
            return Task.FromResult(!isSelected);
        }
    }
}

/*
 * Decides whether a stored sync record should leave the Ignored state. IsMatch reads only the
 * record's status and asks selective sync whether the record is selected. The late-bound waiting
 * operation is handed to the LocalRule base class, and this class adds no operation logic of its
 * own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    /// <summary>
    /// Sets an ignored record back to waiting once selective sync marks it as selected again.
    /// </summary>
    public class UnignoreSelectedRecordRule : LocalRule
    {
        /// <summary>
        /// Used only by IsMatch, to ask whether a record is selected.
        /// </summary>
        [NotNull]
        private readonly ISelectiveSyncService _selectiveSyncService;

        /// <summary>
        /// These checks run after base(op) has already received op, because a base initializer
        /// executes before the constructor body.
        /// </summary>
        public UnignoreSelectedRecordRule([NotNull] LateBound<SetStatusToWaitingOperation> op,
            [NotNull] ISelectiveSyncService selectiveSyncService) : base(op)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", "[NullGuard] op is null.");
            }

            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException("selectiveSyncService", "[NullGuard] selectiveSyncService is null.");
            }

            _selectiveSyncService = selectiveSyncService;
        }

        /// <summary>
        /// All the work is synchronous and is returned as a completed task; cloudNode,
        /// lastSyncNode, syncEvent and cancellationToken are not read, so the event source has no
        /// effect on the result.
        /// </summary>
        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A missing record has no status to restore, so it never matches.
            if (fileSyncRecord == null)
            {
                return Task.FromResult(false) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.UnignoreSelectedRecordRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
            }

            bool isIgnoredStatus = fileSyncRecord.Status == SyncStatus.Ignored;
            // Both conditions are needed: ignored records that stay deselected remain ignored, and
            // selected records that are not ignored need no change.
            bool isSelected = _selectiveSyncService.IsRecordSelected(fileSyncRecord);

            // For example, a record with status Ignored for which IsRecordSelected returns true
            // yields true; the same record with any other status yields false, whatever the
            // selection.
            return Task.FromResult(isIgnoredStatus && isSelected) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.UnignoreSelectedRecordRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
        }
    }
}

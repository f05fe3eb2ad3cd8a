/*
 * Matches every record whose status is Ignored and pairs it with the DoNothingOperation given to
 * the LocalRule base. The event and the nodes play no part. A null record throws instead of
 * returning false.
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
    public class IgnoredRecordRule : LocalRule
    {
        /// <summary>
        /// The late-bound operation is handed to the base class; a null one is rejected.
        /// </summary>
        public IgnoredRecordRule([NotNull] LateBound<DoNothingOperation> op) : base(op)
        {
            if (op == null) throw new ArgumentNullException("op", "[NullGuard] op is null.");
        }

        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null) throw new ArgumentNullException("fileSyncRecord", "[NullGuard] fileSyncRecord is null.");
            // Only the exact Ignored status matches; Errored or any other status gives false.
            return Task.FromResult(fileSyncRecord?.Status == SyncStatus.Ignored) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.IgnoredRecordRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
        }
    }
}

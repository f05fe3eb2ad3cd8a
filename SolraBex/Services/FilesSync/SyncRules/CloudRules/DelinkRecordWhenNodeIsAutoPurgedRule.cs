/*
 * Matches cloud nodes that were purged for a reason other than a manual purge or trash expiry, and
 * hands the base CloudRule a late-bound DelinkRecordOperation for them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Serilog;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>
    /// ED-3024: This rule handles libcd issue that incorrectly attributes file to delinked
    ///          file when that file gets auto-purged
    /// </summary>
    public class DelinkRecordWhenNodeIsAutoPurgedRule : CloudRule
    {
        public DelinkRecordWhenNodeIsAutoPurgedRule(LateBound<DelinkRecordOperation> op) : base(op)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
        }

        public override Task<bool> IsMatch(
            Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Only cloudNode is required; the last synced node, the record and the event are not
            // read.
            if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

            // All four conditions must hold: status PURGED with reason MANUAL, EXPIRED_TRASH, null
            // or empty gives false, while PURGED with any other non-empty reason gives true.
            var isAutoPurgedNode = cloudNode.Status == "PURGED" &&
                                   !string.IsNullOrEmpty(cloudNode.PurgeReason) &&
                                   cloudNode.PurgeReason != "MANUAL" &&
                                   cloudNode.PurgeReason != "EXPIRED_TRASH";

            return Task.FromResult(isAutoPurgedNode);
        }
    }
}

/*
 * Matches a record that has lost its link to the cloud and has nothing left locally, so the
 * DeleteRecordOperation given to the base class can remove it. The cloud side counts as missing
 * when the node is null or still PENDING. The local side qualifies when the file is gone, or when
 * a Delete event arrives for a record with no NodeId. Only then is the database asked whether this
 * is the latest record for its file, and that answer is the result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class DelinkedRecordRule : LocalRule
    {
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Used only for the latest-record check, which is made last and only when the cheaper
        /// checks have passed.
        /// </summary>
        private readonly IFilesSyncDatabase _fileDatabase;

        public DelinkedRecordRule(
            [NotNull] LateBound<DeleteRecordOperation> op,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IFilesSyncDatabase fileDatabase) : base(op)
        {
            if (op == null) throw new ArgumentNullException("op", "[NullGuard] op is null.");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            if (fileDatabase == null) throw new ArgumentNullException("fileDatabase", "[NullGuard] fileDatabase is null.");
            _fileSystem = fileSystem;
            _fileDatabase = fileDatabase;
        }

        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [NotNull] FilesSyncRecord fileSyncRecord,
            [NotNull] SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null) throw new ArgumentNullException("fileSyncRecord", "[NullGuard] fileSyncRecord is null.");

            // A node whose Status is exactly "PENDING" is treated as absent, the same as a null
            // node.
            bool missingCloudNode = cloudNode == null || cloudNode.Status == "PENDING";
            // A null LocalPath counts as no local file without a disk call.
            bool noLocalFile = fileSyncRecord.LocalPath == null || !_fileSystem.Exists(fileSyncRecord.LocalPath);
            // A record with no NodeId was never bound to a cloud node, so a Delete event for it
            // leaves nothing on either side.
            bool neverSynced = fileSyncRecord.NodeId == null && syncEvent.ChangeType == ChangeType.Delete;

            // For example, a null node and a LocalPath that no longer exists give noLocalFile
            // true, so the database decides. With a live node the result is false however the
            // other two turn out.
            if (missingCloudNode && (noLocalFile || neverSynced))
            {
                // Only the latest record for a file may be dropped; older ones get false here.
                bool isLatestFileRecord = _fileDatabase.IsLatestFileRecord(fileSyncRecord);
                return Task.FromResult(isLatestFileRecord) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.DelinkedRecordRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
            }

            return Task.FromResult(false) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.DelinkedRecordRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
        }
    }
}

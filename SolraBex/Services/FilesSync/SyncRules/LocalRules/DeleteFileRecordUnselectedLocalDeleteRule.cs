/*
 * Matches a Delete event for a record that selective sync no longer selects and whose local file
 * is gone. On a match, the DeleteRecordOperation given to the base class removes the record. All
 * three conditions must hold. For example, a deleted, unselected record whose file still exists on
 * disk does not match.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class DeleteFileRecordUnselectedLocalDeleteRule : LocalRule
    {
        /// <summary>
        /// Decides whether a record is in the user's selection; only unselected records can match.
        /// </summary>
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// All dependencies are rejected when null.
        /// </summary>
        public DeleteFileRecordUnselectedLocalDeleteRule(
            [NotNull] LateBound<DeleteRecordOperation> op,
            [NotNull] ISelectiveSyncService selectiveSyncService,
            [NotNull] IFileSystem fileSystem) : base(op)
        {
            if (op == null) throw new ArgumentNullException("op", "[NullGuard] op is null.");
            if (selectiveSyncService == null) throw new ArgumentNullException("selectiveSyncService", "[NullGuard] selectiveSyncService is null.");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            _selectiveSyncService = selectiveSyncService;
            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [NotNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Unlike several sibling rules, a null record is an argument error here rather than a
            // plain false.
            if (fileSyncRecord == null) throw new ArgumentNullException("fileSyncRecord", "[NullGuard] fileSyncRecord is null.");

            // Both facts are computed before the change type is looked at, so the service and disk
            // are queried even for non-Delete events.
            bool isRecordSelected = _selectiveSyncService.IsRecordSelected(fileSyncRecord);
            // A null LocalPath counts as missing without touching disk, so Exists never gets a
            // null path.
            bool localMissing = fileSyncRecord?.LocalPath == null || !_fileSystem.Exists(fileSyncRecord.LocalPath);

            return Task.FromResult(syncEvent.ChangeType == ChangeType.Delete && 
                                   !isRecordSelected && 
                                   localMissing) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.DeleteFileRecordUnselectedLocalDeleteRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
        }
    }
}

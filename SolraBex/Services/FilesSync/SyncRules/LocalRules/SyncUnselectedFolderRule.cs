/*
 * Detects a local folder, seen through a file-system event, that the sync database marks as
 * excluded but that already exists as a cloud folder under the parent's node. The operation to run
 * comes from the LateBound wrapper passed to the LocalRule base constructor. IsMatch runs
 * synchronously against the sync and cloud databases and wraps its answer in a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    public class SyncUnselectedFolderRule : LocalRule
    {
        [NotNull]
        private readonly IFilesSyncDatabase _filesSyncDatabase;

        [NotNull]
        private readonly ICloudDriveDatabase _cloudDriveDatabase;

        public SyncUnselectedFolderRule([NotNull] LateBound<SyncUnselectedFolderOperation> op,
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ICloudDriveDatabase cloudDriveDatabase) : base(op)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", "[NullGuard] op is null.");
            }

            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException("cloudDriveDatabase", "[NullGuard] cloudDriveDatabase is null.");
            }

            _filesSyncDatabase = filesSyncDatabase;
            _cloudDriveDatabase = cloudDriveDatabase;
        }

        /// <summary>
        /// The record is mandatory here, unlike the nodes: a null record throws instead of
        /// returning false.
        /// </summary>
        public override Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [NotNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null)
            {
                throw new ArgumentNullException("fileSyncRecord", "[NullGuard] fileSyncRecord is null.");
            }

            // A cloud node that exists with any status other than PENDING rules the item out. A
            // null cloud node, or one still PENDING, goes on to the folder checks.
            if (cloudNode != null && cloudNode.Status != "PENDING")
            {
                return Task.FromResult(false) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.SyncUnselectedFolderRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
            }

            // All four conditions must hold: the record is a folder, it is not already Ignored,
            // the event carries the FileSystem flag, and the database reports the folder's local
            // path as excluded.
            if (fileSyncRecord.TargetType == TargetType.Folder && fileSyncRecord.Status != SyncStatus.Ignored &&
                syncEvent.EventSource.HasFlag(EventSource.FileSystem) &&
                _filesSyncDatabase.IsFolderExcluded(fileSyncRecord.LocalPath))
            {
                // The parent folder's record is looked up by path to get its cloud node id.
                // Without a parent record or an id there is nothing to search under, so there is
                // no match.
                FilesSyncRecord fileRecord = _filesSyncDatabase.GetFileByLocalPath(fileSyncRecord.LocalParentPath);
                if (fileRecord == null || fileRecord.NodeId == null)
                {
                    return Task.FromResult(false) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.SyncUnselectedFolderRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
                }

                // The node found here is not the parent but a cloud node of kind FOLDER with this
                // record's LocalName inside the parent node. The rule matches only if such a node
                // exists. For example, an excluded local folder "A" under a parent with node id P
                // matches when the cloud database holds folder "A" under P.
                Node parentRecord = _cloudDriveDatabase.GetNodeByNameAndParentIfExists(fileSyncRecord.LocalName, fileRecord.NodeId, "FOLDER");

                return Task.FromResult(parentRecord != null) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.SyncUnselectedFolderRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
            }

            // Every other case, including file records and events without the FileSystem flag,
            // does not match.
            return Task.FromResult(false) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.SyncUnselectedFolderRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
        }
    }
}

/*
 * Matches a Rename event from the file system watcher when the record's LocalPath no longer exists
 * on disk, and pairs it with the MissingFileScanOperation given to the base class. A null record
 * or a null LocalPath is rejected before any disk call. For example, a watcher Rename whose record
 * path is still present does not match, and neither does a missing path reported with a Delete
 * change type.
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
    public class RenameEventForMissingFileFromSystemWatcherRule : LocalRule
    {
        /// <summary>
        /// Used only for the existence check of the record's path.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Both dependencies are rejected when null.
        /// </summary>
        public RenameEventForMissingFileFromSystemWatcherRule(
            [NotNull] LateBound<MissingFileScanOperation> op,
            [NotNull] IFileSystem fileSystem) : base(op)
        {
            if (op == null) throw new ArgumentNullException("op", "[NullGuard] op is null.");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");

            _fileSystem = fileSystem;
        }

        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            [NotNull] SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Guarding LocalPath here means Exists below is never called with a null path.
            if (fileSyncRecord == null || fileSyncRecord.LocalPath == null)
                return Task.FromResult(false) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.RenameEventForMissingFileFromSystemWatcherRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
            
            // The && order checks the event's source and change type first, so disk is touched
            // only for watcher Rename events.
            return Task.FromResult(syncEvent.EventSource.HasFlag(EventSource.FileSystemWatcher) && 
                                   syncEvent.ChangeType == ChangeType.Rename && 
                                   !_fileSystem.Exists(fileSyncRecord.LocalPath)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.RenameEventForMissingFileFromSystemWatcherRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
        }
    }
}

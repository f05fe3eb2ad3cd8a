/*
 * Matches a record when a file system watcher reports a Delete for it. The operation run on a
 * match is the MissingFileScanOperation handed to the LocalRule base through LateBound. A null
 * record never matches, and both conditions must hold. For example, a Delete from another source,
 * or a watcher Rename, gives false. Nothing here touches disk or the database, so the result rests
 * on the event alone.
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
    public class DeleteEventFromFileSystemWatcherRule : LocalRule
    {
        /// <summary>
        /// The late-bound operation is passed to the base class, which holds it for the matched
        /// case.
        /// </summary>
        public DeleteEventFromFileSystemWatcherRule([NotNull] LateBound<MissingFileScanOperation> op) : base(op)
        {
            if (op == null) throw new ArgumentNullException("op", "[NullGuard] op is null.");
        }

        public override Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Without a record there is nothing to rescan, so the event is ignored.
            if (fileSyncRecord == null)
                return Task.FromResult(false) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.DeleteEventFromFileSystemWatcherRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
            // HasFlag lets an event carrying several sources match as long as FileSystemWatcher is
            // among them.
            return Task.FromResult(syncEvent.EventSource.HasFlag(EventSource.FileSystemWatcher) && syncEvent.ChangeType == ChangeType.Delete) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules.DeleteEventFromFileSystemWatcherRule::IsMatch(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord,Amazon.CloudDrive.Services.FilesSync.Model.SyncEvent,System.Threading.CancellationToken)' is null.");
        }
    }
}

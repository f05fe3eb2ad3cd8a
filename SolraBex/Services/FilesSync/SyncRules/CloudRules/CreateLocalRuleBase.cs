/*
 * A base for cloud rules that decide a cloud node must be created locally. Subclasses narrow it by
 * node kind, as DownloadFileRule does for files. IsMatch first runs the cheap checks on the node
 * and record, then asks selective sync, and only then touches the file system.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    /// <summary>
    /// Matches an available, selected cloud node that was never synced and has nothing at its
    /// local path yet, so it has to be created locally.
    /// </summary>
    public abstract class CreateLocalRuleBase : CloudRule
    {
        protected CreateLocalRuleBase(LateBound<Operation> op, IFileSystem fileSystem, ISyncPathMapper syncPathMapper, ISelectiveSyncService selectiveSyncService)
            : base(op)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            SyncPathMapper = syncPathMapper ?? throw new ArgumentNullException(nameof(syncPathMapper));
            SelectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
        }

        protected IFileSystem FileSystem { get; }

        protected ISyncPathMapper SyncPathMapper { get; }

        protected ISelectiveSyncService SelectiveSyncService { get; }

        public override async Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // A null, root or unavailable node fails. So does a record that has ever been synced.
            // A record without LastSynced, such as one not yet resolved, still passes.
            if (cloudNode == null || cloudNode.IsRoot || cloudNode.Status != NodeStatus.Available || fileSyncRecord?.LastSynced != null)
            {
                return false;
            }

            // The asynchronous selection lookup runs only after the cheap checks have passed.
            if (!await SelectiveSyncService.IsNodeSelected(cloudNode).ConfigureAwait(false))
            {
                return false;
            }

            // A record's local path is preferred. The mapped path is used when there is no record
            // or the record has no local path.
            var localPath = fileSyncRecord?.LocalPath ?? await SyncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
            // Anything already at the path, whether file or folder, blocks the match.
            return !FileSystem.Exists(localPath);
        }
    }
}

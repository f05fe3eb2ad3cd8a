/*
 * Matches a trashed cloud folder whose local copy exists and is unsynced but whose record path
 * differs from where the folder now maps locally, so a late-bound ClearMetadataOperation runs for
 * it. The folder kind is checked first, then the shared conditions of
 * TrashedInCloudUnsyncedRuleBase, then the path comparison.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class TrashedInCloudUnsyncedFolderRule : TrashedInCloudUnsyncedRuleBase
    {
        /// <summary>
        /// Maps the cloud folder to its current local path for the final comparison.
        /// </summary>
        private readonly ISyncPathMapper _syncPathMapper;

        public TrashedInCloudUnsyncedFolderRule(LateBound<ClearMetadataOperation> op,
                                                IFileSystem fileSystem,
                                                INodeService nodeService,
                                                ISyncPathMapper syncPathMapper)
            : base(op, fileSystem, nodeService)
        {
            if (op == null) throw new ArgumentNullException(nameof(op));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (syncPathMapper == null) throw new ArgumentNullException(nameof(syncPathMapper));

            _syncPathMapper = syncPathMapper;
        }

        public override async Task<bool> IsMatch(Node cloudNode,
                                                 [CanBeNull] Node lastSyncNode,
                                                 [CanBeNull] FilesSyncRecord fileSyncRecord,
                                                 SyncEvent syncEvent,
                                                 CancellationToken cancellationToken)
        {
            if (cloudNode == null) throw new ArgumentNullException(nameof(cloudNode));

            // Only "FOLDER" passes; files and other kinds return false before the base lookups
            // run.
            if (cloudNode.Kind != "FOLDER")
                return false;

            if (!await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken)
                           .ConfigureAwait(false))
                return false;

            // The base already rejects a null record; this check guards the LocalPath read below.
            if (fileSyncRecord == null)
                return false;

            var localPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
            // Example: a record path of Sync\Old with a mapped path of Sync\New gives true.
            // Identical paths give false and leave the folder to other rules.
            return fileSyncRecord.LocalPath != localPath;
        }
    }
}

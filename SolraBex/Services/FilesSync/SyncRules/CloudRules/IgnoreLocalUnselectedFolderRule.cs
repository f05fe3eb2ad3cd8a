/*
 * Decides whether an unselected folder record should become an ignored record. The base rule's
 * selection checks run first. Then, for a record tied to the same node ID as the cloud node, one
 * of two checks decides. If the mapped local path equals the record's path, the sync database is
 * asked about ignored children. If the path differs, the record's folder is scanned on disk for
 * unselected, pending or ignored changes, with junk files left out. Every other case does not
 * match.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    public class IgnoreLocalUnselectedFolderRule : IgnoreLocalUnselectedRuleBase
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly IFolderScannerService _folderScannerService;
        private readonly IFileSystemFilter _fileSystemFilter;

        public IgnoreLocalUnselectedFolderRule(LateBound<IgnoredRecordOperation> op, ISelectiveSyncService selectiveSyncService, IFilesSyncDatabase filesSyncDatabase,
            ISyncPathMapper syncPathMapper, IFolderScannerService folderScannerService, IFileSystemFilter fileSystemFilter)
            : base(op, selectiveSyncService)
        {
            _filesSyncDatabase = filesSyncDatabase;
            _syncPathMapper = syncPathMapper;
            _folderScannerService = folderScannerService;
            _fileSystemFilter = fileSystemFilter;
        }

        public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            // Only folder records are handled here; a missing record or a file record is left to
            // other rules.
            if (fileSyncRecord == null)
                return false;

            if (fileSyncRecord.TargetType != TargetType.Folder)
                return false;

            // The base rejects records already marked Ignored and records that are still selected.
            bool baseIsMatch = await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
            if (!baseIsMatch)
                return false;

            // A null cloud node or a record for a different node ID falls through to false.
            if (cloudNode != null && fileSyncRecord.NodeId == cloudNode.NodeId)
            {
                string localPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
                // When the path is unchanged, the result depends only on whether the database
                // holds ignored children under it.
                if (fileSyncRecord.LocalPath == localPath)
                    return _filesSyncDatabase.HasIgnoredChildren(localPath);

                // When the path differs, the scan covers the record's own local path recursively
                // and publishes unsynced unselected, pending and ignored entries, but not
                // deletions or synced unselected ones. Any non-junk result makes the rule match.
                IList<PathChange> pathChanges = await _folderScannerService
                    .Scan(new FolderScanRequest(fileSyncRecord.LocalPath)
                    {
                        FindChanges = true,
                        ScanChildren = true,
                        ScanSubFolders = true,
                        PublishNotSelectedSynced = false,
                        PublishNotSelectedUnsynced = true,
                        PublishPending = true,
                        PublishIgnored = true,
                        PublishDeletions = false,
                    },
                        cancellationToken)
                    .Where(x => !_fileSystemFilter.IsJunkFile(x.Path)).ToList();

                return pathChanges.Count > 0;
            }

            return false;
        }
    }
}

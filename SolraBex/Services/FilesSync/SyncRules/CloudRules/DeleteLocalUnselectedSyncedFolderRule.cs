/*
 * Decides whether a local folder should be deleted when the cloud reports a deletion under a
 * folder that selective sync leaves unselected. The record must describe a folder and the base
 * class must report it unselected. The folder then qualifies if it is empty, or if a recursive
 * scan reports no non-junk paths of the kinds this request asks the scanner to publish.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    // Deletes synced folders when remote deletion of unselected folder is encountered
    public class DeleteLocalUnselectedSyncedFolderRule : DeleteLocalUnselectedSyncedRuleBase
    {
        private readonly IFileSystemFilter _fileSystemFilter;
        private readonly IFolderScannerService _folderScannerService;

        public DeleteLocalUnselectedSyncedFolderRule([NotNull] LateBound<DeleteLocalFolderOperation> op,
            [NotNull] ISelectiveSyncService selectiveSyncService, [NotNull] IFileSystemFilter fileSystemFilter, 
            [NotNull] IFolderScannerService folderScannerService)
            : base(op, selectiveSyncService)
        {
            if (op == null)
                throw new ArgumentNullException("op");
            if (selectiveSyncService == null)
                throw new ArgumentNullException("selectiveSyncService");
            if (fileSystemFilter == null)
                throw new ArgumentNullException("fileSystemFilter");
            if (folderScannerService == null)
                throw new ArgumentNullException("folderScannerService");

            _fileSystemFilter = fileSystemFilter;
            _folderScannerService = folderScannerService;
        }

        public override async Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // The base would return true for a missing record, so this guard is what keeps
            // record-less calls from matching.
            if (fileSyncRecord == null)
                return false;

            // The record's TargetType is used instead of the cloud node's Kind, so cloudNode may
            // be null here.
            if (fileSyncRecord.TargetType != TargetType.Folder)
                return false;

            bool match = await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
            if (!match)
                return false;

            // An empty or null LocalPath skips this quick exit and goes straight to the scan.
            if (!string.IsNullOrEmpty(fileSyncRecord.LocalPath) && _fileSystemFilter.IsFolderEmpty(fileSyncRecord.LocalPath))
                return true;

            // The publish flags decide what blocks deletion. Unselected unsynced, pending and
            // ignored paths are reported, while unselected synced paths and deletions are not.
            // Junk paths are then filtered out.
            IList<PathChange> pathChanges = await _folderScannerService.Scan(new FolderScanRequest(fileSyncRecord.LocalPath)
            {
                FindChanges = true,
                ScanChildren = true,
                ScanSubFolders = true,
                PublishNotSelectedSynced = false,
                PublishNotSelectedUnsynced = true,
                PublishPending = true,
                PublishIgnored = true,
                PublishDeletions = false
            }, cancellationToken).Where(x => !_fileSystemFilter.IsJunkFile(x.Path)).ToList();

            // One reported pending file, for instance, gives Count 1 and no match.
            return pathChanges.Count == 0;
        }
    }
}

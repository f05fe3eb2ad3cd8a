/*
 * Matches synced cloud folders that are no longer selected, but only when the local folder can be
 * removed without leaving anything behind. After the base confirms the record is synced and the
 * node unselected, an empty local folder matches at once. Otherwise a recursive folder scan runs,
 * and the rule matches only if it reports nothing apart from junk files. Matches are bound to a
 * late-bound DeleteLocalFolderOperation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    [NullGuard(ValidationFlags.Arguments)]
    public class DeleteLocalUnselectedSyncedFolderCloudRule : DeleteSyncedLocalUnselectedCloudRuleBase
    {
        /// <summary>
        /// Answers both questions used here: whether a local folder is empty, and whether a scanned
        /// path is junk.
        /// </summary>
        private readonly IFileSystemFilter _fileFilter;
        /// <summary>
        /// Used for the recursive scan that looks for content still inside the local folder.
        /// </summary>
        private readonly IFolderScannerService _folderScannerService;

        public DeleteLocalUnselectedSyncedFolderCloudRule(LateBound<DeleteLocalFolderOperation> op,
            ISelectiveSyncService selectiveSyncService, IFileSystemFilter fileFilter, IFolderScannerService folderScannerService) : base(op, selectiveSyncService)
        {
            _fileFilter = fileFilter;
            _folderScannerService = folderScannerService;
        }

        public override async Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            // Both inputs are needed: the node to read its kind, and the record for its local path
            // and sync status.
            if (cloudNode == null || fileSyncRecord == null)
            {
                return false;
            }
            if (cloudNode.Kind == "FOLDER")
            {
                // The base returns false unless the record is Synced and the node is unselected.
                var isMatch = await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
                if (!isMatch)
                {
                    return false;
                }
                // Local node has children that need removed first or mirror will fail
                if (!string.IsNullOrEmpty(fileSyncRecord.LocalPath) && _fileFilter.IsFolderEmpty(fileSyncRecord.LocalPath))
                {
                    // An empty folder can be deleted straight away, which skips the more costly
                    // scan.
                    return true;
                }
                // Scans every child and subfolder for changes. It publishes pending, ignored and
                // not-selected-unsynced entries but not deletions or not-selected-synced ones.
                // Junk paths are dropped, and the observable is awaited as one complete list.
                var changes = await _folderScannerService.Scan(
                    new FolderScanRequest(fileSyncRecord.LocalPath)
                    {
                        PublishDeletions = false, 
                        FindChanges = true, 
                        ScanChildren = true, 
                        ScanSubFolders = true, 
                        PublishNotSelectedSynced = false, 
                        PublishNotSelectedUnsynced = true, 
                        PublishPending = true,
                        PublishIgnored = true
                    }, cancellationToken).Where(x => !_fileFilter.IsJunkFile(x.Path)).ToList();
                // Matches only when nothing is left. For example, a folder holding only a junk
                // file gives a count of 0 and matches, while one pending file gives 1 and does
                // not.
                return changes.Count == 0;
            }

            return false;
        }
    }
}

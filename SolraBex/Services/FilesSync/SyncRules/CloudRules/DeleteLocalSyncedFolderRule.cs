/*
 * Decides whether a local folder should be moved to trash after its cloud node was deleted, adding
 * folder checks to DeleteLocalSyncedRuleBase. A match needs a record, a cloud node of kind FOLDER
 * and a passing base check. The local folder must then either be empty according to the filter or
 * show no non-junk changes in a recursive scan.
 */
using System;
using Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.CloudRules
{
    // Deletes synced folders when remote deletion is encountered
    public class DeleteLocalSyncedFolderRule : DeleteLocalSyncedRuleBase
    {
        /// <summary>
        /// Decides both emptiness and which scanned paths count as junk and are ignored.
        /// </summary>
        private readonly IFileSystemFilter _fileFilter;
        private readonly IFolderScannerService _folderScannerService;

        public DeleteLocalSyncedFolderRule([NotNull] LateBound<MoveLocalFolderToTrashOperation> op, 
            [NotNull] INodeService nodeService, [NotNull] IFileSystemFilter fileFilter, 
            [NotNull] IFolderScannerService folderScannerService, [NotNull] IFileSystem fileSystem)
            : base(op, nodeService, fileSystem)
        {
            if (op == null)
                throw new ArgumentNullException("op");
            if (nodeService == null)
                throw new ArgumentNullException("nodeService");
            if (fileFilter == null)
                throw new ArgumentNullException("fileFilter");
            if (folderScannerService == null)
                throw new ArgumentNullException("folderScannerService");
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");

            _fileFilter = fileFilter;
            _folderScannerService = folderScannerService;
        }

        public override async Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, 
            FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
        {
            if (cloudNode == null)
                throw new ArgumentNullException("cloudNode");

            // Without a record there is no local path to inspect, so the rule declines.
            if (fileSyncRecord == null)
                return false;

            // This is checked before the base call, so non-folders never reach it.
            if (cloudNode.Kind != "FOLDER")
                return false;

            bool match = await base.IsMatch(cloudNode, lastSyncNode, fileSyncRecord, syncEvent, cancellationToken).ConfigureAwait(false);
            if (!match)
                return false;

            // An empty folder matches at once and needs no scan.
            if (_fileFilter.IsFolderEmpty(fileSyncRecord.LocalPath))
                return true;

            // Scans the folder, its children and subfolders for changes, drops paths the filter
            // calls junk, and awaits the whole sequence collected into one list.
            IList<PathChange> pathChanges = await _folderScannerService.Scan(new FolderScanRequest(fileSyncRecord.LocalPath)
            {
                ScanSubFolders = true,
                FindChanges = true,
                ScanChildren = true
            }, cancellationToken).Where(x => !_fileFilter.IsJunkFile(x.Path)).ToList();

            // A single remaining change, such as one new file in a subfolder, gives Count 1, so
            // the rule declines; only a change-free folder matches.
            return pathChanges.Count == 0;
        }
    }
}

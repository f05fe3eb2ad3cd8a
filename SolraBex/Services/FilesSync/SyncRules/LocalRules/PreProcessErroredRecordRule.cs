using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    //This rule has some side effects, it doesnt decide if the rule should stop the sync process or anything.
    //It is run for all records in an effort to make sure that our database corresponds with the FOS - if not we resolve the conflicts. 
    public class PreProcessErroredRecordRule : LocalRule
    {
        /// <summary>
        /// Constructed with no operation. IsMatch always returns false, so this rule only repairs
        /// records as a side effect and never selects an operation.
        /// </summary>
        private readonly ISyncPathMapper _syncPathMapper;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly IFileScannerService _fileScannerService;
        private readonly IFolderScannerService _folderScanner;

        public PreProcessErroredRecordRule(
            [NotNull] ISyncPathMapper syncPathMapper,
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] IFileScannerService fileScannerService,
            [NotNull] IFolderScannerService folderScanner) : base(null)
        {
            if (syncPathMapper == null) throw new ArgumentNullException("syncPathMapper", "[NullGuard] syncPathMapper is null.");
            if (filesSyncDatabase == null) throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            if (fileScannerService == null) throw new ArgumentNullException("fileScannerService", "[NullGuard] fileScannerService is null.");
            if (folderScanner == null) throw new ArgumentNullException("folderScanner", "[NullGuard] folderScanner is null.");
            _syncPathMapper = syncPathMapper;
            _filesSyncDatabase = filesSyncDatabase;
            _fileScannerService = fileScannerService;
            _folderScanner = folderScanner;
        }

        public override async Task<bool> IsMatch(
            [CanBeNull] Node cloudNode,
            [CanBeNull] Node lastSyncNode,
            [CanBeNull] FilesSyncRecord fileSyncRecord,
            SyncEvent syncEvent,
            CancellationToken cancellationToken)
        {
            if (fileSyncRecord == null) return false;
            // Only errored records are reset. All others pass through untouched.
            if (fileSyncRecord.Status != SyncStatus.Errored) return false;

            if (fileSyncRecord.LocalPath == null)
            {
                Assume.IsNotNull(cloudNode, "cloudNode", "cloudNode should not be null if fileSyncRecord is null");

                // A record without a local path gets the mapped local path of its cloud node. That
                // node is required here.
                string cloudPath = await _syncPathMapper.GetLocalPath(cloudNode).ConfigureAwait(false);
                fileSyncRecord.SetPath(cloudPath);
                // The last-synced node and LastSynced are cleared so the item is handled as not
                // yet downloaded.
                _filesSyncDatabase.DeleteNode(lastSyncNode, true); //If there is no local path then we should assume file has yet to be downloaded
                fileSyncRecord.LastSynced = null;
            }

            // Resets error state so the record is picked up again as unsynced.
            fileSyncRecord.CloudStatus = CloudStatus.Unsynced;
            fileSyncRecord.ErrorCode = TransferError.None;
            fileSyncRecord.DisplayPath = null;
            //Conflicting files will be deleted so that it will be sure to be marked as a new file and will be reuploaded
            bool saveSuccess = false;

            try
            {
                // The common path is a plain save, after which this rule still does not match.
                _filesSyncDatabase.SaveFile(fileSyncRecord);
                return false;
            }
            catch (UniqueConstraintViolationException e)
            {
                //This may happen because of unknown back-to-back deletion of a file that had never been synced before. In that case no cloud record is created for it. This usually happens when there is unknown delay between deleting the file and sync process finally occuring.
                App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.AttemptedFix, 1, e.Message);
                // Starts true so the loop below can AND in each delete result. Once a delete
                // fails, the remaining deletes and the final save are skipped by short-circuit
                // evaluation.
                saveSuccess = true;
                
                // Lists the records that clash with this one on the column the constraint
                // reported.
                var conflicting = _filesSyncDatabase.GetConflictingRecords(fileSyncRecord, e.Column);
                if (conflicting != null && conflicting.Count > 0)
                {
                    // Records with a default Id are skipped, so only stored rows are deleted.
                    foreach (var x in conflicting.Where(x => x.Id != default))
                    {
                        // Folder records are deleted with the folder flag set from their
                        // TargetType.
                        saveSuccess = saveSuccess && _filesSyncDatabase.DeleteFile(x, x.TargetType == TargetType.Folder, true);
                    }
                }

                saveSuccess = saveSuccess && _filesSyncDatabase.SaveFile(fileSyncRecord);

                if (saveSuccess && !string.IsNullOrEmpty(fileSyncRecord.LocalPath))
                {
                    switch (fileSyncRecord.TargetType)
                    {
                        case TargetType.File:
                            // After a successful repair, a file gets a single-file rescan so its
                            // current disk state is re-recorded.
                            _fileScannerService.RequestScan(new FileScanRequest(fileSyncRecord.LocalPath));
                            break;
                        case TargetType.Folder:
                            // A folder is rescanned with its subfolders and change detection,
                            // because its children may also be stale.
                            _folderScanner.RequestScan(new FolderScanRequest(fileSyncRecord.LocalPath)
                            {
                                FindChanges = true, ScanSubFolders = true
                            });
                            break;
                    }
                }

                if (!saveSuccess)
                {
                    // Logged only when a conflicting delete or the retried save failed. The
                    // exception is not rethrown and the rule still returns false.
                    App.WriteCrashLog(HealthMetrics.Crash.Operation, e, "[" + nameof(UniqueConstraintViolationException) + "][" + nameof(PreProcessErroredRecordRule) + "] Rule.IsMatch Exception");
                }
            }

            return false;
        }
    }
}

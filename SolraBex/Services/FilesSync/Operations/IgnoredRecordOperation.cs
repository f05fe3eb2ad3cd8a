/*
 * Marks a sync record as Ignored and transfers nothing: InternalRun succeeds at once. Persist sets
 * both status fields to Ignored, stamps StatusChanged and adds the NotSelected cloud flag, then
 * saves the record with its cloud node. Complete checks selective sync again, adds NotSelected
 * only for records that are not selected, and updates the stored status to Ignored with no error
 * and no retry reason.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class IgnoredRecordOperation : Operation
    {
        [NotNull] private readonly IFilesSyncDatabase _filesSyncDatabase;
        [NotNull] private readonly ISelectiveSyncService _selectiveSyncService;

        public IgnoredRecordOperation(
            [NotNull] IFilesSyncDatabase filesSyncDatabase,
            [NotNull] ILogger logger,
            [NotNull] ISelectiveSyncService selectiveSyncService)
            : base(filesSyncDatabase, logger)
        {
            if (filesSyncDatabase == null)
            {
                throw new ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (selectiveSyncService == null)
            {
                throw new ArgumentNullException("selectiveSyncService", "[NullGuard] selectiveSyncService is null.");
            }

            _filesSyncDatabase = filesSyncDatabase;
            _selectiveSyncService = selectiveSyncService;
        }

        protected override Task<bool> InternalRun(ISyncContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(result: true);
        }

        public override bool Persist()
        {
            FileRecord.ReportedStatus = SyncStatus.Ignored;
            FileRecord.Status = SyncStatus.Ignored;
            FileRecord.StatusChanged = DateTimeOffset.Now;
            // The OR keeps the existing cloud flags and adds NotSelected; applying it twice
            // changes nothing.
            FileRecord.CloudStatus = CloudStatus.NotSelected | FileRecord.CloudStatus;

            var res = FilesSyncDatabase.SaveFile(FileRecord, CloudNode); // cloud node is already saved by scanner
            return res;
        }

        /// <summary>
        /// Returns true for every exception, whatever its type.
        /// </summary>
        protected override bool Suspend(Exception exc)
        {
            return true;
        }

        public override bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            operationStatus = OperationStatus.Completed;

            // With no record there is nothing to update, and the preset Completed status stands.
            if (FileRecord == null)
            {
                return true;
            }

            // Unlike Persist, NotSelected is added only when selective sync does not select the
            // record.
            var selected = _selectiveSyncService.IsRecordSelected(FileRecord);
            if (!selected)
            {
                FileRecord.CloudStatus = CloudStatus.NotSelected | FileRecord.CloudStatus;
            }

            var updated = _filesSyncDatabase.UpdateStatus(
                FileRecord, SyncStatus.Ignored, DateTimeOffset.Now,
                TransferError.None, RetryReason.None);

            // A failed status update gives CompletedWithProblems and a false return.
            operationStatus = updated ? OperationStatus.Completed : OperationStatus.CompletedWithProblems;
            return updated;
        }


    }
}

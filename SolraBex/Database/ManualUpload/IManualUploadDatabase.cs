using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using OrderByClause = Amazon.CloudDrive.Database.ManualUpload.OrderByClause;

namespace Amazon.CloudDrive.Database.ManualUpload
{
  /// <summary>
  /// Upload queue shared by manual uploads and scheduled backups. Rows are partitioned by
  /// scheduleId, and "ManualUpload" is the id used for manual rows.
  /// </summary>
  public interface IManualUploadDatabase : ITransferDatabase
  {
    /// <summary>
    /// Save records to the transfer database
    /// </summary>
    int SaveUploadRecord(IList<UploadRecord> records);

    /// <summary>
    /// Save one record to the transfer database
    /// </summary>
    int SaveUploadRecord(UploadRecord record);

    /// <summary>
    /// Deletes a record from the DB based on the record id
    /// </summary>
    int DeleteUploadRecord(UploadRecord record);

    /// <summary>
    /// Removes queue rows for the given local paths within one schedule.
    /// </summary>
    void DeleteUploadRecordsForPaths(IEnumerable<string> paths, string scheduleId);

    /// <summary>
    /// Update a record's status in the transfer database to Status.Skipped and modfies statusChanged date to <see cref="statusChanged"/> 
    /// </summary>
    /// <param name="statusChanged">The date time of the most recent change to status</param>
    int SkipUploadRecord(UploadRecord record, DateTimeOffset statusChanged);

    /// <summary>
    /// Updates a record's status in the transfer database to Status.Waiting and modifies statusChanged date to <see cref="statusChanged"/> 
    /// </summary>
    /// <param name="statusChanged">The date time of the most recent change to status</param>
    int ResetSkippedUploadRecordToWaiting(UploadRecord record, DateTimeOffset statusChanged);
    bool SetProcessing(UploadRecord record, DateTimeOffset statusChanged);
    bool UpdateStatus(UploadRecord record, TransferStatus status, DateTimeOffset statusChanged, TransferError errorCode, RetryReason retryReason, Node node = null);
    bool ResetToWaiting(UploadRecord record, DateTimeOffset statusChanged, TransferError errorCode, RetryReason retryReason);
    int DeleteUploadRecordsForScheduleId(string scheduleId);
    /// <summary>
    /// Unlike DeleteUploadRecordsForScheduleId, this returns no count.
    /// </summary>
    void DeletePendingUploadsForSchedule(string scheduleId);
    /// <summary>
    /// Defaults to the manual partition, so scheduled rows are left alone unless their id is
    /// passed.
    /// </summary>
    int ClearCompleted(string scheduleId = "ManualUpload");
    /// <summary>
    /// Time at which deferred uploads for this schedule become eligible to run.
    /// </summary>
    DateTimeOffset GetUploadTimeForDeferredUploads(string scheduleId);
    int ResetDeferredUploadsForSchedule(string scheduleId);
    int RetryErroredRecords(out DateTimeOffset? statusChangeDate, string scheduleId = "ManualUpload");
    int RetryErroredRecord(UploadRecord record, DateTimeOffset statusChangeDate);
    /// <summary>
    /// Requeues rows set aside with TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads.
    /// </summary>
    int RetryIgnoredDueToPotentialConflictsWithiOSUploads();
    int CancelPendingUpload();
    /// <summary>
    /// The paired suspend and resume calls work through UploadSuspendedReason.SchedulePaused.
    /// </summary>
    int SuspendUploadsForSchedule(string scheduleId);
    int ResumeUploadsForSchedule(string scheduleId);
    int SuspendAllUploads();
    /// <summary>
    /// A null scheduleId resets every schedule, not just the manual one.
    /// </summary>
    int ResetNonFinalizedToWaiting(string scheduleId = null);
    /// <summary>
    /// Rewrites stored paths when an external drive mounts at a new location, so its rows still
    /// match files on disk.
    /// </summary>
    void UpdateExternalDrivePath(string scheduleId, string oldSchedulePath, string newSchedulePath);
    int CleanupBackupAndUploadsTable();
    int CleanupBackupAndUploadsTableForSchedule(string scheduleId);
    List<UploadRecord> GetUploadsByPartialPath(string partialPath);
    UploadRecord GetUploadRecordById(long id);
    UploadRecord GetUploadRecordByBackupId(long id);
    AutoSaveRecord GetBackupRecordById(long id);

    /// <summary>
    /// Gets a page of records
    /// </summary>
    /// <param name="cutOffDate">Optional.</param>
    /// <param name="count">Optional. returns all records if not provided</param>
    /// <param name="filterRetries">Optional. Filters by retry count</param>
    /// <param name="includeRetriableErrors">Includes errors that are known to be retriable if set to true</param>
    /// <param name="filterScheduleId">Should we filter by Schedule ID or not</param>
    /// <param name="scheduleId">ScheduleId defaults to ManualUpload</param>
    /// <param name="fileSizeFilter">Agrregate file size filter defaults to none</param>
    /// <param name="excludeDeferredUploads">Exludes deferred uploads from the result set</param>
    IReadOnlyCollection<UploadRecord> GetAll(
      // Start Time from which we want to read records.
      DateTimeOffset cutOffDate = new DateTimeOffset(),
      // Filter by transfer status
      TransferStatus? transferStatus = null,
      // Filter by errx code
      TransferError? transferError = null,
      // Restricts query result size to a particular number of records
      int? count = null,
      // Filter by retriable replies
      bool filterRetries = false,
      // Include errors that are known to be retriable
      bool includeRetriableErrors = false,
      // Extends query to include Schedule ID as well
      bool filterScheduleId = false,
      // Schedule id of the schedule requested
      string scheduleId = "ManualUpload",
      // Locking / unlocking
      UploadSuspendedReason? suspendedReason = null,
      // Filter by file size
      FileSizeFilter? fileSizeFilter = null,
      // Filter the query order
      OrderByClause? orderByClause = null,
      // Excluse deferred uploads from result set
      bool excludeDeferredUploads = false,
      // Exclude skipped records from result set
      bool excludeSkipped = false,
      // Filter by target type
      TargetType? targetType = null,
      // Filter by content type
      ContentType? contentType = null);

    IEnumerable<BackupTransferStatsValue> GetGlobalStats();

    /// <summary>
    /// scheduleId applies only when filterScheduleId is true.
    /// </summary>
    int GetRemainingFilesAndFoldersCount(bool filterScheduleId = false, string scheduleId = "ManualUpload", DateTimeOffset cuttOffDate = new DateTimeOffset());
    TransferRemainingStats GetTransferRemainingStats(bool filterScheduleId = false, string scheduleId = "ManualUpload", DateTimeOffset cutOffDate = new DateTimeOffset(), UploadSuspendedReason? suspendedReason = null);
    bool ResetLocalId(UploadRecord record);
    /// <summary>
    /// Passed by ref because the record is updated with the generated local id.
    /// </summary>
    bool GenerateLocalId(ref UploadRecord record);
    /// <summary>
    /// Marks the given nodes with RetryReason.Reupdate so they are uploaded again.
    /// </summary>
    int SetReupdateNodesToWaiting(List<string> reupdateNodeIds);
    int GetReupdateNodesRemaining();
    bool HasCompletedVideoUploads();
    /// <summary>
    /// limit caps how many multipart completions are polled at one time.
    /// </summary>
    IEnumerable<UploadRecord> GetCompletingMultipartUploads(int limit);
    IEnumerable<UploadRecord> GetManualMultipartUploads();
    IEnumerable<UploadRecord> GetScheduledMultipartUploads(string scheduleId);
  }
}

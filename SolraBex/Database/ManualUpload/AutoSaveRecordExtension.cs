/*
 * Copies an upload record's size, schedule, node, status, error code, target type, retry reason
 * and modified date onto an auto-save record, which then mirrors the upload's state.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    public static class AutoSaveRecordExtension
    {
        public static void SyncWith([NotNull] this AutoSaveRecord autoSaveRecord, [NotNull] UploadRecord uploadRecord)
        {
            if (autoSaveRecord == null) throw new System.ArgumentNullException(nameof(autoSaveRecord));
            if (uploadRecord == null) throw new System.ArgumentNullException(nameof(uploadRecord));

            autoSaveRecord.Size = uploadRecord.Size;
            autoSaveRecord.ScheduleId = uploadRecord.ScheduleId;
            autoSaveRecord.NodeId = uploadRecord.NodeId;
            autoSaveRecord.Status = uploadRecord.Status;
            autoSaveRecord.ErrorCode = uploadRecord.ErrorCode;
            autoSaveRecord.TargetType = uploadRecord.TargetType;
            autoSaveRecord.RetryReason = uploadRecord.RetryReason;
            // Stamped with the local clock rather than copied, so it moves on every sync even when
            // Status is unchanged.
            autoSaveRecord.StatusChanged = System.DateTimeOffset.Now;
            autoSaveRecord.ModifiedDate = uploadRecord.ModifiedDate;
        }
    }
}

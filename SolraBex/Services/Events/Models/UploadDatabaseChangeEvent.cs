/*
 * Upload counterpart of the download database events. UploadDatabaseChangeEvent carries the source
 * transfer database, and each subclass names one operation on it, including skipping and requeuing
 * skipped records, which have no download equivalent. Matching on UploadDatabaseChangeEvent or
 * TransferDatabaseRequerySuggestedEvent also catches every subclass.
 */
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class UploadDatabaseChangeEvent : TransferDatabaseRequerySuggestedEvent
    {
        public UploadDatabaseChangeEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    public class UploadDatabaseClearCompletedEvent : UploadDatabaseChangeEvent
    {
        public UploadDatabaseClearCompletedEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    /// <summary>
    /// Unlike the download retry event, this one also stores a schedule id, passed to the
    /// constructor and exposed read-only.
    /// </summary>
    public class UploadDatabaseRetryErroredRecordsEvent : UploadDatabaseChangeEvent, ITransferDatabaseRetryErroredRecordsEvent
    {
        public UploadDatabaseRetryErroredRecordsEvent([NotNull]ITransferDatabase source, [NotNull]string scheduleId) : base(source)
        {
            ScheduleId = scheduleId;
        }

        public string ScheduleId { get; }
    }
    public class UploadDatabaseCancelPendingEvent : UploadDatabaseChangeEvent
    {
        public UploadDatabaseCancelPendingEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    public class UploadDatabaseResetProcessingEvent : UploadDatabaseChangeEvent
    {
        public UploadDatabaseResetProcessingEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    public class UploadDatabaseSkippedRecordEvent : UploadDatabaseChangeEvent
    {
        public UploadDatabaseSkippedRecordEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    public class UploadDatabaseRequeueSkippedRecordEvent : UploadDatabaseChangeEvent
    {
        public UploadDatabaseRequeueSkippedRecordEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
}

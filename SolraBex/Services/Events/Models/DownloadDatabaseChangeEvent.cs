/*
 * Specializes the transfer-database requery event for downloads. DownloadDatabaseChangeEvent is
 * the general case, and each subclass names one operation (clear completed, cancel pending, retry
 * errored, reset processing) while carrying only the source database. A type test for
 * DownloadDatabaseChangeEvent therefore also matches every subclass.
 */
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class DownloadDatabaseChangeEvent : TransferDatabaseRequerySuggestedEvent
    {
        public DownloadDatabaseChangeEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    public class DownloadDatabaseClearCompletedEvent : DownloadDatabaseChangeEvent
    {
        public DownloadDatabaseClearCompletedEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    public class DownloadDatabaseCancelPendingEvent : DownloadDatabaseChangeEvent
    {
        public DownloadDatabaseCancelPendingEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    /// <summary>
    /// This is the only download event here that also implements
    /// ITransferDatabaseRetryErroredRecordsEvent, so it can be matched together with the upload
    /// retry event.
    /// </summary>
    public class DownloadDatabaseRetryErroredRecordsEvent : DownloadDatabaseChangeEvent, ITransferDatabaseRetryErroredRecordsEvent
    {
        public DownloadDatabaseRetryErroredRecordsEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
    public class DownloadDatabaseResetProcessingEvent : DownloadDatabaseChangeEvent
    {
        public DownloadDatabaseResetProcessingEvent([NotNull]ITransferDatabase source) : base(source)
        {
        }
    }
}

/*
 * Groups light events around enumeration: start and end markers for downloads, uploads and
 * schedules, plus a schedule backup scan request, a schedule suspension and an account state
 * change. IDownloadQueueEvent and IUploadQueueEvent tag which queue each event belongs to.
 * ScheduleSuspendedEvent extends TransferCanceledEvent rather than the enumerating base, and
 * AccountStateEvent stands apart from both.
 */
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.CloudDrive;

namespace Amazon.CloudDrive.Services.Events.Models
{
    //
    // Summary:
    //     Occurs when uploading/download starts and the document list starts being populated.
    public class TransferEnumeratingEvent : ICloudDriveEvent
    {
    }

    public class DownloadEnumeratingStartEvent : TransferEnumeratingEvent, IDownloadQueueEvent
    {
    }
    public class DownloadEnumeratingEndEvent : TransferEnumeratingEvent, IDownloadQueueEvent
    {
    }


    public class UploadEnumeratingStartEvent : TransferEnumeratingEvent, IUploadQueueEvent
    {
    }
    public class UploadEnumeratingEndEvent : TransferEnumeratingEvent, IUploadQueueEvent
    {
    }

    public class ScheduleEnumeratingEvent : TransferEnumeratingEvent, IUploadQueueEvent
    {
        public string ScheduleId { get; set; }
    }
    public class ScheduleBackupRequestQueueEvent : TransferEnumeratingEvent, IUploadQueueEvent
    {
        public BackupScanRequest ScanRequest { get; set; }
    }

    public class ScheduleEnumeratingStartEvent : ScheduleEnumeratingEvent { }
    public class ScheduleEnumeratingEndEvent : ScheduleEnumeratingEvent { }

    /// <summary>
    /// Inherits the remaining item and byte counts of a canceled transfer and adds the schedule it
    /// applies to.
    /// </summary>
    public class ScheduleSuspendedEvent : TransferCanceledEvent, IUploadQueueEvent
    {
        public string ScheduleId { get; set; }
    }

    public class AccountStateEvent : ICloudDriveEvent
    {
        public AccountStateEvent(AccountState state)
        {
            State = state;
        }

        public AccountState State { get; set; }
    }
}

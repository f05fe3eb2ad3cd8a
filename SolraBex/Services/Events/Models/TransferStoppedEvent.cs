namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Base for stop events; the subclass interfaces decide which queue's listeners get it.
    /// </summary>
    public class TransferStoppedEvent : ICloudDriveEvent
    {
        /// <summary>
        /// Whether the transfer was closed due to known error or explicitly by the customer.
        /// </summary>
        public bool ErrorOccured { get; set; }

        /// <summary>
        /// The number of items that were transferred before the process was closed.
        /// </summary>
        public int RemainingCount { get; set; }
        
        /// <summary>
        /// User stopped the transfer
        /// </summary>
        public bool Canceled { get; set; }
    }

    /// <summary>
    /// Marked as an upload queue event, so it reaches the same listeners as UploadStoppedEvent.
    /// </summary>
    public class ScheduleStoppedEvent : TransferStoppedEvent, IUploadQueueEvent
    {
    }

    /// <summary>
    /// Marked as a sync queue event.
    /// </summary>
    public class SyncStoppedEvent : TransferStoppedEvent, ISyncQueueEvent
    {

    }

    public class UploadStoppedEvent : TransferStoppedEvent, IUploadQueueEvent
    {
    }

    /// <summary>
    /// Marked as a download queue event.
    /// </summary>
    public class DownloadStoppedEvent : TransferStoppedEvent, IDownloadQueueEvent
    {
    }
}

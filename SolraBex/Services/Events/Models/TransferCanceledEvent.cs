namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Reports a cancelled transfer with item and byte counts; both default to zero when not set.
    /// </summary>
    public class TransferCanceledEvent : ICloudDriveEvent
    {
        /// <summary>
        /// The number of items that were transferred before the process was closed.
        /// </summary>
        public int RemainingCount { get; set; }

        /// <summary>
        /// The number of bytes that were transferred before the process was closed.
        /// </summary>
        public long RemainingBytes { get; set; }
    }

    public class UploadCanceledEvent : TransferCanceledEvent, IUploadQueueEvent
    {
    }

    public class DownloadCanceledEvent : TransferCanceledEvent, IDownloadQueueEvent
    {
    }
}

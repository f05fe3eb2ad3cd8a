/*
 * Performance record for a finished file transfer. All fields are settable and filled by the
 * producer. The five subclasses differ only in the HealthName they report.
 */
using System;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public abstract class FileTransferCompletedEvent : IPerformanceEvent
    {
        public abstract string HealthName { get; }

        /// <summary>
        /// Dividing bytes per second by 125000 gives megabits per second. For example, Bps
        /// 2,500,000 shows 20.00 Mbps, and TimeInMilliseconds 1500 shows 00:00:01.5000000.
        /// </summary>
        public override string ToString() => $"Completed: {Bps / 125000d:F2} Mbps - {TimeSpan.FromMilliseconds(TimeInMilliseconds)} - {FilePath}";

        public bool Success { get; set; }

        public long TransmittedBytes { get; set; }

        public long TotalBytes { get; set; }

        public long TimeInMilliseconds { get; set; }

        public long Bps { get; set; }

        public bool ImageType { get; set; }

        public bool VideoType { get; set; }

        public string FilePath { get; set; }
    }

    public class FileBackupCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => "BackupUploads";
    }

    public class FileUploadCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => "Uploads";
    }

    public class FileDownloadCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => "Downloads";
    }

    public class FileSyncUploadCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => "SyncUploads";
    }

    public class FileSyncDownloadCompletedEvent : FileTransferCompletedEvent
    {
        public override string HealthName => "SyncDownloads";
    }
}

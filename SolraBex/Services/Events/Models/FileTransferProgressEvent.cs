/*
 * Progress snapshot for a file transfer that also acts as its own change notifier. The producer
 * updates the settable fields and then calls ChangeFinished, which pushes this same instance to
 * subscribers of Changed. Subscribed reports whether any subscriber is attached.
 */
using System;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class FileTransferProgressEvent : IPerformanceEvent
    {
        private readonly SubjectLite<FileTransferProgressEvent> _changed;

        public FileTransferProgressEvent()
        {
            _changed = new SubjectLite<FileTransferProgressEvent>();
        }

        public bool Subscribed => _changed.Subscribers > 0;

        /// <summary>
        /// This is true once PositionBytes equals TotalBytes exactly, including when both are zero.
        /// </summary>
        public bool IsCompleted => PositionBytes == TotalBytes;

        public long BytesRead { get; set; }

        public long PositionBytes { get; set; }

        public long TotalBytes { get; set; }

        public long TimeInMilliseconds { get; set; }

        public long Bps { get; set; }

        public string FilePath { get; set; }

        public void ChangeFinished() => _changed.OnNext(this);

        public IObservable<FileTransferProgressEvent> Changed => _changed;

        /// <summary>
        /// The percentage is PositionBytes over TotalBytes, so 512 of 2048 shows 25.00 percent.
        /// With TotalBytes at 0, the double division yields NaN or infinity instead of throwing.
        /// </summary>
        public override string ToString() => $"Progress: {Bps / 125000d:F2} Mbps - {(double)PositionBytes / TotalBytes:P2} - {TimeSpan.FromMilliseconds(TimeInMilliseconds)} - {FilePath}";
    }

    public class FileUploadProgressEvent : FileTransferProgressEvent
    {
        public FileUploadProgressEvent() : base() { }
    }

    public class FileDownloadProgressEvent : FileTransferProgressEvent
    {
        public FileDownloadProgressEvent() : base() { }
    }
}

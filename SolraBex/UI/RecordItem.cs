using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// A row of the transfer and backup views, built once from a queue record. Only the progress
    /// and remaining time change afterwards, fed by the transfer's progress events.
    /// </summary>
    public abstract class RecordItem : ReactiveLiteObject, IDisplayItem
    {
        private static readonly TimeSpan NoEstimate = TimeSpan.FromSeconds(-1);

        private IDisposable _progressSubscription;
        private double _progress;
        private TimeSpan _remainingTimeInSeconds = NoEstimate;

        protected RecordItem([NotNull] IRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            Id = record.Id;
            NodeId = record.NodeId;
            ParentId = record.ParentId;
            ScheduleId = record.ScheduleId;
            FriendlyName = record.FriendlyName;
            FullPath = record.Path;
            SizeBytes = record.Size;
            LastModifiedDate = record.ModifiedDate;
            SortDate = record.SortDate;
            Status = record.Status;
            ErrorCode = record.ErrorCode;
            TargetType = record.TargetType;
            RetryReason = record.RetryReason;
            _progress = Status == TransferStatus.Completed ? 1d : 0d;
        }

        public long Id { get; }

        public string NodeId { get; }

        public string ParentId { get; }

        public string ScheduleId { get; }

        public string FriendlyName { get; }

        public string FullPath { get; }

        public long SizeBytes { get; }

        public DateTimeOffset LastModifiedDate { get; }

        public DateTimeOffset SortDate { get; }

        public TransferStatus Status { get; }

        public TransferError ErrorCode { get; }

        public TargetType TargetType { get; }

        public RetryReason RetryReason { get; }

        /// <summary>
        /// A failed attempt that will be tried again: still queued, but with an error recorded.
        /// </summary>
        public bool RetryNeedsUserAttention =>
            ErrorCode != TransferError.None && (Status == TransferStatus.Waiting || Status == TransferStatus.Retrying);

        public bool ErrorNeedsUserAttention => RetryNeedsUserAttention;

        public UserStatus UserStatus => RetryNeedsUserAttention ? UserStatus.NeedsUserAttention : Status.ToUserStatus();

        public bool ShowLastModifiedDate => true;

        public bool ShowEmptySize => TargetType == TargetType.Folder;

        /// <summary>
        /// Only a transferred item can be opened; subclasses add their own conditions.
        /// </summary>
        public virtual bool CanViewItem => Status == TransferStatus.Completed;

        public abstract string StatusString { get; }

        public abstract string StatusToolTip { get; }

        public virtual string DisplayStatusString => StatusString;

        /// <summary>
        /// Share of the file transferred, from 0 to 1.
        /// </summary>
        public double Progress
        {
            get => _progress;
            private set => RaiseAndSetIfChanged(ref _progress, value);
        }

        /// <summary>
        /// Minus one second while there is no estimate.
        /// </summary>
        public TimeSpan RemainingTimeInSeconds
        {
            get => _remainingTimeInSeconds;
            private set => RaiseAndSetIfChanged(ref _remainingTimeInSeconds, value);
        }

        public CloudDriveLink GetWebLink()
        {
            if (ErrorCode == TransferError.NeedsPhotoLibraryPermissions)
            {
                return CloudDriveLink.PhotosSystemPreferencePane;
            }

            return TargetType == TargetType.Folder
                ? CloudDriveLink.GetDriveLinkForFolders(NodeId)
                : CloudDriveLink.GetDriveLinkForFiles(NodeId, ParentId);
        }

        /// <summary>
        /// Follows the given progress event until the transfer completes; a later event replaces
        /// the earlier one.
        /// </summary>
        public void SubscribeForProgress([NotNull] FileTransferProgressEvent progress)
        {
            if (progress == null) throw new ArgumentNullException(nameof(progress));

            _progressSubscription?.Dispose();
            _progressSubscription = progress.Changed.Subscribe(OnProgress);
        }

        private void OnProgress(FileTransferProgressEvent p)
        {
            if (p.TotalBytes > 0)
            {
                Progress = Math.Min(1d, (double)p.PositionBytes / p.TotalBytes);
            }

            // Bps counts bits per second.
            RemainingTimeInSeconds = p.Bps > 0
                ? TimeSpan.FromSeconds(Math.Ceiling((p.TotalBytes - p.PositionBytes) * 8d / p.Bps))
                : NoEstimate;

            if (p.IsCompleted)
            {
                _progressSubscription?.Dispose();
                _progressSubscription = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _progressSubscription?.Dispose();
                _progressSubscription = null;
            }

            base.Dispose(disposing);
        }
    }
}

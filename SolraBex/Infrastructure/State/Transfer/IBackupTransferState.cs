namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    using Stats;

    /// <summary>
    /// Interface for reporting the backup transfer states.
    /// </summary>
    public interface IBackupTransferState : ITransferState {
        /// <summary>
        /// Gets the photo stats for this backup.
        /// </summary>
        ITransferStats PhotoStats { get; }

        /// <summary>
        /// Gets the video stats for this backup.
        /// </summary>
        ITransferStats VideoStats { get; }

        /// <summary>
        /// Gets the other files (non-photo/video) stats for this backup.
        /// </summary>
        ITransferStats OtherStats { get; }
    }
}

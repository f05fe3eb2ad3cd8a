namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats {
    using System.ComponentModel;

    /// <summary>
    /// Interface for maintaining transfer statistics.
    /// </summary>
    public interface ITransferStats : INotifyPropertyChanging, INotifyPropertyChanged {
        /// <summary>
        /// Gets or sets the number of in-progress transfers.
        /// </summary>
        int InProgressCount { get; set; }

        /// <summary>
        /// Gets or sets the number of queued transfers.
        /// </summary>
        int QueuedCount { get; set; }

        /// <summary>
        /// Gets or sets the number of failed transfers.
        /// </summary>
        int FailedCount { get; set; }

        /// <summary>
        /// Gets or sets the number of completed transfers.
        /// </summary>
        int CompletedCount { get; set; }

        /// <summary>
        /// Gets or sets the number of canceled transfers.
        /// </summary>
        int CanceledCount { get; set; }

        /// <summary>
        /// Gets or sets the number of suspended transfers.
        /// </summary>
        int SuspendedCount { get; set; }

        /// <summary>
        /// Gets or sets the cumulative size of in-progress transfers in bytes.
        /// </summary>
        long InProgressBytes { get; set; }

        /// <summary>
        /// Gets or sets the cumulative size of queued transfers in bytes.
        /// </summary>
        long QueuedBytes { get; set; }

        /// <summary>
        /// Gets or sets the cumulative size of failed transfers in bytes.
        /// </summary>
        long FailedBytes { get; set; }

        /// <summary>
        /// Gets or sets the cumulative size of completed transfers in bytes.
        /// </summary>
        long CompletedBytes { get; set; }

        /// <summary>
        /// Gets or sets the cumulative size of canceled transfers in bytes.
        /// </summary>
        long CanceledBytes { get; set; }

        /// <summary>
        /// Gets or sets the cumulative size of suspended transfers in bytes.
        /// </summary>
        long SuspendedBytes { get; set; }

        /// <summary>
        /// Gets the total count of in-progress, queued, and suspended transfers.
        /// </summary>
        int RemainingCount { get; }

        /// <summary>
        /// Gets the total size in bytes of in-progress, queued, and suspended transfers.
        /// </summary>
        long RemainingBytes { get; }

        /// <summary>
        /// Gets the total count of all transfers (remaining + failed + completed + canceled)
        /// </summary>
        int TotalCount { get; }

        /// <summary>
        /// Gets the total size of all transfers in bytes,
        /// </summary>
        long TotalBytes { get; }

        /// <summary>
        /// Clears all transfer stats, resetting all counts and bytes to initial state.
        /// </summary>
        void Clear();

        /// <summary>
        /// Updates the transfer stats based on the state and size of the transfer.
        /// </summary>
        void Update(TransferStatsValue value);
    }
}

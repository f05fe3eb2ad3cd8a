namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    using Amazon.CloudDrive.Diagnostics.Xray;
    using Amazon.CloudDrive.Infrastructure.State.Workers;
    using JetBrains.Annotations;

    /// <summary>
    /// Interface for managing global state for file transfers.
    /// </summary>
    public interface IGlobalTransferState : ITransferState, IXrayReport {
        /// <summary>
        /// Re-evaluate the global backup state.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Get the state of the stopped/paused worker.
        /// </summary>
        [CanBeNull]
        IPausableWorkerState WorkerState { get; }

        /// <summary>
        /// Clear the global backup and file stats.
        /// </summary>
        void Clear();
    }
}

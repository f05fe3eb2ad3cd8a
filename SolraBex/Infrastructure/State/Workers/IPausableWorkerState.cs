namespace Amazon.CloudDrive.Infrastructure.State.Workers {
    /// <summary>
    /// Represents the state of a worker that can be paused.
    /// </summary>
    public interface IPausableWorkerState : IWorkerState {
        /// <summary>
        /// Gets the source of the current pause.
        /// </summary>
        PauseSource PauseSource { get; }

        /// <summary>
        /// Updates the state and the pause source of the worker.
        /// </summary>
        void Refresh(AggregatedWorkerState state, PauseSource pauseSource = PauseSource.None);
    }
}

namespace Amazon.CloudDrive.Infrastructure.State.Workers {
    using System;

    /// <summary>
    /// The aggregate worker state is made up of individual worker states.
    /// </summary>
    /// <remarks>
    /// The bit mask is used to make aggregation and comparison very efficient.
    /// Feasible states:
    /// Running
    /// Paused
    /// Stopped
    /// Transitioning
    /// </remarks>
    [Flags]
    public enum AggregatedWorkerState {
        /// <summary>
        /// Transitioning is 0, so HasFlag(Transitioning) matches every state. Compare it with
        /// equality.
        /// </summary>
        Transitioning = 0x0,
        Running = 0x1,
        Paused = 0x2,
        Stopped = 0x4,
        /// <summary>
        /// 0xC is Stopped (0x4) plus bit 0x8, so HasFlag(Stopped) is also true for ForceStopped.
        /// </summary>
        ForceStopped = 0xC
    }
}

namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    using System;

    /// <summary>
    /// Describes the end-to-end aggregated backup state.
    /// </summary>
    [Flags]
    public enum AggregatedBackupTransferState {
        /// <summary>
        /// Flags value: scheduled is bit 1 and one-time is bit 2. ScheduledAndOneTimeBackups is 3,
        /// the same as 1 | 2.
        /// </summary>
        NoBackups = 0,
        ScheduledBackups = 1,
        OneTimeBackups = 2,
        ScheduledAndOneTimeBackups = 3
    }
}

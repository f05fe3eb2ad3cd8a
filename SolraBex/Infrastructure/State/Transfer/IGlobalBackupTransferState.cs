namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Provides container for global backup transfer statistics.
    /// </summary>
    public interface IGlobalBackupTransferState : IGlobalTransferState {
        /// <summary>
        /// Gets the backup transfer state for in-flight one-time backups.
        /// </summary>
        IBackupTransferState OneTimeBackupTransferState { get; }

        /// <summary>
        /// Gets a dictionary of scheduled transfer states where the key is the transfer schedule id and the value is the transfer state for the given schedule.
        /// </summary>
        IDictionary<string, IScheduledBackupTransferState> ScheduledBackupTransferStates { get; }

        /// <summary>
        /// Gets the aggregated backup state based on the state of the transfers(oneTime and scheduled).
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        AggregatedBackupTransferState AggregatedBackupTransferState { get; }

        /// <summary>
        /// Gets the observable that monitors what category of backups (scheduled or one-time) changed its state.
        /// </summary>
        [JsonIgnore]
        IObservable<BackupStateChange> OnBackupStateChanged { get; }

        /// <summary>
        /// Gets whether scheduled transfers are paused for app update.
        /// </summary>
        bool ScheduledBackupsPaused { get; }
    }
}

namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    using Amazon.CloudDrive.Database;
    using Amazon.CloudDrive.Database.ManualUpload;
    using Amazon.CloudDrive.Services.Schedules;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Interface for global file transfer state for a scheduled backup
    /// </summary>
    public interface IScheduledBackupTransferState : IBackupTransferState {
        /// <summary>
        /// Gets the unique identifier of the scheduled backup.
        /// </summary>
        string ScheduleId { get; }

        /// <summary>
        /// Gets boolean to indicate whether the schedule is paused by user.
        /// </summary>
        bool Paused { get; }

        /// <summary>
        /// Gets latest error state for the schedule.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        ScheduleError Error { get; }

        /// <summary>
        /// Gets state of the current scan request
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        ScanRequestState ScanState { get; }

        /// <summary>
        /// Re-evaluates the transfer state for a given schedule.
        /// </summary>
        void RefreshState(
            IScheduleRecord record = null,
            ScanRequestState scanRequestState = ScanRequestState.NotRequested);
    }
}

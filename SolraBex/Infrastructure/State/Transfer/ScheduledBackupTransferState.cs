using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    /// <summary>
    /// "A scheduled backup" in this context refers to any scheduled backup job on the system. The term "backup job"
    /// is nebulous because there's a backup defined as having both a scheduled element to it and a file system
    /// filter element which allows a user to specify that this is allowed to be anything from an entire drive to
    /// a specific file, and anything in between.
    /// Backup jobs as seen in this namespace are actually referring to scheduled backups only.
    /// </summary>
    public class ScheduledBackupTransferState: BackupTransferState, IScheduledBackupTransferState
    {
        private bool _paused;
        private ScheduleError _error;
        private ScanRequestState _scanState;

        public ScheduledBackupTransferState([NotNull] string scheduleId,
                                            [NotNull] string path,
                                            bool pause = false,
                                            ScheduleError error = ScheduleError.None)
        {
            ScheduleId = scheduleId;
            Path = path;
            _paused = pause;
            _error = error;
        }

        public string ScheduleId { get; }

        public bool Paused
        {
            get => _paused;
            private set => this.RaiseAndSetIfChanged(ref _paused, value);
        }

        public ScheduleError Error
        {
            get => _error;
            private set => this.RaiseAndSetIfChanged(ref _error, value);
        }

        public ScanRequestState ScanState
        {
            get => _scanState;
            private set => this.RaiseAndSetIfChanged(ref _scanState, value);
        }

        public string Path { get; }

        /// <inheritdoc />
        public void RefreshState(IScheduleRecord record = null, ScanRequestState scanRequestState = ScanRequestState.NotRequested)
        {
            // A null record leaves Paused and Error unchanged; only ScanState is always
            // overwritten.
            if (record != null)
            {
                Paused = record.IsPaused;
                Error = record.ErrorCode;
            }

            // ScanState is overwritten even when no scan state is passed; it then falls back to
            // NotRequested.
            ScanState = scanRequestState;
        }

    }
}

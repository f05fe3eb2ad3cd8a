/*
 * Pairs a path whose watcher failed with the schedule error it caused.
 */
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.Schedules
{
    public struct BackupWatcherError
    {
        public string Path { get; set; }
        public ScheduleError ErrorCode { get; set; }
    }
}

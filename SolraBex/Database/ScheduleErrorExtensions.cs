namespace Amazon.CloudDrive.Database
{
    public static class ScheduleErrorExtensions
    {
        /// <summary>
        /// A missing external drive is the one hard error: the schedule cannot run until the drive
        /// is back. The other errors are soft and the schedule keeps being retried.
        /// </summary>
        public static bool IsRetriable(this ScheduleError error) => error != ScheduleError.ExternalDriveMissing;
    }
}

/*
 * One change seen under a watched backup folder: the affected path, whether it is a file or
 * folder, and its schedule.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Services.Schedules
{
    public class BackupWatcherChange
    {
        public string FileSystemPath { get; set; }
        public TargetType TargetType { get; set; }
        public IScheduleRecord BackupRecord { get; set; }
    }
}

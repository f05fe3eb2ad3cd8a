/*
 * Adds to auto-save change detection a check of whether the given changes count for a backup scan
 * type.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.Schedules;

namespace Amazon.CloudDrive.Services.Enumeration
{
    public interface IBackupFileChangeDetector : IFileChangeDetector<IAutoSaveRecord>
    {
        bool HasChanged(ChangeIndicator changes, BackupScanType backupScanType);
    }
}

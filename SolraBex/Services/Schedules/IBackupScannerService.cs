/*
 * Takes backup scan requests synchronously, and asynchronously creates and scans a default backup
 * for a path.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Schedules
{
    public interface IBackupScannerService
    {
        void RequestScan(BackupScanRequest backupScanRequest);

        Task CreateAndScanDefaultBackup(string path);
    }
}

/*
 * Two scan kinds with implicit values 0 and 1, so QuickScan is the default value.
 */
namespace Amazon.CloudDrive.Services.Schedules
{
    public enum BackupScanType
    {
        QuickScan,
        DeepScan
    }
}

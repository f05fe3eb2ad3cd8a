/*
 * Modes of the backup configuration view, where Create is the default.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public enum BackupConfigurationMode
    {
        Create,
        Edit,
        AutoConnect
    }
}

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public interface IBackupConfigurationWindowService : IAsyncWindowService<BackupConfigurationParams>
    {
    }
}

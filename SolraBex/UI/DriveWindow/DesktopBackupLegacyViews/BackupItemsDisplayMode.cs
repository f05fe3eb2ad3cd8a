/*
 * Two ways to show backup items, where List is 0 and therefore the default.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public enum BackupItemsDisplayMode
    {
        List,
        DrillDown
    }
}

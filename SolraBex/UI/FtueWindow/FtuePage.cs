/*
 * First-run pages, each tagged with a fixed AnalyticsType string.
 */
namespace Amazon.CloudDrive.UI.FtueWindow
{
    public enum FtuePage
    {
        [AnalyticsType("welcome")]
        Welcome,
        [AnalyticsType("configure_default_folders")]
        ConfigureDefaultFolders
    }
}

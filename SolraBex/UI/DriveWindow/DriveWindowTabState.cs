/*
 * Two tab states, where EmptyState is 0 and therefore the default.
 */
namespace Amazon.CloudDrive.UI.DriveWindow
{
    public enum DriveWindowTabState
    {
        EmptyState,
        MainTab
    }
}

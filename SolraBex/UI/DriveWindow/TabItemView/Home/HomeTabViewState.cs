/*
 * Four home tab view states, where ShowingMainView is the default.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home
{
    public enum HomeTabViewState
    {
        ShowingMainView,
        ShowingEmptyView,
        ShowingColdBootingView,
        ShowingLoadingView
    }
}

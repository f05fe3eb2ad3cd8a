/*
 * Records where the drive window was opened from. Each member carries its own AnalyticsType
 * string, which does not depend on the member name.
 */
namespace Amazon.CloudDrive.UI.DriveWindow
{
    public enum DriveWindowLaunchSource
    {
        [AnalyticsType("unknown")]
        Unknown,
        [AnalyticsType("menubar")]
        FromMenubar,
        [AnalyticsType("autoplay")]
        FromAutoplay,
        [AnalyticsType("dockicon")]
        FromDockIcon,
        /// <summary>
        /// FromStatusPopup is tagged activity_overlay, so its analytics string differs from its
        /// name.
        /// </summary>
        [AnalyticsType("activity_overlay")]
        FromStatusPopup,
        [AnalyticsType("navmenu")]
        FromNavMenu
    }
}

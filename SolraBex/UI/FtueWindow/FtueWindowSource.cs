/*
 * How the first-run window was opened, each source tagged for analytics.
 */
namespace Amazon.CloudDrive.UI.FtueWindow
{
    public enum FtueWindowSource
    {
        [AnalyticsType("first_time_onboarding")]
        FirstTimeOpened,

        [AnalyticsType("get_started")]
        GetStarted
    }
}

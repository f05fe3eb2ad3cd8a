/*
 * Entry points into selective sync, each tagged for analytics.
 */
namespace Amazon.CloudDrive.UI.SelectiveSync
{
    public enum SelectiveSyncWindowSource
    {
        [AnalyticsType("onboarding")]
        Onboarding,

        [AnalyticsType("preferences")]
        Preferences
    }
}

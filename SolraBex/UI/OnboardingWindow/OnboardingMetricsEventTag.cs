namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    /// <summary>
    ///     Event tag specific to Onboarding page
    /// </summary>
    public enum OnboardingMetricsEventTag
    {
        [AnalyticsType("next")]
        Next,
        /// <summary>
        /// Analytics strings are snake case and must stay stable when members are renamed.
        /// </summary>
        [AnalyticsType("skip_sync_settings")]
        SkipSyncSettings,
        [AnalyticsType("sync_settings")]
        SyncSettings,
        [AnalyticsType("done")]
        Done
    }
}

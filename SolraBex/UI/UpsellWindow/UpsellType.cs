/*
 * Reasons an upsell is shown, each tagged with an AnalyticsType string that stays fixed if the
 * member is renamed. Values run from 0 to 4 in declared order.
 */
namespace Amazon.CloudDrive.UI.UpsellWindow
{
    public enum UpsellType
    {
        [AnalyticsType("first_video_upload")]
        FirstVideoUpload,

        [AnalyticsType("oversaturated_upload_queue")]
        OversaturatedUploadQueue,

        [AnalyticsType("near_quota")]
        NearQuota,

        [AnalyticsType("over_quota_upload")]
        OverQuotaUpload,
        
        [AnalyticsType("home_tab")]
        HomeTab
    }
}

/*
 * Read-only campaigns keyed by string, plus an interval in days between campaigns.
 */
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.Feedback
{
    public interface IFeedbackCampaignSettings
    {
        IDictionary<string, FeedbackCampaign> Campaigns { get; }
        int IntervalBetweenFeedbackCampaignInDays { get; }
    }
}

/*
 * Holds a replaceable dictionary of the latest campaign stats, keyed by string.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services.Feedback
{
    public interface IFeedbackCampaignInteractions
    {
        IDictionary<string, FeedbackCampaignStats> LatestInteraction { get; set; }
    }
}

/*
 * Immutable ICloudDriveEvent whose only data is the campaign trigger string given at construction.
 */
namespace Amazon.CloudDrive.Services.Feedback
{
    using Amazon.CloudDrive.Services.Events;

    public class FeedbackRequestEvent : ICloudDriveEvent
    {
        public FeedbackRequestEvent(string trigger)
        {
            CampaignTrigger = trigger;
        }

        public string CampaignTrigger { get; }
    }
}

/*
 * Pairs a feedback campaign with the rating given for it; both are fixed at construction.
 */
namespace Amazon.CloudDrive.Services.Feedback
{
    public class FeedbackResult
    {
        public FeedbackResult(FeedbackCampaign campaign, int rating)
        {
            Campaign = campaign;
            Rating = rating;
        }

        public FeedbackCampaign Campaign { get; }
        public int Rating { get; }
    }
}

using Amazon.CloudDrive.Services.Feedback;

namespace Amazon.CloudDrive.UI.Feedback
{
    public interface IFeedbackViewService
    {
        /// <summary>
        /// One campaign per call; what is shown depends on the campaign passed.
        /// </summary>
        void Show(FeedbackCampaign feedbackCampaign);
    }
}

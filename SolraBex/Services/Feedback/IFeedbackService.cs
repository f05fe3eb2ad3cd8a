namespace Amazon.CloudDrive.Services.Feedback
{
    /// <summary>
    /// Used to publish feedback
    /// </summary>
    public interface IFeedbackService
    {

        /// <summary>
        /// Sends feedback
        /// </summary>
        /// <param name="feedbackResult">The results from a campaign</param>
        void SendFeedback(FeedbackResult feedbackResult);

        /// <summary>
        /// Takes the campaign object, while RequestFeedback takes the identifier string.
        /// </summary>
        void Cancel(FeedbackCampaign campaignIdentifier);

        void RequestFeedback(string campaignIdentifier);
    }
}

/*
 * Declares the operation that shows a feedback prompt for a campaign. The implementation checks
 * the argument and hands the campaign to the drive window service's ShowFeedback.
 */
using System;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Feedback
{
    public interface IFeedbackViewService
    {
        void Show([NotNull] FeedbackCampaign feedbackCampaign);
    }

    public class FeedbackViewService : IFeedbackViewService
    {
        private readonly IDriveWindowService _driveWindowService;

        public FeedbackViewService(
            [NotNull] IDriveWindowService driveWindowService)
        {
            if (driveWindowService == null) throw new ArgumentNullException(nameof(driveWindowService));

            _driveWindowService = driveWindowService;
        }

        public void Show([NotNull] FeedbackCampaign feedbackCampaign)
        {
            // Null is rejected here rather than being passed on to the window service.
            if (feedbackCampaign == null) throw new ArgumentNullException(nameof(feedbackCampaign));

            _driveWindowService.ShowFeedback(feedbackCampaign);
        }
    }
}

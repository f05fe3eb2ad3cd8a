/*
 * Handles a FeedbackRequestEvent by passing its campaign trigger to the feedback service. A null
 * event throws ArgumentNullException.
 */
using Amazon.CloudDrive.Services.Feedback;
using JetBrains.Annotations;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class FeedbackRequestEventHandler : AsyncCloudDriveEventHandler<FeedbackRequestEvent>
    {
        private readonly IFeedbackService _feedbackService;

        public FeedbackRequestEventHandler([NotNull] IFeedbackService feedbackService)
        {
            _feedbackService = feedbackService;
        }

        /// <summary>
        /// The method is async but awaits nothing, so the request runs synchronously. The
        /// null-argument exception surfaces through the returned Task rather than at the call.
        /// </summary>
        public override async Task OnNext(FeedbackRequestEvent value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _feedbackService.RequestFeedback(value.CampaignTrigger);
        }
    }
}

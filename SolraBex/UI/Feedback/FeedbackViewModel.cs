/*
 * Holds the state of one feedback campaign prompt: its title, the selected star rating and three
 * commands. Submitting sends a result carrying the rating to the feedback service, and cancelling
 * reports the cancellation to it. Both then call the close action supplied by the creator.
 */
using Amazon.CloudDrive.UI.Commands;
using System;
using System.Windows.Input;
using Amazon.CloudDrive.Services.Feedback;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.UI.Feedback
{
    public class FeedbackViewModel : ReactiveLiteObject
    {
        private readonly FeedbackCampaign _feedbackCampaign;
        private readonly IFeedbackService _feedbackService;
        private readonly Action _closeAction;
        private readonly ILogger _log;

        /// <summary>
        /// Null until a rating has been selected; Submit sends 0 in that case.
        /// </summary>
        private int? _selectedRating;

        public FeedbackViewModel(
            [NotNull] FeedbackCampaign feedbackCampaign,
            [NotNull] IFeedbackService feedbackService,
            [NotNull] Action closeAction,
            [NotNull] ILogger log)
        {
            if (feedbackCampaign == null) throw new ArgumentNullException(nameof(feedbackCampaign));
            if (feedbackService == null) throw new ArgumentNullException(nameof(feedbackService));
            if (closeAction == null) throw new ArgumentNullException(nameof(closeAction));
            if (log == null) throw new ArgumentNullException(nameof(log));

            _feedbackCampaign = feedbackCampaign;
            _feedbackService = feedbackService;
            _closeAction = closeAction;
            _log = log;

            Title = feedbackCampaign.Title;

            SubmitCommand = new DelegateCommand(Submit);
            CancelCommand = new DelegateCommand(Cancel);
            RatingSelectedCommand = new DelegateCommand(RatingSelected);
        }

        [CanBeNull]
        public int? SelectedRating
        {
            get { return _selectedRating; }
            set { this.RaiseAndSetIfChanged(ref _selectedRating, value); }
        }

        public string Title { get; }

        public ICommand CancelCommand { get; }
        public ICommand SubmitCommand { get; }
        public ICommand RatingSelectedCommand { get; }

        /// <summary>
        /// Send failures are logged and swallowed, so the close action runs whether or not the
        /// feedback was delivered.
        /// </summary>
        private void Submit(object _)
        {
            try
            {
                var feedbackResult = new FeedbackResult(_feedbackCampaign, _selectedRating ?? 0);
                _feedbackService.SendFeedback(feedbackResult);
            }
            catch (Exception e)
            {
                _log.Error(e, "Failed to send feedback.");
            }

            _closeAction.Invoke();
        }

        private void Cancel(object _)
        {
            _feedbackService.Cancel(_feedbackCampaign);
            _closeAction.Invoke();
        }

        /// <summary>
        /// Accepts any parameter whose ToString text parses as an integer, so a boxed 4 becomes 4;
        /// any other text is ignored and SelectedRating keeps its value.
        /// </summary>
        private void RatingSelected(object which)
        {
            int rating;

            if (int.TryParse(which.ToString(), out rating))
            {
                SelectedRating = rating;
                // The explicit call notifies listeners on every accepted selection, even when the
                // same rating is chosen again, in addition to whatever the setter raises.
                RaisePropertyChanged(nameof(SelectedRating));
            }
        }
    }
}

/*
 * Creates a FeedbackView for a view model and wires them both ways: close and send clicks run the
 * cancel and submit commands on the main-thread scheduler, star clicks run the rating command, and
 * SelectedRating changes are pushed back to the view. Every subscription goes into one
 * CompositeDisposable that Dispose releases before disposing the view.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Feedback
{
    public class FeedbackViewController : NSViewController
    {
        private CompositeDisposable _scope;
        public FeedbackView View { get; private set; }

        public FeedbackViewController([NotNull] FeedbackViewModel feedbackViewModel)
        {
            if(feedbackViewModel == null) throw new ArgumentNullException(nameof(feedbackViewModel));

            base.View = new FeedbackView(feedbackViewModel.Title);
            // The View property hides the base one to give typed access; the as-cast yields the
            // FeedbackView assigned just above.
            View = base.View as FeedbackView;
            WireFeedbackView(feedbackViewModel);
        }

        private void WireFeedbackView([NotNull] FeedbackViewModel feedbackViewModel)
        {
            // Any earlier scope is disposed first, so rewiring cannot leave duplicate
            // subscriptions.
            _scope?.Dispose();
            _scope = null;
            _scope = new CompositeDisposable();

            var closeButtonClick = View.CloseButtonClick;
            closeButtonClick?.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => feedbackViewModel.CancelCommand.Execute(null)).WithScope(_scope);

            var submitButtonClick = View.SubmitButtonClick;
            submitButtonClick?.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => feedbackViewModel.SubmitCommand.Execute(null)).WithScope(_scope);

            var ratingChanged = View.RatingChanged;
            ratingChanged?.Subscribe(newRating => feedbackViewModel.RatingSelectedCommand.Execute(newRating)).WithScope(_scope);

            // A null rating is passed as 0, which the view ignores. Round trip: clicking the third
            // star sends 3 to RatingSelectedCommand, the model sets SelectedRating to 3, and this
            // subscription colours stars 1 to 3 and enables send.
            feedbackViewModel.ObservableForPropertyValue(vm => vm.SelectedRating)
                             .Subscribe(newRating => View.UpdateViewOnRatingChange(newRating ?? 0))
                             .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                View?.Dispose();
            }

            _scope = null;
            View = null;

            base.Dispose(disposing);
        }
    }
}

/*
 * Owns the onboarding window: ShowAsync returns a task that completes when the window closes, with
 * true only if the view model reached Completed. On first show it resolves the view model, loads
 * the initial window controller of the Onboarding storyboard, listens for that window closing, and
 * hands these, with the schedulers, to an OnboardingController; later shows just bring the
 * existing window back. The close handler settles the task, then runs the view model's ExitCommand
 * so its own Show task ends too.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Commands;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Foundation;
using Serilog;
using Amazon.CloudDrive.UI.OnboardingWindow.Controllers;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public class OnboardingWindowService : WindowServiceBase<OnboardingViewModel>, IOnboardingWindowService
    {
        private readonly LateBound<OnboardingViewModel> _onboardingViewModel;
        private readonly ISchedulers _schedulers;
        /// <summary>
        /// Replaced on every ShowAsync, so only the latest caller's task is completed on close.
        /// </summary>
        private TaskCompletionSource<bool> _onboardingCompletionSource;
        private IDisposable _viewChangeSubscription;
        private OnboardingController _onboardingController;

        public OnboardingWindowService(IEventService eventService, IDialogService dialogService, ISchedulers schedulers, LateBound<OnboardingViewModel> onboardingViewModel)
            : base(dialogService ?? throw new ArgumentNullException(nameof(dialogService)), eventService ?? throw new ArgumentNullException(nameof(eventService)))
        {
            _onboardingViewModel = onboardingViewModel ?? throw new ArgumentNullException(nameof(onboardingViewModel));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        }

        protected override string EventTag => "Onboarding";

        public Task<bool> ShowAsync()
        {
            _onboardingCompletionSource = new TaskCompletionSource<bool>();
            Show();
            return _onboardingCompletionSource.Task ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWindowService::ShowAsync()' is null.");
        }

        protected override void InternalShow()
        {
            // Setup happens only while no window controller, onboarding controller or view model
            // exists yet.
            if (WindowController == null && _onboardingController == null && ViewModel == null)
            {
                ViewModel = _onboardingViewModel.Invoke();

                var storyboard = NSStoryboard.FromName("Onboarding", null);
                WindowController = storyboard.InstantiateInitialController() as NSWindowController;
                WindowController.Window.Title = Resources.Strings.clouddrive_desktop_title;
                WindowController.Window.BackgroundColor = NSColor.White;

                // Observing this window's close notification routes both user closes and
                // InternalClose through OnWindowCloseHandler.
                NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);

                _onboardingController = new OnboardingController(ViewModel, storyboard, WindowController, _schedulers);
            }

            // Recorded on every show, reuse of the window included.
            App.AddHealthMetric(HealthMetrics.WindowOpened.Onboarding);
            WindowController.ShowWindow(null);
        }

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();

            if (WindowController?.Window != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(WindowController.Window);
            }

            _viewChangeSubscription?.Dispose();
            _viewChangeSubscription = null;

            // Read before ExitCommand runs, so the result reflects the state the user left the
            // window in.
            _onboardingCompletionSource?.TrySetResult(ViewModel.OnboardingState == OnboardingState.Completed);

            // Exit ignores its parameter; its effect is completing the view model's pending Show
            // task.
            ViewModel?.ExitCommand.Execute(ReasonCode.UserClosing);

            base.OnWindowCloseHandler(notification);
        }
    }
}

/*
 * Opens, brings forward and closes the main status window. The view model is built lazily, and the
 * view and window controllers are built once and then reused on later shows. InternalShow chooses
 * the screen, records metrics, brings the window to the front and signals WindowOpened. Feedback,
 * toast and picker requests are forwarded on the main thread to the main view controller.
 * BeginSheet first opens the window on the Backup screen when needed.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using Serilog.Events;
using ReactiveUI;
using Photos = Amazon.CloudDrive.Services.Photos;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// Main status window. Its public methods post UI work to the main thread and do nothing while
    /// the window is closed.
    /// </summary>
    public class DriveWindowService : AsyncWindowServiceBase<DriveWindowParams, DriveWindowViewModel>, IDriveWindowService, DriveMainView.IDriveWindowController
    {
        /// <summary>
        /// A plain Subject replays nothing, so a subscriber only sees the shows that happen after
        /// it subscribes.
        /// </summary>
        private readonly Subject<bool> _windowOpenedSubject;
        /// <summary>
        /// Invoked only from InternalShow, and only while ViewModel is still null, so one view
        /// model serves every later reopening.
        /// </summary>
        private readonly LateBound<DriveWindowViewModel> _driveWindowViewModelFactory;
        private readonly IAppStatus _appStatus;
        /// <summary>
        /// Read through TryInvoke when recording the open metric. Unavailable settings pass a null
        /// display mode instead of failing.
        /// </summary>
        private readonly Mutable<ICustomerSettings> _customerSettings;

        public DriveWindowService([NotNull] LateBound<DriveWindowViewModel> driveWindowViewModel,
                                  [NotNull] IEventService eventService,
                                  [NotNull] IAppStatus appStatus,
                                  [NotNull] Mutable<ICustomerSettings> customerSettings,
                                  [NotNull] IDialogService dialogService) : base(dialogService, eventService)
        {
            if (driveWindowViewModel == null)
            {
                throw new ArgumentNullException("driveWindowViewModel", "[NullGuard] driveWindowViewModel is null.");
            }

            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }

            if (appStatus == null)
            {
                throw new ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException("customerSettings", "[NullGuard] customerSettings is null.");
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService", "[NullGuard] dialogService is null.");
            }

            _driveWindowViewModelFactory = driveWindowViewModel;

            _appStatus = appStatus;

            _customerSettings = customerSettings;

            // Created once per service instance rather than per window, so the same stream keeps
            // emitting across repeated open and close cycles.
            _windowOpenedSubject = new Subject<bool>();
        }

        public IObservable<bool> WindowOpened => _windowOpenedSubject;

        public void ShowFeedback([NotNull] FeedbackCampaign feedbackCampaign)
        {
            if (feedbackCampaign == null)
            {
                throw new ArgumentNullException("feedbackCampaign", "[NullGuard] feedbackCampaign is null.");
            }

            this.InvokeOnMainThread(() =>
            {
                // IsOpen is checked inside the posted action, so it reflects the window state when
                // the action runs, not when ShowFeedback was called.
                if (!IsOpen)
                {
                    return;
                }

                (ViewController as DriveMainViewController)?.View.ShowFeedbackView(feedbackCampaign);
            });
        }

        /// <summary>
        /// The base class uses this tag for its events, and RecordBusinessMetrics compares it with
        /// StartupTag.
        /// </summary>
        protected override string EventTag => "StatusScreen";

        protected override void InternalClose()
        {
            // The null-conditional makes a close request before the first show a no-op, since no
            // window controller exists yet.
            WindowController?.Close();
        }

        /// <summary>
        /// Returns without showing anything when no customer is signed in. Callers then get no
        /// window and no WindowOpened signal.
        /// </summary>
        protected override void InternalShow(DriveWindowParams param)
        {
            if (!_appStatus.IsCustomerSignedIn)
            {
                return;
            }

            // Recorded before the IsOpen check, so every show by a signed-in customer counts,
            // including one that only brings an already open window forward.
            App.AddBusinessMetric(BusinessMetrics.StatusOpen, 1, param.LaunchSource.ToString(), _customerSettings.TryInvoke()?.BackupItemsDisplayMode.ToString());

            if (!IsOpen)
            {
                if (ViewModel == null)
                {
                    // The view model is not cleared here when the window closes, so reopening
                    // keeps its state and skips the factory.
                    ViewModel = _driveWindowViewModelFactory.Invoke();
                }

                // The controllers are created only together. After that, reopening reuses them.
                if (WindowController == null && ViewController == null)
                {
                    ViewController = new DriveMainViewController(ViewModel);
                    WindowController = new DriveThemedWindowController
                    {
                        Title = Strings.clouddrive_desktop_title,
                        TitleColor = NSColor.White,
                        WindowBackgroundColor = UIExtensions.WindowTitleBarDarkGrayColor,
                        ContentViewController = ViewController,
                        WindowStyle = NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Titled | NSWindowStyle.Resizable,
                        WindowFrame = new CoreGraphics.CGRect(x: 0, y: 0, width: 1040, height: 700)
                    };

                    // Passing the window as the notification object limits the observer to close
                    // notifications from this window only.
                    NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
                }

                // A window that is already open keeps the user's current screen when brought
                // up from the dock icon. Any other launch source switches to the requested
                // screen.
                ViewModel.SetSelectedScreen(param.InitialScreen);
            }
            else if (param.LaunchSource != DriveWindowLaunchSource.FromDockIcon)
            {
                // For an open window, only a dock icon launch leaves the current screen alone.
                // Every other source switches screens.
                ViewModel.SetSelectedScreen(param.InitialScreen);
            }

            if (param.InitialScreen == Screen.ThisDay)
            {
                // The year is turned into an index with GetYearIndex before it is assigned,
                // because the view model selects years by index.
                var thisDayPhotoViewModel = ViewModel.HomeTabViewModel.ThisDayPhotoViewModel;
                // The year is applied on every show that targets ThisDay, including when the
                // window is already open.
                thisDayPhotoViewModel.SelectedYearIndex = thisDayPhotoViewModel.GetYearIndex(param.ThisDaySelectedYear);
            }

            // A null TransferItemFilter is logged as "None", for example "Source: FromDockIcon,
            // Filter: None".
            App.AddHealthMetric(HealthMetrics.WindowOpened.StatusScreen, 1, $"Source: {param.LaunchSource}, Filter: {param.TransferItemFilter?.ToString() ?? "None"}");
            // OrderFrontRegardless raises the window even when the application is not active.
            // MakeKeyWindow then gives it keyboard focus.
            WindowController.Window.OrderFrontRegardless();
            WindowController.Window.MakeKeyWindow();
            // Emits true on every successful show, not only the first one.
            _windowOpenedSubject.OnNext(true);
        }

        protected override void RecordBusinessMetrics(DriveWindowParams param)
        {
            // EventTag is always "StatusScreen", so this condition always holds here.
            if (EventTag != StartupTag)
            {
                // Records the tag together with the launch source, separately from the StatusOpen
                // metric logged in InternalShow.
                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag, param.LaunchSource.ToString());
            }
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();

            // Guards the observer removal when the handler runs without a window controller or
            // window in place.
            if (WindowController?.Window != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(WindowController.Window);
            }

            // The base handler runs last, after this class has finished its own cleanup of the
            // notification and the observer.
            base.OnWindowCloseHandler(notification);
        }

        public void ShowToast([NotNull] string message, bool withPrefix)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message", "[NullGuard] message is null.");
            }

            // Follows the same pattern as ShowFeedback: the toast is posted to the main thread and
            // dropped if the window is closed by the time it runs.
            this.InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    return;
                }

                (ViewController as DriveMainViewController)?.View.ShowOrRefreshToastView(message, withPrefix);
            });
        }

        public IObservable<string> PickNode()
        {
            // The picker result is forwarded into the subject. If the window is closed or there is
            // no picker, the subject completes without a value.
            var result = new Subject<string>();

            // The subject is returned at once and filled later on the main thread. Callers get the
            // outcome only through their subscription.
            this.InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    result.OnCompleted();
                    return;
                }

                // A null ViewModel and a missing picker view model are handled the same way, by
                // completing without a value.
                if (ViewModel?.BackupScreenViewModel.PickerViewModel == null)
                {
                    result.OnCompleted();
                    return;
                }

                (ViewController as DriveMainViewController)?.View.ShowPicker(ViewModel.BackupScreenViewModel.PickerViewModel).ToObservable().Subscribe(result);
            });

            return result ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IObservable`1<System.String> Amazon.CloudDrive.UI.DriveWindow.DriveWindowService::PickNode()' is null.");
        }

        public void BeginSheet([NotNull] NSWindow window, DriveWindowLaunchSource launchSource = DriveWindowLaunchSource.Unknown)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window", "[NullGuard] window is null.");
            }

            // A closed window is first opened on the Backup screen so that the sheet has a parent
            // window.
            if (!IsOpen)
            {
                // The show is posted to the main thread instead of being called directly, because
                // InternalShow builds AppKit controllers.
                this.InvokeOnMainThread(() =>
                {
                    EventService.Publish(new WindowOpenEvent());
                    // InternalShow still returns early when no customer is signed in.
                    // WindowController then stays null, and the null-conditionals on the final
                    // sheet call make it do nothing. The Backup screen also skips the ThisDay year
                    // step, and the health metric logs the filter as All.
                    InternalShow(new DriveWindowParams
                    {
                        InitialScreen = Screen.Backup,
                        LaunchSource = launchSource,
                        TransferItemFilter = TransferItemFilter.All
                    });
                });
            }

            // The empty handler ignores the sheet's return code.
            WindowController?.Window?.BeginSheet(window, (nint) => { });
        }
    }
}

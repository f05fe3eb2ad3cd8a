/*
 * Opens the selective sync window as a sheet and tears it down when it closes. Show hops to the
 * main thread, where InternalShow builds the view controller and window only if neither exists
 * yet, starts the view model's refresh in the background, and attaches the sheet to a parent
 * chosen by the source. Closing the window posts the will-close notification to
 * OnWindowCloseHandler. That handler ends the sheet, cancels the refresh, disposes the controllers
 * and clears them so that the next Show builds a fresh window.
 */
namespace Amazon.CloudDrive.UI.SelectiveSync
{
    using System.Reactive.Disposables;
    using System.Threading;
    using System.Threading.Tasks;
    using AppKit;
    using Amazon.CloudDrive.Diagnostics;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Services;
    using Foundation;
    using JetBrains.Annotations;
    using Serilog.Events;

    public class SelectiveSyncWindowService : WindowServiceBase<SelectiveSyncWindowViewModel>,
                                              ISelectiveSyncWindowService
    {
        public SelectiveSyncWindowService([NotNull]
                                          PreferencesWindow.IPreferenceWindowController preferenceWindowController,
                                          [NotNull]
                                          IDialogService dialogService,
                                          [NotNull]
                                          IEventService eventService)
            : base(dialogService, eventService)
        {
            _preferenceWindowController = preferenceWindowController;
        }

        //--------------------------------------------------------------

        protected override string EventTag => "SelectiveSync";

        //--------------------------------------------------------------

        public void Show([NotNull]
                         SelectiveSyncWindowViewModel selectiveSyncWindowViewModel,
                         SelectiveSyncWindowSource source)
        {
            // Queued to the main thread because AppKit windows and views must be created there.
            BeginInvokeOnMainThread(() =>
            {
                InternalShow(selectiveSyncWindowViewModel,
                             source);
            });
        }

        //--------------------------------------------------------------

        private void InternalShow([NotNull]
                                  SelectiveSyncWindowViewModel selectiveSyncWindowViewModel,
                                  SelectiveSyncWindowSource source)
        {
            // While a window is showing, both references are set, so a second Show does nothing
            // until the close handler clears them.
            if ((WindowController == null) &&
                (ViewController == null))
            {
                // Each showing gets its own token, so cancelling on close affects only the refresh
                // started for that window.
                _cts?.Dispose();
                _cts = new CancellationTokenSource();

                ViewModel = selectiveSyncWindowViewModel;
                // Refresh runs off the main thread so the sheet appears at once. The view
                // controller follows IsLoading to show the spinner until the refresh ends; the
                // refresh starts once the main thread has handed the controller its first value,
                // so the controller does not miss the end.
                BeginInvokeOnMainThread(() => Task.Run(() => selectiveSyncWindowViewModel.Refresh(source, _cts.Token)));

                ViewController = new SelectiveSyncViewController(ViewModel);

                WindowController = new NSWindowController
                                   {
                                       Window = new NSWindow
                                                {
                                                    ContentView        = ViewController.View,
                                                    StyleMask          = NSWindowStyle.Titled | NSWindowStyle.Closable,
                                                    PreventsApplicationTerminationWhenModal = false,
                                                    Title              = Resources.Strings.clouddrive_desktop_selectivesyncwindow_title,
                                                }
                                   };
                // Sets a 600 by 300 frame at the origin; the sheet's parent then sets where it
                // appears.
                WindowController.Window.SetFrame(new CoreGraphics.CGRect(0, 0, 600, 300), true);
                // The observer is limited to this window, so closing other windows does not call
                // the handler.
                NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification,
                                                               OnWindowCloseHandler,
                                                               WindowController.Window);

                // Only Onboarding and Preferences begin a sheet here. For any other value the
                // window is built but not shown, and only the general WindowOpened metric below is
                // recorded.
                switch (source)
                {
                    case SelectiveSyncWindowSource.Onboarding:
                        App.AddBusinessMetric(BusinessMetrics.OnboardingScreenClick, 1,
                                              OnboardingWindow.OnboardingMetricsEventTag.SyncSettings.ToString());

                        App.AddHealthMetric(HealthMetrics.WindowOpened.SelectiveSync, 1, "FromOnboarding");

                        // Attaches the sheet to the application's current main window; the
                        // completion handler does nothing.
                        NSApplication.SharedApplication.MainWindow.BeginSheet(WindowController.Window,
                                                                              _ => { });
                        break;

                    case SelectiveSyncWindowSource.Preferences:
                        App.AddBusinessMetric(BusinessMetrics.PreferencesClick, 1, "SyncSettings");

                        App.AddHealthMetric(HealthMetrics.WindowOpened.SelectiveSync, 1, "FromPreferences");

                        _preferenceWindowController.BeginSheet(WindowController.Window);
                        break;
                }

                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag);
            }
        }

        protected override void InternalClose()
        {
            // Closing the window posts the will-close notification, so cleanup runs in
            // OnWindowCloseHandler and not here.
            WindowController?.Close();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();

            if (WindowController?.Window != null)
            {
                // Removed first so that the teardown below cannot trigger this handler again.
                NSNotificationCenter.DefaultCenter.RemoveObserver(WindowController.Window);
            }

            // A sheet must be ended on its parent window, or that parent stays blocked.
            WindowController?.Window?.SheetParent?.EndSheet(WindowController?.Window);
            // Cancelling a token runs its registered callbacks, so the cancel is done off the main
            // thread to keep the close from waiting on them.
            Task.Run(() => _cts?.Cancel());

            // Disposing the view controller also ends the subscriptions in its window-wide scope.
            ViewController?.Dispose();
            ViewController = null;
            WindowController?.Window?.Dispose();
            WindowController?.Dispose();
            // Clearing both references is what lets InternalShow build a new window next time.
            WindowController = null;

            EventService.Publish(new WindowCloseEvent());
        }

        protected override void InternalShow()
        {
        }

        //--------------------------------------------------------------

        public SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel => ViewModel;
        public override bool IsOpen => false;

        //--------------------------------------------------------------

        #region Fields -------------------------------------------------

        private CancellationTokenSource _cts;
        private readonly PreferencesWindow.IPreferenceWindowController _preferenceWindowController;

        #endregion Fields ----------------------------------------------
    }
}

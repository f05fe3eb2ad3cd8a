/*
 * Shows the preferences window, building it on first use and reusing it afterwards. InternalShow
 * creates the view model, view controller and window together, registers for the window's
 * will-close notification, and brings the window forward on the main queue. The close handler
 * passes the window to RemoveObserver before the base class handles the close. BeginSheet opens
 * the window first if it is not open, then presents another window as a sheet over it.
 */
using System;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using AppKit;
using Autofac;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using NullGuard;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    public class PreferencesWindowService : WindowServiceBase<PreferencesViewModel>, IPreferencesWindowService, IPreferenceWindowController
    {
        #region Fields

        private readonly LateBound<PreferencesViewModel> _preferencesViewModel;
        #endregion

        #region Constructors

        public PreferencesWindowService(
            IEventService eventService,
            IDialogService dialogService,
            LateBound<PreferencesViewModel> preferencesViewModel) : base(dialogService, eventService)
        {
            if (preferencesViewModel == null) throw new ArgumentNullException(nameof(preferencesViewModel));

            _preferencesViewModel = preferencesViewModel;
        }
        #endregion

        #region Overrides of WindowServiceBase

        protected override string EventTag => "Preferences";

        protected override void InternalShow()
        {
            // The three are built as a set, so a window that still exists is reused and the view
            // model is taken from the late-bound factory only when the window is first built.
            if (WindowController == null && ViewController == null && ViewModel == null)
            {
                ViewModel = _preferencesViewModel.Invoke();

                ViewController = new PreferencesViewController(ViewModel);

                WindowController = new NSWindowController
                {
                    Window = new NSWindow
                    {
                        Title = Strings.clouddrive_desktop_preferences_window_title,
                        ContentView = ViewController.View,
                        StyleMask = NSWindowStyle.Closable | NSWindowStyle.Titled,
                        BackgroundColor = Amazon.CloudDrive.Helpers.UIExtensions.WindowBackgroundColor
                    }
                };

                // Sets a 700 by 600 frame at the origin; Center then moves it to the middle of the
                // screen, so the origin values do not last.
                WindowController.Window.SetFrame(new CGRect(0, 0, 700, 600), true);
                WindowController.Window.Center();

                NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
            }

            // Recorded on every show, including when an existing window is reused.
            App.AddHealthMetric(HealthMetrics.WindowOpened.Preferences);

            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            });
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

            base.OnWindowCloseHandler(notification);
        }

        public void BeginSheet(NSWindow window)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));

            // When the window is not open, the show runs through InvokeOnMainThread, publishing a
            // WindowOpenEvent before InternalShow builds or reuses the window.
            if (!IsOpen)
            {
                InvokeOnMainThread(() =>
                {
                    EventService.Publish(new WindowOpenEvent());

                    InternalShow();
                });
            }

            // The preferences window is the parent and the argument is shown as its sheet; the
            // completion handler ignores the result.
            WindowController.Window.BeginSheet(window, result =>
            {});
        }
        #endregion

        /// <summary>
        /// Returns the view model that InternalShow obtained and stored in ViewModel.
        /// </summary>
        public PreferencesViewModel PreferencesViewModel => ViewModel;
    }
}

/*
 * Opens the release notes window, building the view model, view controller and window together the
 * first time it is shown while all three are unset. Each show saves the release notes version,
 * records a health metric, sets the window to 370 by 382 points and centres it. Bringing the
 * window to the front and making it key is then queued on the main dispatch queue. Closing goes
 * through the window controller, and the window's will-close notification removes the observer
 * before passing on to the base handler.
 */
using System;
using Amazon.CloudDrive.Services;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    public class ReleaseNotesWindowService : WindowServiceBase<ReleaseNotesViewModel>, IReleaseNotesWindowService
    {
        #region Fields

        private readonly IAppInfo _appInfo;
        private readonly ILocalization _localization;
        private readonly ILogger _logger;
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly IAppSettings _appSettings;

        #endregion

        #region Constructor

        public ReleaseNotesWindowService([NotNull] Mutable<ICustomerSettings> customerSettings,
            [NotNull] IAppInfo appInfo, [NotNull] ILocalization localization, [NotNull] IDialogService dialogService,
            [NotNull] IEventService eventService, [NotNull] ILogger logger, [NotNull] IAppSettings appSettings) : base(dialogService, eventService)
        {
            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }

            if (localization == null)
            {
                throw new ArgumentNullException(nameof(localization));
            }
            
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _customerSettings = customerSettings;
            _appInfo = appInfo;
            _localization = localization;
            _logger = logger;
            _appSettings = appSettings;
        }

        #endregion

        #region Private Methods

        protected override void InternalShow()
        {
            // The window is built only when the controller, view controller and view model are all
            // unset. In every other case the existing window is reused.
            if (WindowController == null && ViewController == null && ViewModel == null)
            {
                ViewModel = new ReleaseNotesViewModel(_customerSettings, _appInfo, _localization, _logger, _appSettings);
                ViewController = new ReleaseNotesViewController(ViewModel, EventService);
                WindowController = new NSWindowController
                {
                    Window = new NSWindow
                    {
                        Title = Resources.Strings.clouddrive_desktop_title,
                        ContentView = ViewController.View,
                        StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable
                    }
                };

                // The observer is registered for this window only, so the handler runs when this
                // window is about to close.
                NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification,
                    OnWindowCloseHandler, WindowController.Window);
            }

            // Runs on every show, not just on the first one, along with the health metric.
            ViewModel.SaveReleaseNotesVersion();
            App.AddHealthMetric(HealthMetrics.WindowOpened.ReleaseNotes, 1);

            WindowController.Window.SetFrame(new CGRect(0, 0, 370, 382), true);
            WindowController.Window.Center();
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                // This is a bug, while as of macOS 10.13, calling OrderFirstRegardless, SetFrame
                // and ObserverFrontRegardless will cause the SetFrame to be called before the window
                // is entirely displayed.
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            });
        }

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        /// <summary>
        /// The notification is disposed and the observer for this window is removed before the base
        /// handler runs, so the observer is not left registered for a closed window.
        /// </summary>
        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();

            if (WindowController?.Window != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(WindowController.Window);
            }
            
            base.OnWindowCloseHandler(notification);
        }

        /// <summary>
        /// Tag the base class uses to identify this window service.
        /// </summary>
        protected override string EventTag => "ReleaseNotes";

        #endregion
    }
}

/*
 * Shows the auto-connect window for a drive. The first call to InternalShow builds the view model,
 * the view controller and a themed window controller, then watches for the window's will-close
 * notification. Every call, whether first or repeated, logs the drive's volume, records a
 * window-opened health metric and brings the window forward on the main queue. The view model
 * receives Close as a callback so it can dismiss the window through this service, and
 * InternalClose closes the window controller.
 */
using System;
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    public class AutoConnectWindowService : AsyncWindowServiceBase<DriveDetails, AutoConnectWindowViewModel>, IAutoConnectWindowService
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IEnumerationService _enumerationService;
        private readonly IEventService _eventService;
        private readonly ILogger _logger;

        /// <summary>
        /// All five dependencies are required. The base constructor receives dialogService and
        /// eventService before these null checks run.
        /// </summary>
        public AutoConnectWindowService(
            IDialogService dialogService,
            ICustomerSettings customerSettings,
            IEnumerationService enumerationService,
            IEventService eventService,
            ILogger logger
            ) : base(dialogService, eventService)
        {
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService), "[NullGuard] dialogService is null.");
            }
            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
            }
            if (enumerationService == null)
            {
                throw new ArgumentNullException(nameof(enumerationService), "[NullGuard] enumerationService is null.");
            }
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            }
            _customerSettings = customerSettings;
            _enumerationService = enumerationService;
            _eventService = eventService;
            _logger = logger;
        }

        protected override string EventTag => "AutoConnectWindow";

        protected override void InternalShow(DriveDetails param)
        {
            // The view model, view controller and window controller are created together, so all
            // three being null means a first show. Otherwise the existing window is reused and is
            // only brought forward again.
            if (WindowController == null && ViewController == null && ViewModel == null)
            {
                // Close is handed to the view model as a callback, so the view model can close
                // this window without holding a reference to the service.
                ViewModel = new AutoConnectWindowViewModel(param, _customerSettings, _enumerationService, _eventService, Close);
                ViewController = new AutoConnectViewController(ViewModel);

                WindowController = new DriveThemedWindowController
                {
                    Title = Strings.clouddrive_desktop_autoconnect_title,
                    TitleColor = NSColor.White,
                    WindowBackgroundColor = UIExtensions.WindowChromeColor,
                    ContentViewController = ViewController,
                    WindowStyle = (NSWindowStyle.Titled | NSWindowStyle.Closable),
                    WindowFrame = new CGRect(0, 0, 540, 360)
                };
                // Centering happens once, at creation, so a reused window keeps whatever position
                // it was moved to.
                WindowController.Window.Center();

                // The observer is bound to this window object only, so close notifications from
                // other windows do not reach OnWindowCloseHandler.
                NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
            }

            _logger.Information(" External drive path: " + param.Volume);
            App.AddHealthMetric(HealthMetrics.WindowOpened.AutoConnect, 1);
            // Ordering and key status are posted to the main queue. OrderFrontRegardless raises
            // the window even when the app is not active.
            CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            });
        }

        protected override void InternalClose()
        {
            // When the window was never shown, the null-conditional call makes closing do nothing.
            WindowController?.Close();
        }
    }

}

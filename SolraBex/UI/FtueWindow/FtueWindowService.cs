/*
 * Shows the first-run window. On the first show it builds a view model from the injected factory
 * for the given source mode, wraps it in a view controller and a fixed-size themed window, centers
 * the window and registers for that window's will-close notification. Every show, including later
 * ones, then brings the window to the front on the main queue. The window controller, view
 * controller and view model are held by the base class, so later calls reuse them. Closing asks
 * the controller to close, and the close handler unregisters the observer before passing the
 * notification on to the base class.
 */
using System;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using Amazon.CloudDrive.UI.FtueWindow;
using CoreFoundation;
using AppKit;
using CoreGraphics;
using Foundation;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public class FtueWindowService : AsyncWindowServiceBase<FtueWindowSource, FtueWindowViewModel>, IFtueWindowService
    {
        /// <summary>
        /// Builds the view model from the mode passed to InternalShow; it is only called when no
        /// window exists yet.
        /// </summary>
        private Func<FtueWindowSource, FtueWindowViewModel> _vmFactory;
        /// <summary>
        /// Token from NSNotificationCenter for the will-close observer, kept so
        /// OnWindowCloseHandler can unregister exactly this observer.
        /// </summary>
        private NSObject _windowCloseToken;

        public FtueWindowService(IEventService eventService, IDialogService dialogService, Func<FtueWindowSource, FtueWindowViewModel> vmFactory) : base(dialogService, eventService)
        {
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (vmFactory == null) throw new ArgumentNullException(nameof(vmFactory));
            _vmFactory = vmFactory;
        }

        protected override string EventTag => "FTUE";

        protected override void InternalShow(FtueWindowSource mode)
        {
            // The window is built only when all three objects are null, so a second show while the
            // window exists reuses it and ignores the new mode.
            if ((WindowController == null) && (ViewController == null) && (ViewModel == null))
            {
                ViewModel = _vmFactory(mode);
                ViewController = new FtueViewController(ViewModel);
                WindowController = new DriveThemedWindowController
                {
                    Title = Strings.clouddrive_desktop_ftuewindow_title,
                    TitleColor = NSColor.White,
                    WindowBackgroundColor = UIExtensions.WindowChromeColor,
                    ContentViewController = ViewController,
                    WindowStyle = NSWindowStyle.Closable | NSWindowStyle.Titled,
                    WindowFrame = new CGRect(0, 0, 880, 550)
                };
                // Centering comes after WindowFrame is set, so it uses the 880×550 size rather
                // than a default frame.
                WindowController.Window.Center();

                // Passing the window as the sender filter limits the observer to this window's
                // close and not every window in the app.
                _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification,
                    new Action<NSNotification>(OnWindowCloseHandler),
                    WindowController.Window);
            }

            // Raising the window is posted to the main queue, so it runs after the caller returns;
            // OrderFrontRegardless brings the window forward even when the app is not active.
            DispatchQueue.MainQueue.DispatchAsync(() => {
                WindowController.Window.MakeKeyAndOrderFront(null);
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            });
        }

        protected override void InternalClose()
        {
            // Does nothing if the window was never shown; otherwise it closes the window, which
            // raises the will-close notification observed above.
            WindowController?.Close();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            // Removing the observer here means a later window built by a new show registers its
            // own token without leaving the old one attached.
            if (_windowCloseToken != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            }

            notification?.Dispose();
            base.OnWindowCloseHandler(notification);
        }
    }
}

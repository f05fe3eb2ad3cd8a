/*
 * Shows the upsell web page in one window and closes it on request, on window close, or when the
 * view posts its close notification. On the first show it builds the view model, controller and
 * window, starts the page load, sizes and centres the window, and registers two notification
 * observers. Later shows reuse those objects and only bring the window to the front. The
 * window-close handler removes both observers before handing off to the base class.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using CoreGraphics;
using Foundation;
using NullGuard;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    public sealed class UpsellWindowService : AsyncWindowServiceBase<UpsellType, UpsellWindowViewModel>, IUpsellWindowService
    {
        [AllowNull]
        private TaskCompletionSource<bool> _upsellCompletion;

        /// <summary>
        /// Invoked as a delegate on the first show to create the view model.
        /// </summary>
        private readonly LateBound<UpsellWindowViewModel> _viewModel;

        [AllowNull]
        private NSObject _windowCloseToken;

        [AllowNull]
        private NSObject _viewCloseToken;

        public UpsellWindowService(
            [AllowNull] IEventService eventService,
            [AllowNull] IDialogService dialogService,
            [AllowNull] LateBound<UpsellWindowViewModel> viewModel)
            : base(dialogService, eventService)
        {
            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService", "[NullGuard] dialogService is null.");
            }

            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel", "[NullGuard] viewModel is null.");
            }

            this._viewModel = viewModel;
        }

        protected override string EventTag => "UpsellWindow";

        protected override void InternalShow([AllowNull] UpsellType param)
        {
            // An existing completion source is kept, so repeated shows share one source.
            _upsellCompletion = _upsellCompletion ?? new TaskCompletionSource<bool>();

            try
            {
                // Any existing window, controller or view model means the window was already
                // built, so only the code below the if block runs again.
                var alreadyOpened = WindowController != null
                    || ViewController != null
                    || ViewModel != null;

                if (!alreadyOpened)
                {
                    ViewModel = _viewModel();
                    ViewController = new UpsellViewController(ViewModel);

                    WindowController = new NSWindowController
                    {
                        Window = new NSWindow
                        {
                            Title = Strings.clouddrive_desktop_title,
                            ContentView = ViewController.View,
                            StyleMask = (NSWindowStyle.Closable | NSWindowStyle.Titled),
                            BackgroundColor = UIExtensions.WindowBackgroundColor
                        }
                    };

                    ((UpsellViewController)ViewController).View.LoadRequest();

                    // The frame is set at the origin first, and Center then moves the window to
                    // the middle of the screen.
                    WindowController.Window.SetFrame(
                        new CGRect(0, 0, UpsellView.WindowWidth, UpsellView.WindowHeight),
                        display: true
                    );

                    WindowController.Window.Center();

                    // The observer watches only this window, so other windows closing do not
                    // trigger the handler.
                    _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(
                        NSWindow.WillCloseNotification,
                        OnWindowCloseHandler,
                        WindowController.Window
                    );

                    // this will fire when the webview load times out and will close the upsell window
                    _viewCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(
                        UpsellView.UpsellViewCloseNotification,
                        notify => Close()
                    );
                }

                // The health metric and the bring-to-front calls run on every show, including a
                // reopen of an existing window.
                App.AddHealthMetric(HealthMetrics.WindowOpened.UpsellWindow);

                WindowController.Window.MakeKeyAndOrderFront(null);
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            }
            catch (Exception e)
            {
                // Any failure while building or showing the window is logged and not rethrown.
                App.Logger.Error(
                    e,
                    "Error occured while trying to load upsell window.");

                // if an exception occured, we still need to unblock the UI
                _upsellCompletion.TrySetResult(true);
            }
        }

        /// <summary>
        /// A business metric is recorded unless EventTag equals StartupTag, with the upsell type's
        /// name as the page name.
        /// </summary>
        protected override void RecordBusinessMetrics([AllowNull] UpsellType param)
        {
            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(
                    BusinessMetrics.WindowOpened,
                    eventTag: EventTag,
                    pageName: param.ToString()
                );
            }
        }

        protected override void InternalClose()
        {
            // Closing the window raises WillCloseNotification, which leads to
            // OnWindowCloseHandler.
            WindowController?.Close();
        }

        /// <summary>
        /// Both observers are removed here, so a later close notification from the view no longer
        /// calls Close.
        /// </summary>
        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();

            if (_windowCloseToken != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            }

            if (_viewCloseToken != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_viewCloseToken);
            }

            // The base handler runs after the observers are removed.
            base.OnWindowCloseHandler(notification);
        }
    }
}

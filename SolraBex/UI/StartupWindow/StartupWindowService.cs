/*
 * Shows a startup window while the app loads and closes it once startup is done. InternalShow
 * builds the view model, view controller and window on first use and reuses them later. It also
 * sizes and centers the window and watches for it closing; the close handler removes that watch
 * and hands on to the base class. FinishStartup tells the view model to end progress, waits half a
 * second and then closes the window. Modal dialogs are refused with NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.StartupWindow
{
    public class StartupWindowService : WindowServiceBase<StartupWindowViewModel>, IStartupWindowService
    {
        private const string NotSupportedMessage = "StartupWindow does not support showing modal dialogs";
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly Mutable<ICustomerInfo> _customerInfo;

        public StartupWindowService([NotNull] IDialogService dialogService,
                                    [NotNull] IEventService eventService,
                                    [NotNull] IObservable<ICloudDriveEvent> events,
                                    [NotNull] Mutable<ICustomerInfo> customerInfo)
            : base(dialogService, eventService)
        {
            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService", "[NullGuard] dialogService is null.");
            }

            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }

            if (events == null)
            {
                throw new ArgumentNullException("events", "[NullGuard] events is null.");
            }

            if (customerInfo == null)
            {
                throw new ArgumentNullException("customerInfo", "[NullGuard] customerInfo is null.");
            }

            _events = events;

            _customerInfo = customerInfo;
        }

        protected override string EventTag => StartupTag;

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        protected override void InternalShow()
        {
            // The ?? operators keep objects from an earlier show, so showing again reuses the same
            // view model, controller and window instead of building new ones.
            ViewModel = ViewModel ?? new StartupWindowViewModel(_events, _customerInfo);

            ViewController = ViewController ?? new StartupWindowViewController(ViewModel);

            // The full-size content style with a hidden, transparent title bar lets the content
            // view fill the whole window, and dragging the background moves the window.
            WindowController = WindowController ?? new NSWindowController
            {
                Window = new NSWindow
                {
                    TitleVisibility = NSWindowTitleVisibility.Hidden,
                    TitlebarAppearsTransparent = true,
                    ContentView = ViewController.View,
                    BackgroundColor = UIExtensions.WindowBackgroundColor,
                    MovableByWindowBackground = true,
                    StyleMask = NSWindowStyle.FullSizeContentView

                }
            };

            // Fixes the size at 582.1 by 363.8 points; the origin given here is replaced by Center
            // on the next line.
            WindowController.Window.SetFrame(new CoreGraphics.CGRect(0, 0, 582.1f, 363.8f), true);

            WindowController.Window.Center();

            WindowController.Window.MakeKeyAndOrderFront(null);

            // Unlike MakeKeyAndOrderFront, this brings the window forward even while the app is
            // not active.
            WindowController.Window.OrderFrontRegardless();

            // Only WillClose notifications from this window reach the handler.
            NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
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

        public override Task<bool> ShowModalDialog([NotNull] Func<IDialogService, Task<bool>> action)
        {
            // The null check comes first, so a null action raises ArgumentNullException rather
            // than NotSupportedException.
            if (action == null)
            {
                throw new ArgumentNullException("action", "[NullGuard] action is null.");
            }

            throw new NotSupportedException(NotSupportedMessage);
        }

        public override System.Collections.Generic.IReadOnlyCollection<string> ShowModalDialog([NotNull] Func<IDialogService, System.Collections.Generic.IReadOnlyCollection<string>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action", "[NullGuard] action is null.");
            }

            throw new NotSupportedException(NotSupportedMessage);
        }

        public override Task<DialogResult> ShowModalDialog([NotNull] Func<IDialogService, Task<DialogResult>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action", "[NullGuard] action is null.");
            }

            throw new NotSupportedException(NotSupportedMessage);
        }

        public async Task FinishStartup()
        {
            // Does nothing when the window is not showing, so a call after the window has closed
            // returns at once.
            if (!IsOpen)
            {
                return;
            }

            ViewModel.FinishStartup();

            // The returned task completes only after Close has run in the continuation.
            await Task.Delay(TimeSpan.FromMilliseconds(500)).ContinueWith((_) => Close());
        }
    }
}

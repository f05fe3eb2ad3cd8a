/*
 * Shows and closes the About window, building its view model, view controller and window on the
 * first show and reusing them afterward. InternalShow registers for the window's close
 * notification, and the close handler marks the view as closing, removes the registration and then
 * passes to the base class. Each show records a health metric and brings the window forward on the
 * main queue.
 */
using Foundation;
using System;
using Amazon.CloudDrive.Resources;
using AppKit;
using CoreFoundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using System.Diagnostics.CodeAnalysis;
using CoreGraphics;
using ReactiveUI;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    public class AboutWindowService : WindowServiceBase<AboutViewModel>, IAboutWindowService
    {
        private readonly IAppInfo _appInfo;

        public AboutWindowService(IAppInfo appInfo,
            IEventService eventService,
            IDialogService dialogService) : base(dialogService, eventService)
        {
            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            _appInfo = appInfo;
        }

        protected override string EventTag => "About";

        protected override void InternalShow()
        {
            // All three are created together, so any existing one means the window is already
            // built and only needs bringing forward.
            if (WindowController == null &&
                ViewController == null &&
                ViewModel == null)
            {
                ViewModel = new AboutViewModel { AppInfo = _appInfo };
                ViewController = new AboutViewController(ViewModel);
                WindowController = new NSWindowController
                {
                    Window = new NSWindow
                    {
                        Title = Strings.clouddrive_desktop_title,
                        ContentView = ViewController.View,
                        StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable,
                        BackgroundColor = UIExtensions.WindowBackgroundColor
                    }
                };

                // The frame is set to 504 by 410 points before centering, so Center places a
                // window of that size.
                WindowController.Window.SetFrame(
                    new CGRect(0, 0, 504, 410),
                    true);
                WindowController.Window.Center();

                // The observer is tied to this window as sender, so other windows closing do not
                // trigger the handler.
                NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler,
                    WindowController.Window);
            }

            // Counted on every show, including reopening an already built window.
            App.AddHealthMetric(
                HealthMetrics.WindowOpened.About,
                1,
                level: LogEventLevel.Information);

            // Queued on the main queue so it runs after the current call returns;
            // OrderFrontRegardless raises the window even when the app is not active.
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
            if(ViewController is AboutViewController aboutViewController)
            {
                aboutViewController.ViewClosing = true;
            }

            notification?.Dispose();

            if(WindowController?.Window != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(WindowController.Window);
            }

            base.OnWindowCloseHandler(notification);
        }
    }

}

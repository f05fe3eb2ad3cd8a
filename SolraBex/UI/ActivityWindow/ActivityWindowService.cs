/*
 * Shows and closes the activity window, building its view model, view controller and themed window
 * controller on the first show and reusing each on later shows. InternalShow creates whatever is
 * still null, records a window-opened health metric and watches for the window's will-close
 * notification, then centres the window and brings it forward. When the window closes,
 * OnWindowCloseHandler removes that observer and clears its field before passing on to the base
 * handler, so the next show registers a new one. InternalClose closes the window controller if
 * there is one and records a window-closed business metric under the same tag that EventTag
 * returns.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using AppKit;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using CoreGraphics;
using Foundation;
using Serilog.Events;
using Helpers_UIExtensions = Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityWindowService : WindowServiceBase<ActivityViewModel>, IActivityWindowService
    {
        /// <summary>
        /// EventTag and the window-closed metric both use this value, so both report under one tag.
        /// </summary>
        private const string ActivityWindowEventTag = "Activity";
        private readonly IManualUploadDatabase _db;
        private readonly IBindingOperations _bindingOperations;
        private readonly IObservable<ICloudDriveEvent> _cloudDriveEvents;
        private readonly IObservable<ITransferEvent> _transferEvents;
        private readonly ISchedulers _schedulers;
        /// <summary>
        /// Token returned by the notification centre for the will-close observer; null when no
        /// observer is registered, which is how InternalShow decides whether to add one.
        /// </summary>
        private NSObject _windowCloseObserver;

        [NullGuard.ValidateNotNull]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Required dependencies for activity view.")]
        public ActivityWindowService(
            IDialogService dialogService,
            IEventService eventService,
            IManualUploadDatabase db,
            IBindingOperations bindingOperations,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            IObservable<ITransferEvent> transferEvents,
            ISchedulers schedulers)
            : base(dialogService, eventService)
        {
            _db = db;
            _bindingOperations = bindingOperations;
            _cloudDriveEvents = cloudDriveEvents;
            _transferEvents = transferEvents;
            _schedulers = schedulers;
        }

        protected override string EventTag { get => ActivityWindowEventTag; }

        /// <summary>
        /// The null check lets close run even if the window was never shown; the metric is recorded
        /// either way.
        /// </summary>
        protected override void InternalClose()
        {
            WindowController?.Close();

            App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1, ActivityWindowEventTag);
        }

        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Activity window's low level setup")]
        protected override void InternalShow()
        {
            // Each ?? keeps the object built on an earlier show, so the view model and its event
            // sources are not rebuilt when the window is shown again; the view controller needs
            // the view model and the window controller needs the view controller, hence this
            // order.
            ViewModel = ViewModel ?? new ActivityViewModel(_db, _bindingOperations, _transferEvents, _cloudDriveEvents, _schedulers);
            ViewController = ViewController ?? new ActivityWindowViewController(ViewModel);
            // The 550 by 391 frame starts at the origin; the Center call below moves the window to
            // the middle of the screen.
            WindowController = WindowController ??
                               new DriveThemedWindowController
                               {
                                   Title = Strings.clouddrive_desktop_activitywindow_title,
                                   TitleColor = NSColor.White,
                                   WindowBackgroundColor = Helpers_UIExtensions.WindowChromeColor,
                                   ContentViewController = ViewController,
                                   WindowStyle = NSWindowStyle.Closable,
                                   WindowFrame = new CGRect(0, 0, 550, 391)
                               };
            App.AddHealthMetric(HealthMetrics.WindowOpened.Activity, 1);

            // Registered once per window, even when shown again while open, and removed in the
            // close handler, so repeated shows add no duplicate observers.
            _windowCloseObserver = _windowCloseObserver ?? NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
            WindowController.Window.Center();
            // MakeKeyAndOrderFront makes the window key; OrderFrontRegardless follows so it comes
            // forward even when the app itself is not active.
            WindowController.Window.MakeKeyAndOrderFront(null);
            WindowController.Window.OrderFrontRegardless();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();

            if (_windowCloseObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseObserver);
                _windowCloseObserver = null;
            }
            base.OnWindowCloseHandler(notification);
        }
    }
}

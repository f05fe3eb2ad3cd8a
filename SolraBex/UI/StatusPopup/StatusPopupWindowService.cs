/*
 * Owns the lifetime of the status popup. It shows the popup as a transient popover anchored to a
 * view, creates the view model and controller on demand, and disposes them all on close. IsOpen
 * keeps a second show from running while the popup is open. Closing by the user reaches Close
 * through the popover delegate callback. The dialog members of the interface are not supported and
 * throw. Open and close both record metrics.
 */
using AppKit;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Services.Events.Models;
using NullGuard;
using Splat;
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using System.Reactive.Linq;
using Serilog;
using DynamicData;
using System.Collections.Generic;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public class StatusPopupWindowService : NSObject, IStatusPopupWindowService, INSPopoverDelegate
    {
        private const string EventTag = "StatusPopup";
        private const string UnreadNotificationStatePageName = "UnreadNotifications";
        private const string NoUnreadNotificationStatePageName = "NoUnreadNotifications";

        /// <summary>
        /// This factory is invoked whenever no view model is held, so each open after a Close gets
        /// a fresh one.
        /// </summary>
        private readonly LateBound<StatusPopupViewModel> _viewModelFactory;
        private readonly IEventService _eventService;
        private readonly IAppStatus _appStatus;
        private readonly Mutable<IPopupNotificationCenter> _popupNotificationCenterMutable;

        private NSPopover _popover;
        private StatusPopupViewController _viewController;
        private StatusPopupViewModel _viewModel;

        public StatusPopupWindowService(
            LateBound<StatusPopupViewModel> statusPopupViewModel,
            IEventService eventService,
            IAppStatus appStatus,
            Mutable<IPopupNotificationCenter> popupNotificationCenterMutable)
        {
            if (statusPopupViewModel == null) throw new ArgumentNullException(nameof(statusPopupViewModel));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));
            if (popupNotificationCenterMutable == null) throw new ArgumentNullException(nameof(popupNotificationCenterMutable));

            _viewModelFactory = statusPopupViewModel;
            _eventService = eventService;
            _appStatus = appStatus;
            _popupNotificationCenterMutable = popupNotificationCenterMutable;
        }

        public bool IsOpen { get; private set; }

        public void Close()
        {
            _popover?.PerformClose(this);
            IsOpen = false;

            // The ThisDayText notifications are elapsed on a pool thread and not awaited, so Close
            // does not wait for them. The ?. covers a null result from TryInvoke.
            Task.Run(() => _popupNotificationCenterMutable.TryInvoke()?.ElapseTypes(NotificationType.ThisDayText)).ObserveFaults();

            // The popover, controller and view model are disposed and nulled in that order, so the
            // next ShowRelativeTo builds new ones.
            _popover?.Dispose();
            _popover = null;

            _viewController?.Dispose();
            _viewController = null;

            _viewModel?.Dispose();
            _viewModel = null;

            App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1, EventTag);
        }
        
        /// <summary>
        /// Only ShowRelativeTo opens the popup. Every ShowModalDialog overload throws
        /// NotSupportedException, except that a null action throws ArgumentNullException first.
        /// </summary>
        public void Show() => throw new NotSupportedException();

        public Task<DialogResult> ShowModalDialog([AllowNull] Func<IDialogService, Task<DialogResult>> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            throw new NotSupportedException();
        }

        public Task<bool> ShowModalDialog([AllowNull] Func<IDialogService, Task<bool>> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            throw new NotSupportedException();
        }

        public IReadOnlyCollection<string> ShowModalDialog([AllowNull] Func<IDialogService, IReadOnlyCollection<string>> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            throw new NotSupportedException();
        }

        public void ShowRelativeTo<T>([AllowNull] T view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));

            // A repeat call while open returns here, with no event and no metric.
            if (IsOpen)
            {
                return;
            }

            IsOpen = true;
            // The unread flag is captured before the read event is published, so the open metric
            // reports the state as it was when opening.
            var unreadNotifications = _appStatus.HasUnreadNotifications;

            // We consider the notifications as having been read the moment the popover is displayed.
            _eventService.Publish(new PopupNotificationReadEvent());

            if (_viewModel == null)
            {
                _viewModel = _viewModelFactory.Invoke();
            }

            // The controller and popover are rebuilt together if either one is missing.
            if (_popover == null || _viewController == null)
            {
                _viewController = new StatusPopupViewController(_viewModel);
                // Transient behaviour closes the popover when the user interacts elsewhere.
                // Setting the delegate to this service routes popoverDidClose: to DidClose.
                _popover = new NSPopover
                {
                    ContentViewController = _viewController,
                    Behavior = NSPopoverBehavior.Transient,
                    Animates = false,
                    WeakDelegate = this
                };
            }

            // The popover appears only when the anchor is an NSView. An empty rect positions it
            // against the view's whole bounds, on its MaxY edge.
            if (view is NSView statusButton)
            {
                _popover.Show(CGRect.Empty, statusButton, NSRectEdge.MaxYEdge);

                // The following MakeKeyAndOrderFront is needed after popover has been shown
                // in order for the popop to become focused after it opens.

                // Detach the popover window from its parent window
                var popoverWindow = _popover.ContentViewController.View.Window;
                popoverWindow.ParentWindow.RemoveChildWindow(popoverWindow);

                _viewController?.View?.Window?.MakeKeyAndOrderFront(this);
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                
                IsOpen = true;

                _eventService.Publish(new PopupNotificationReadEvent());

                App.AddHealthMetric(HealthMetrics.WindowOpened.StatusPopup, 1);
                // The page name comes from the unread flag captured before the read event.
                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag, unreadNotifications ? UnreadNotificationStatePageName : NoUnreadNotificationStatePageName);
            }
        }

        /// <summary>
        /// Export maps the Objective-C delegate selector to this private method, so a popover
        /// closed by AppKit runs the same teardown as Close.
        /// </summary>
        [Export("popoverDidClose:")]
        private void DidClose(NSNotification notification)
        {
            Close();
        }
    }
}

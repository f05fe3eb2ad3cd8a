/*
 * Runs the app's macOS status-bar item: it sets the item's icon and tooltip from the app status,
 * shows the status popup on click, swaps menu controllers on a mode change and draws an
 * unread-count badge from the popup notification center. The constructor creates the item,
 * attaches the preloaded menu and subscribes to IAppStatus.Changed. Every status change goes
 * through UpdateAppStatus, which compares the new notification message with the last applied one
 * and applies icon and tooltip changes on the main thread. Until SwitchMode runs, clicking the
 * button opens the preloaded menu; after it, the menu is cleared and clicks reach MenuButtonClick.
 * Subscriptions are collected in one CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.StatusPopup;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using DynamicData;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public class MenuBarStatusItemViewController : NSViewController, INSPopoverDelegate
    {
        /// <summary>
        /// Must match the name in the Export attribute on ThemeChanged, or the distributed
        /// notification finds no method to call.
        /// </summary>
        private const string AppleThemeChangedSelectorKey = "themeChanged:";
        /// <summary>
        /// Static and shared by all instances; each image loads lazily on its first GetImage. Only
        /// UnreadNotifications maps to a ColoredMenuBarImage, so it is the only icon ThemeChanged
        /// reloads. An icon missing from this map makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<NotificationIcon, IMenuBarImage> IconMap = new Dictionary<NotificationIcon, IMenuBarImage>
        {
            {NotificationIcon.Processing, new TemplatedMenuBarImage("sync_mac_blk") },
            {NotificationIcon.Synced, new TemplatedMenuBarImage("complete_mac_blk") },
            {NotificationIcon.Errored, new TemplatedMenuBarImage("alert_mac_blk") },
            {NotificationIcon.Paused, new TemplatedMenuBarImage("pause_mac_blk") },
            {NotificationIcon.Idle, new TemplatedMenuBarImage("idle_mac_blk") },
            {NotificationIcon.NoNetwork, new TemplatedMenuBarImage("error2_mac_blk") },
            {NotificationIcon.UnreadNotifications, new ColoredMenuBarImage("unread_noti_mac_red_light", "unread_noti_mac_red_dark") },
        };
        private readonly IAppStatus _appStatus;
        private readonly StatusPopupWindowService _statusPopupWindowService;
        private readonly Func<MenuBarController> _menuBarControllerFactory;
        /// <summary>
        /// TryInvoke can return null; SetupPopupNotificationCenter tries it again only while
        /// _popupNotificationCenter is still null.
        /// </summary>
        private readonly Mutable<IPopupNotificationCenter> _popupNotificationCenterMutable;
        private readonly IEnvironment _environment;
        private static readonly NSString AppleThemeChangedKey = new NSString("AppleInterfaceThemeChangedNotification");

        /// <summary>
        /// Holds the appStatus.Changed subscription and the notification-center subscription; both
        /// end when Dispose runs.
        /// </summary>
        private readonly CompositeDisposable _scope;

        private NSStatusItem _statusBarItem;
        /// <summary>
        /// Last message applied on the main thread. It is null until UpdateAppStatus has applied
        /// its first message, which is why ThemeChanged checks it.
        /// </summary>
        private StatusNotificationMessage _currentMenubarStatusMessage;
        /// <summary>
        /// Once set, UpdateIcon stops drawing the unread icon and leaves the badge from
        /// CenterChanged in place.
        /// </summary>
        private IPopupNotificationCenter _popupNotificationCenter;
        private IDisposable _menuOpenedSubscription;
        private IMenuBarController _menuController;

        /// <summary>
        /// Static, so one settings instance serves every controller; it is resolved on the first
        /// signed-in update, with the lock keeping the lookup to one.
        /// </summary>
        private static ICustomerSettings _customerSettings;
        private static object _customerSettingsLock = new object();

        private NSPopover _popover;
        /// <summary>
        /// Observer token for the close-callout notification; DidClose removes and clears it.
        /// </summary>
        private NSObject _popoverObserverToken;

        public MenuBarStatusItemViewController(
            IAppStatus appStatus,
            IMenuBarController preLoadedMenuController,
            Func<MenuBarController> controllerFactory,
            Mutable<IPopupNotificationCenter> popupNotificationCenterMutable,
            IEnvironment environment)
        {
            if (appStatus == null)
            {
                throw new ArgumentNullException(nameof(appStatus), "[NullGuard] appStatus is null.");
            }

            if (preLoadedMenuController == null)
            {
                throw new ArgumentNullException(nameof(preLoadedMenuController), "[NullGuard] preLoadedMenuController is null.");
            }

            if (controllerFactory == null)
            {
                throw new ArgumentNullException(nameof(controllerFactory), "[NullGuard] controllerFactory is null.");
            }

            if (popupNotificationCenterMutable == null)
            {
                throw new ArgumentNullException(nameof(popupNotificationCenterMutable), "[NullGuard] popupNotificationCenterMutable is null.");
            }

            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment), "[NullGuard] environment is null.");
            }

            _appStatus = appStatus;
            _menuBarControllerFactory = controllerFactory;
            _menuController = preLoadedMenuController;
            // Initialize builds AppMenu, so it must run before the menu is assigned to the status
            // item below.
            _menuController.Initialize();

            _popupNotificationCenterMutable = popupNotificationCenterMutable;
            _environment = environment;

            _statusBarItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);

            // Applies the current status before the Changed subscription exists, so the icon and
            // tooltip do not wait for the first change.
            UpdateAppStatus(appStatus);
            // While the item has a menu, clicking the button opens that menu; SwitchMode later
            // clears it.
            _statusBarItem.Menu = _menuController.AppMenu;

            _statusPopupWindowService = Locator.Current.GetService<StatusPopupWindowService>();
            
            // The theme observer is registered only on Mojave or later; Dispose checks the same
            // condition before removing it.
            if (_environment.OSVersion >= Constants.Mojave)
            {
                NSDistributedNotificationCenter.GetDefaultCenter().AddObserver(this, new ObjCRuntime.Selector(AppleThemeChangedSelectorKey), AppleThemeChangedKey, null);
            }

            _scope = new CompositeDisposable();
            appStatus.Changed.Subscribe(UpdateAppStatus)
                .WithScope(_scope);
        }

        public NSView StatusItemView => _statusBarItem?.Button;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _menuOpenedSubscription?.Dispose();
                _scope.Dispose();

                try
                {
                    // Same version check as in the constructor, so removal is tried only where the
                    // observer was added.
                    if (_environment.OSVersion >= Constants.Mojave)
                    {
                        NSDistributedNotificationCenter.GetDefaultCenter().RemoveObserver(this, AppleThemeChangedKey, null);
                    }
                }
                catch (Exception ex)
                {
                    // This can happen if framework removes our observer before we get to dispose of ourself. 
                    App.Logger.Error(ex, $"Failed to remove kvo observer for '{AppleThemeChangedKey}'");
                }
            }
        }

        /// <summary>
        /// The name must match the selector that SwitchMode assigns as the button's action.
        /// </summary>
        [Export("menuButtonClicked:")]
        public void MenuButtonClick(NSObject sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");
            }

            App.AddBusinessMetric(
                BusinessMetrics.TaskbarClick);

            ShowStatusPopup();
        }

        [Export("themeChanged:")]
        public void ThemeChanged(NSObject change)
        {
            if (change == null)
            {
                throw new ArgumentNullException(nameof(change), "[NullGuard] change is null.");
            }

            // Don't update if icon hasn't been setup yet
            if (_currentMenubarStatusMessage != null)
            {
                // Looks up the image for the last applied icon, not for a new status.
                var icon = IconMap[_currentMenubarStatusMessage.Icon];

                // Only colored images keep separate light and dark images chosen inside GetImage,
                // so they are the only ones that need fetching again after a theme switch.
                if (icon is ColoredMenuBarImage)
                {
                    // When the theme changes, defaults need to be synchronized before you
                    // can fetch the new colour scheme.
                    NSUserDefaults.StandardUserDefaults.Synchronize();
                    // Reads _currentMenubarStatusMessage again inside the block, so the icon for
                    // the newest applied message is used.
                    InvokeOnMainThread(() =>
                    {
                        UpdateIcon(_currentMenubarStatusMessage.Icon);
                    });
                }
            }
        }

        private void UpdateAppStatus(IAppStatus appStatus)
        {
            // Settings are resolved only after sign-in; before that, GetNotificationMessage
            // receives null.
            if (appStatus.IsCustomerSignedIn && _customerSettings == null)
            {
                // Checked once without the lock and again with ??= inside it, so callers that race
                // here resolve the service only once.
                lock (_customerSettingsLock)
                {
                    _customerSettings ??= Locator.CurrentMutable.GetService<ICustomerSettings>();
                }
            }

            var newMenubarStatusMessage = appStatus.GetNotificationMessage(_customerSettings);
            // When the new message equals the last one under this != comparison, nothing is posted
            // to the main thread.
            if (_currentMenubarStatusMessage != newMenubarStatusMessage)
            {
                InvokeOnMainThread(() =>
                {
                    // On the first update the current message is null, so null == Synced is false
                    // and the icon is set.
                    if (!(_currentMenubarStatusMessage?.Icon == newMenubarStatusMessage.Icon))
                    {
                        UpdateIcon(newMenubarStatusMessage.Icon);
                    }

                    // On the first update a null new Message compares equal to the null current
                    // one, so the tooltip is not set in that case.
                    if (_currentMenubarStatusMessage?.Message != newMenubarStatusMessage.Message)
                    {
                        // A null or empty message gets the fixed no-status text; otherwise the
                        // message is placed into the status format string.
                        var messageText = string.IsNullOrEmpty(newMenubarStatusMessage.Message) 
                            ? Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_contextmenu_hover_no_status_message
                            : string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_contextmenu_hover_status_message, newMenubarStatusMessage.Message);

                        _statusBarItem.Button.ToolTip = messageText;
                    }

                    // Stored last, so the comparisons above see the previous message.
                    _currentMenubarStatusMessage = newMenubarStatusMessage;
                });
            }
        }

        private void UpdateIcon(NotificationIcon icon)
        {
            try
            {
                // The popup notification center draws the unread icon itself, so leave the image as it is.
                if (icon == NotificationIcon.UnreadNotifications && _popupNotificationCenter != null)
                {
                    // Keeps whatever image is on the button, normally the badge drawn by
                    // CenterChanged.
                    return;
                }

                // GetImage throws InvalidOperationException when the named image can't be loaded.
                _statusBarItem.Button.Image = IconMap[icon].GetImage();
            }
            catch (Exception ex)
            {
                // After logging, the same lookup runs once more; if it fails again, the exception
                // goes to the caller.
                App.Logger.Error(ex, "Failed to determine system theme. Falling back to dark icon. ");
                _statusBarItem.Button.Image = IconMap[icon].GetImage();
            }
        }

        public void ShowStatusPopup()
        {
            _statusPopupWindowService.ShowRelativeTo(_statusBarItem.Button);
        }

        public void SwitchMode(AppMode mode)
        {
            // Each call builds a new controller and initializes it, which also replaces the
            // application's main menu.
            var newController = _menuBarControllerFactory();
            newController.Initialize();

            // The swap happens only when a controller exists and the factory returned a different
            // instance; the old controller is disposed after the field is replaced.
            if (!(_menuController is null) && !ReferenceEquals(_menuController, newController))
            {
                var oldController = _menuController;
                _menuController = newController;
                oldController?.Dispose();

                // Still holds the previous controller's menu if one is attached, so it is disposed
                // before the item is cleared below.
                var menu = _statusBarItem.Menu;
                menu?.Dispose();
                // Runs only on a real controller swap; the center is set up at most once.
                SetupPopupNotificationCenter();
            }

            // With no menu, a click fires the button's action instead of opening a menu.
            _statusBarItem.Menu = null;

            // Reapplies the current icon on every MenuOpen value, whatever that value is.
            _menuOpenedSubscription = _menuController.MenuOpen.Subscribe(_ =>
            {
                UpdateIcon(_currentMenubarStatusMessage.Icon);
            });

            // Sends clicks to MenuButtonClick on this controller.
            _statusBarItem.Button.Action = new ObjCRuntime.Selector("menuButtonClicked:");
            _statusBarItem.Button.Target = this;
        }

        private void SetupPopupNotificationCenter()
        {
            // Check if we've setup popup notification center, if not initialize.
            if (_popupNotificationCenter is null)
            {
                // A null result leaves the field null, so a later swap in SwitchMode tries again.
                _popupNotificationCenter = _popupNotificationCenterMutable.TryInvoke();

                // If we have a center now, subscribe to changes
                if (!(_popupNotificationCenter is null))
                {
                    // Published and elapsed events are merged and sampled every 2 seconds, so
                    // CenterChanged runs at most once per window and only when an event fell
                    // inside it.
                    _popupNotificationCenter.NotificationPublished
                        .Merge(_popupNotificationCenter.NotificationElapsed)
                        .Sample(TimeSpan.FromSeconds(2))
                        .Subscribe(_ => CenterChanged())
                        .WithScope(_scope);

                    // UpdateIcon no longer draws the unread icon now that a center exists, so the
                    // badge is drawn here right away.
                    if (_currentMenubarStatusMessage.Icon == NotificationIcon.UnreadNotifications)
                    {
                        CenterChanged();
                    }
                }
            }
        }

        public void ShowBalloonTip(string title, string message, int timeout)
        {
            if (title == null)
            {
                throw new ArgumentNullException(nameof(title), "[NullGuard] title is null.");
            }

            if (message == null)
            {
                throw new ArgumentNullException(nameof(message), "[NullGuard] message is null.");
            }

            var contentView = new AppIconCalloutView(title, message, timeout, NSImage.ImageNamed("CD-icon"));

            var popoverController = new NSViewController
            {
                View = contentView
            };

            // Making this the delegate routes popoverDidClose: to DidClose.
            _popover = new NSPopover()
            {
                ContentViewController = popoverController,
                WeakDelegate = this
            };

            // Observer to close the popover on expiry if user doesn't click to dismiss
            _popoverObserverToken = NSNotificationCenter.DefaultCenter.AddObserver(Constants.ClosePopoverCalloutEvent,
                (notify) =>
                {
                    // PerformClose leads to popoverDidClose:, so DidClose does the cleanup.
                    _popover?.PerformClose(this);
                });

            // An empty rect makes the popover use the whole button as its anchor, shown on the
            // button's MinY edge.
            _popover.Show(CGRect.Empty, _statusBarItem.Button, NSRectEdge.MinYEdge);
        }

        /// <summary>
        /// Runs after each close: it removes the callout observer, releases the token and the
        /// popover, and clears both fields so the next ShowBalloonTip starts fresh.
        /// </summary>
        [Export("popoverDidClose:")]
        private void DidClose(NSNotification notification)
        {
            if (_popoverObserverToken != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_popoverObserverToken);
            }

            notification?.Dispose();
            _popoverObserverToken?.Dispose();
            _popoverObserverToken = null;

            _popover?.Dispose();
            _popover = null;
        }

        /// <summary>
        /// Draws an unread-count badge on the status button, but only when notification badging is
        /// enabled in the customer settings.
        /// </summary>
        private void CenterChanged()
        {
            // Only update the badge where the setting to show notifications is enabled.
            if (_appStatus.IsCustomerSignedIn && _customerSettings == null)
            {
                lock (_customerSettingsLock)
                {
                    _customerSettings ??= Locator.CurrentMutable.GetService<ICustomerSettings>();
                }
            }

            // With no settings yet, the value is treated as false and no badge is drawn.
            if (_customerSettings?.EnableNotificationBadging ?? false)
            {
                // Counts new notifications that are neither stories nor this-day items. For
                // example, 3 new notifications with 1 StoriesNotification among them give 2.
                var unreadCount = _popupNotificationCenter.Notifications.Count(n => n.IsNew && !(n is PopupNotificationCenter.Story.StoriesNotification || n is PopupNotificationCenter.ThisDay.ThisDayNotification));

                // Don't update if no unread notifications 
                if (unreadCount > 0)
                {
                    // A count of 0 never reaches this point, so the previous image stays; the
                    // badge is sized from the status item's Image.
                    InvokeOnMainThread(() =>
                    {
                        _statusBarItem.Button.Image = BadgedIcon.DrawBadge(unreadCount, _statusBarItem.Image.Size);
                    });
                }
            }
        }
    }
}

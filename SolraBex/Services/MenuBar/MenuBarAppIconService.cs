/*
 * Creates the menu bar status item view controller on the main thread and forwards mode switches,
 * balloon tips and status-popup requests to it. Initialize must run before any other method,
 * because each of them uses the controller field that only Initialize assigns. All work is
 * marshalled to the main thread so callers may use the service from any thread.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.PopupNotificationCenter;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public class MenuBarAppIconService : NSObject, IAppIconService
    {
        private readonly IAppStatus _appStatus;
        private readonly IMenuBarController _preLoadedMenuBarController;
        private readonly Func<MenuBarController> _menuBarControllerFactory;
        private readonly Mutable<IPopupNotificationCenter> _popupNotificationCenterMutable;
        private readonly IEnvironment _environment;

        public MenuBarAppIconService(IAppStatus appStatus, 
                                     Func<MenuBarController> menuBarControllerFactory,
                                     PreloadedMenuBarController preLoadedMenuBarController, 
                                     Mutable<IPopupNotificationCenter> popupNotificationCenterMutable,
                                     IEnvironment environment)
        {
            _appStatus = appStatus;
            _preLoadedMenuBarController = preLoadedMenuBarController;
            _menuBarControllerFactory = menuBarControllerFactory;
            _popupNotificationCenterMutable = popupNotificationCenterMutable;
            _environment = environment;
        }

        /// <summary>
        /// Stays null until Initialize has run. Initialize uses the blocking InvokeOnMainThread, so
        /// the field is set by the time it returns.
        /// </summary>
        MenuBarStatusItemViewController _menuBarStatusItemViewController;

        public void Initialize()
        {
             InvokeOnMainThread(() => { _menuBarStatusItemViewController = new MenuBarStatusItemViewController(_appStatus, _preLoadedMenuBarController, _menuBarControllerFactory, _popupNotificationCenterMutable, _environment); });
        }

        public void SwitchMode(AppMode mode)
        {
            InvokeOnMainThread(() =>
            {
                _menuBarStatusItemViewController.SwitchMode(mode);
            });
        }

        /// <summary>
        /// Unlike the other methods, this queues its work with BeginInvokeOnMainThread and returns
        /// without waiting for the tip to show. The timeout is passed through unchanged.
        /// </summary>
        public void ShowBalloonTip(string title, string message, int timeout = 7000)
        {
            BeginInvokeOnMainThread(() =>
            {
                _menuBarStatusItemViewController.ShowBalloonTip(title, message, timeout);
            });
        }

        public void ShowStatusWindow()
        {
            InvokeOnMainThread(() =>
            {
                _menuBarStatusItemViewController.ShowStatusPopup();
            });
        }
    }
}

/*
 * Builds the preloaded status-bar menu and the application's main menu bar. Initialize creates a
 * menu with a hidden status line, an About item and a Quit item, subscribes to IAppStatus.Changed
 * to keep the status line up to date, and then installs a main menu with application, Edit and
 * Window menus. The controller is the status menu's delegate, so menu open and close events reach
 * it and are pushed as true and false through MenuOpen. Initialize must run before AppMenu is
 * read, since it stays null until then; Dispose releases the menu and the status subscription.
 */
using System;
using System.Reactive.Subjects;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.AboutWindow;
using Foundation;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public class PreloadedMenuBarController : NSObject, IMenuBarController
    {
        private readonly IAboutWindowService _aboutWindowService;
        private readonly IAppStatus _appStatus;
        private NSMenu _appMenu;
        private NSMenuItem _appStatusMenuItem;
        private IDisposable _appStatusChangedSubscription;
        /// <summary>
        /// Receives true when the menu opens and false when it closes, and is never completed.
        /// </summary>
        private readonly Subject<bool> _menuOpenedSubject;

        public PreloadedMenuBarController(
            IAppStatus appStatus,
            IAboutWindowService aboutWindowService)
        {
            if (appStatus == null)
            {
                throw new ArgumentNullException(nameof(appStatus), "[NullGuard] appStatus is null.");
            }

            if (aboutWindowService == null)
            {
                throw new ArgumentNullException(nameof(aboutWindowService), "[NullGuard] aboutWindowService is null.");
            }

            _menuOpenedSubject = new Subject<bool>();
            _appStatus = appStatus;
            _aboutWindowService = aboutWindowService;
        }

        #region NSMenu Delegates

        /// <summary>
        /// AppKit calls this by its exported name because the controller is set as the menu's
        /// WeakDelegate in Initialize.
        /// </summary>
        [Export("menuWillOpen:")]
        private void OnMenuWillShow(NSMenu menu)
        {
            _menuOpenedSubject.OnNext(true);
        }

        [Export("menuDidClose:")]
        private void OnMenuClose(NSMenu menu)
        {
            _menuOpenedSubject.OnNext(false);
        }

        #endregion

        public IObservable<bool> MenuOpen => _menuOpenedSubject;

        public NSMenu AppMenu => _appMenu;

        /// <summary>
        /// Initializes the Application Menu.
        /// </summary>
        public void Initialize()
        {
            _appMenu = new NSMenu();
            // Starts hidden with placeholder text; UpdateAppStatus below replaces the title and
            // shows the item when the status text is not empty.
            _appStatusMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_message_nonetwork)
            {
                Enabled = false,
                Hidden = true
            };
            _appMenu.WeakDelegate = this;
            _appMenu.AddItem(_appStatusMenuItem);
            _appMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_about, (s, e) =>
            {
                App.AddBusinessMetric(
                    BusinessMetrics.TaskbarClick,
                    1,
                    "About");

                _aboutWindowService.Show();
            }));

            _appMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_mac_quit, (s, e) =>
            {
                App.AddBusinessMetric(
                    BusinessMetrics.TaskbarClick,
                    1,
                    "QuitAmazonDrive");

                ShutdownApplication(_appMenu);
            }));
            // Subscribes first and then applies the current status right away, so the line is
            // correct before the first change arrives.
            _appStatusChangedSubscription = _appStatus.Changed.Subscribe(UpdateAppStatus);
            UpdateAppStatus(_appStatus);
            // Replaces NSApplication's main menu with a new one each time Initialize runs.
            AddApplicationMenu();
        }

        private void AddApplicationMenu()
        {
            var menubar = new NSMenu();
            NSApplication.SharedApplication.MainMenu = menubar;

            // ---- Application Menu
            var appMenuItem = new NSMenuItem();
            menubar.AddItem(appMenuItem);
            var appMenu = new NSMenu();
            appMenuItem.Submenu = appMenu;
            appMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_about, (s, e) =>
            {
                App.AddBusinessMetric(
                    BusinessMetrics.TaskbarClick,
                    1,
                    "About");

                _aboutWindowService.Show();
            }));

            appMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_mac_quit, (s, e) =>
            {
                App.AddBusinessMetric(
                    BusinessMetrics.TaskbarClick,
                    1,
                    "QuitAmazonDrive");

                // Passes the status menu as the sender, which ShutdownApplication does not use.
                ShutdownApplication(_appMenu);
            }));

            // ---- Edit menu
            var editMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_edit);
            menubar.AddItem(editMenuItem);
            var editMenu = new NSMenu(Strings.clouddrive_desktop_menu_edit);
            editMenuItem.Submenu = editMenu;
            // Command-X sends cut: with a null target, so AppKit delivers it along the responder
            // chain to the first responder; copy and paste below work the same way.
            editMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_menu_cut, "x", (s, e) => NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("cut:"), null, this)) { KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask });
            editMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_menu_copy, "c", (s, e) => NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("copy:"), null, this)) { KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask });
            editMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_menu_paste, "v", (s, e) => NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("paste:"), null, this)) { KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask });


            // window menu 
            var windowItem = new NSMenuItem(Strings.clouddrive_desktop_menu_window);
            menubar.AddItem(windowItem);
            var windowMenu = new NSMenu(Strings.clouddrive_desktop_menu_window);
            windowItem.Submenu = windowMenu;
            // Command-M sends performMiniaturize: along the responder chain, which minimizes the
            // key window.
            windowMenu.AddItem(new NSMenuItem(Strings.clouddrive_desktop_menu_minimize, "m", (s, e) => NSApplication.SharedApplication.SendAction(new ObjCRuntime.Selector("performMiniaturize:"), null, this)) { KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask });
        }

        private void UpdateAppStatus(IAppStatus status)
        {
#pragma warning disable 618
            // Calls the overload without customer settings, whose obsolete warning 618 is
            // suppressed here. The text comes from the field rather than the parameter and is then
            // applied on the main thread.
            var statusText = _appStatus.GetNotificationMessage().Message;

            InvokeOnMainThread(() =>
            {
                _appStatusMenuItem.Title = statusText;
                // A null or empty status hides the line instead of leaving an empty item in the
                // menu.
                _appStatusMenuItem.Hidden = string.IsNullOrEmpty(statusText);
            });
#pragma warning restore 618
        }

        private void ShutdownApplication(NSObject sender)
        {
            // IAppShutdown is resolved when Quit is clicked, not when the menu is built.
            var appShutdown = Locator.Current.GetService<IAppShutdown>();
            appShutdown.Quit();
        }

        public void Dispose()
        {
            _appMenu?.Dispose();
            _appStatusChangedSubscription?.Dispose();
        }
    }
}

/*
 * Builds two menus and keeps the pause/resume item in step with the worker state. One is the
 * application menu, kept in a field and exposed through AppMenu; the other is the OS main menu
 * bar, with App, Edit and Window menus. The controller is the application menu's delegate. Each
 * time that menu opens or closes it records a metric and pushes true or false to the MenuOpen
 * observable. On opening it also refreshes the pause/resume and release-notes items from the app
 * status on a background task. Initialize must be called first, since these items do not exist
 * before it runs.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.Intents;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Serilog.Events;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.CloudDrive.UI;
using CoreGraphics;
using ObjCRuntime;
using Amazon.CloudDrive.UI.Commands;
using Splat;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public class MenuBarController : NSObject, IMenuBarController, IDisposable
    {
        private readonly IAppStatus _appStatus;
        private readonly IEventService _eventService;
        private readonly IAboutWindowService _aboutWindowService;
        private readonly IDiagnosticsWindowService _diagnosticWindowService;
        private readonly IAmazonLogs _logs;
        private readonly IWindowManager _windowManager;
        private readonly PauseTransferActivityCommand _pauseTransferActivityCommand;
        private readonly ResumeTransferActivityCommand _resumeTransferActivityCommand;
        /// <summary>
        /// Emits true when the application menu opens and false when it closes, and is exposed as
        /// MenuOpen. A plain Subject keeps no state, so subscribers see only changes that happen
        /// after they subscribe.
        /// </summary>
        private readonly Subject<bool> _menuOpenedSubject;

        public MenuBarController(IAppStatus appStatus,
                                    IEventService eventService, 
                                    IAboutWindowService aboutWindowService, 
                                    IDiagnosticsWindowService diagnosticWindowService,
                                    PauseTransferActivityCommand pauseTransferActivityCommand,
                                    ResumeTransferActivityCommand resumeTransferActivityCommand,
                                    IAmazonLogs logs,
                                    IWindowManager windowManager)
        {
            _appStatus = appStatus;
            _eventService = eventService;
            _aboutWindowService = aboutWindowService;
            _diagnosticWindowService = diagnosticWindowService;
            _pauseTransferActivityCommand = pauseTransferActivityCommand;
            _resumeTransferActivityCommand = resumeTransferActivityCommand;
            _logs = logs;
            _windowManager = windowManager;

            _menuOpenedSubject = new Subject<bool>();

            // Both commands are given the OverflowMenuClick metric here, before any menu item can
            // run them through PauseResumeApplication.
            _pauseTransferActivityCommand.Metric = BusinessMetrics.OverflowMenuClick;
            _resumeTransferActivityCommand.Metric = BusinessMetrics.OverflowMenuClick;
        }

        public void Initialize()
        {
            // The application menu is built first because it creates the items that
            // UpdateAppStatus later writes to. AddOSMenuBar then replaces the application's main
            // menu.
            AddApplicationMenu();

            AddOSMenuBar();
        }

        private NSMenuItem _pauseResumeMenuItem;

        private void AddApplicationMenu()
        {
            // The title starts as the pause text. UpdateAppStatus rewrites the title, image and
            // enabled flag on every menu opening. The click handler checks the state at click time
            // instead of trusting the title.
            _pauseResumeMenuItem = new NSMenuItem(Strings.clouddrive_desktop_pause, (s, e) =>
            {
                PauseResumeApplication();
            });
            _pauseResumeMenuItem.Image = NSImage.ImageNamed("pause-icon-gray16");
            // The named image is shrunk to 12 by 12 points for the menu; the other items use 13 by
            // 13.
            _pauseResumeMenuItem.Image.Size = new CGSize(12, 12);

            // The "," key equivalent, together with the Command mask set below, gives this item
            // the Command-comma shortcut.
            var preferencesMenuItem = (new NSMenuItem(Strings.clouddrive_desktop_contextmenu_preferences, ",", (s, e) =>
            {
                // In this menu, the Preferences and Quit items report under YourAccountClick. The
                // same items in the OS menu bar report under OverflowMenuClick.
                App.AddBusinessMetric(BusinessMetrics.YourAccountClick, 1, "Preferences");
                App.EventService.Publish(new ShowPreferencesIntent());
            }));
            preferencesMenuItem.Image = NSImage.ImageNamed("setting-icon-gray15");
            preferencesMenuItem.Image.Size = new CGSize(13, 13);
            preferencesMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;

            var managePhotosMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_photoslink, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.YourAccountClick, 1, "OpenPhotosWebsite");
                App.EventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.WebPhotos));
            });
            managePhotosMenuItem.Image = NSImage.ImageNamed("photo-icon-gray15");
            managePhotosMenuItem.Image.Size = new CGSize(13, 13);

            var manageStorageMenuItem = new NSMenuItem(Strings.clouddrive_desktop_preferences_manageStorage, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.YourAccountClick, 1, "ManageStorage");
                App.EventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage));
            });
            manageStorageMenuItem.Image = NSImage.ImageNamed("manage-storage-icon-gray");
            manageStorageMenuItem.Image.Size = new CGSize(13, 13);

            var helpMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_help, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "HelpCenter");
                _eventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.Help));
            });
            helpMenuItem.Image = NSImage.ImageNamed("help-icon-gray15");
            helpMenuItem.Image.Size = new CGSize(13, 13);

            // Kept in a field because UpdateAppStatus enables it only while the network is
            // available.
            _releaseNotesMainMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_releasenotes, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "ReleaseNotes");
                _eventService.Publish(new ShowReleaseNotesWindowIntent("ApplicationMenu"));
            });
            _releaseNotesMainMenuItem.Image = NSImage.ImageNamed("ic-notes-grey-16");
            _releaseNotesMainMenuItem.Image.Size = new CGSize(13, 13);

            var sendFeedbackMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_sendfeedback, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "SendFeedback");
                _eventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.GetLinkForSendFeedback(Locator.Current)));
                // Besides opening the feedback link, this also starts sending the logs for
                // processing.
                _logs.SendLogsForProcessing();
            });
            sendFeedbackMenuItem.Image = NSImage.ImageNamed("icon-feedback-grey-16");
            sendFeedbackMenuItem.Image.Size = new CGSize(13, 13);

            var aboutMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_about, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "About");
                _aboutWindowService.Show();
            });
            aboutMenuItem.Image = NSImage.ImageNamed("about-grey16");
            aboutMenuItem.Image.Size = new CGSize(13, 13);

            var quitMenuItem = new NSMenuItem(Strings.clouddrive_desktop_mac_quit, "q", (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.YourAccountClick, 1, "QuitAmazonDrive");
                ShutdownApplication();
            });
            quitMenuItem.Image = NSImage.ImageNamed("exit-icon-gray17");
            quitMenuItem.Image.Size = new CGSize(13, 13);
            quitMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;

            // The delegate wiring below sends this menu's open and close notifications to
            // OnMenuWillShow and OnMenuClose through their exported selectors.
            _appMenu = new NSMenu();
            // With automatic enabling off, the Enabled values set in UpdateAppStatus stay as set
            // instead of being recomputed by AppKit's item validation.
            _appMenu.AutoEnablesItems = false;
            _appMenu.WeakDelegate = this; // NB: use WeakDelegate to avoid cyclic references and memory leaks
            _appMenu.AddItem(_pauseResumeMenuItem);
            _appMenu.AddItem(preferencesMenuItem);
            _appMenu.AddItem(NSMenuItem.SeparatorItem);
            _appMenu.AddItem(managePhotosMenuItem);
            _appMenu.AddItem(manageStorageMenuItem);
            _appMenu.AddItem(helpMenuItem);
            _appMenu.AddItem(NSMenuItem.SeparatorItem);
            _appMenu.AddItem(_releaseNotesMainMenuItem);
            _appMenu.AddItem(sendFeedbackMenuItem);
            _appMenu.AddItem(aboutMenuItem);
            _appMenu.AddItem(NSMenuItem.SeparatorItem);
            _appMenu.AddItem(quitMenuItem);
        }

        private void AddOSMenuBar()
        {
            // A new, empty menu bar replaces whatever main menu the application had.
            var menubar = new NSMenu();
            NSApplication.SharedApplication.MainMenu = menubar;

            // 1st menu item must be there as contains all submenus
            var appMenuItem = new NSMenuItem();
            menubar.AddItem(appMenuItem);

            // Items in this first submenu appear under the application's name in the macOS menu
            // bar.
            var appMenu = new NSMenu();
            appMenuItem.Submenu = appMenu;
            appMenu.AutoEnablesItems = false;

            // This repeats the application menu's About handler, but this menu has no delegate, so
            // opening it does not trigger the status refresh.
            var aboutMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_about, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "About");
                _aboutWindowService.Show();
            });
            appMenu.AddItem(aboutMenuItem);
            appMenu.AddItem(NSMenuItem.SeparatorItem);

            var preferencesMenuItem = (new NSMenuItem(Strings.clouddrive_desktop_contextmenu_preferences, ",", (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "Preferences");
                App.EventService.Publish(new ShowPreferencesIntent());
            }));
            preferencesMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            appMenu.AddItem(preferencesMenuItem);

            var helpMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_help, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "HelpCenter");
                _eventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.Help));
            });
            appMenu.AddItem(helpMenuItem);

            var sendFeedbackMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_support_sendfeedback, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "SendFeedback");
                _eventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.GetLinkForSendFeedback(Locator.Current)));
                _logs.SendLogsForProcessing();
            });
            appMenu.AddItem(sendFeedbackMenuItem);

            var releaseNotesMenuItem = new NSMenuItem(Strings.clouddrive_desktop_contextmenu_releasenotes, (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "ReleaseNotes");
                _eventService.Publish(new ShowReleaseNotesWindowIntent("ApplicationMenu"));
            });
            appMenu.AddItem(releaseNotesMenuItem);

            appMenu.AddItem(NSMenuItem.SeparatorItem);

            // Shift-Command-W closes every window the window manager tracks, not only the front
            // one.
            var closeMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_closewindow, "w", (s, e) =>
            {
                _windowManager.CloseAll();
            });
            closeMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask | NSEventModifierMask.ShiftKeyMask;
            appMenu.AddItem(closeMenuItem);

            appMenu.AddItem(NSMenuItem.SeparatorItem);

            var quitMenuItem = new NSMenuItem(Strings.clouddrive_desktop_mac_quit, "q", (s, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.OverflowMenuClick, 1, "QuitAmazonDrive");
                ShutdownApplication();
            });
            quitMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            appMenu.AddItem(quitMenuItem);

            var editMenuItem = (new NSMenuItem(Strings.clouddrive_desktop_menu_edit));
            menubar.AddItem(editMenuItem);

            var editMenu = new NSMenu(Strings.clouddrive_desktop_menu_edit);
            editMenuItem.Submenu = editMenu;
            // Automatic enabling is on here, so cut, copy and paste are enabled only when
            // something in the responder chain handles their selectors.
            editMenu.AutoEnablesItems = true;
            var cutMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_cut, "x");
            // With an action but no target, AppKit sends cut: to the first responder, such as a
            // focused text field.
            cutMenuItem.Action = new Selector("cut:");
            cutMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            editMenu.AddItem(cutMenuItem);

            var copyMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_copy, "c");
            copyMenuItem.Action = new Selector("copy:");
            copyMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            editMenu.AddItem(copyMenuItem);

            var pasteMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_paste, "v");
            pasteMenuItem.Action = new Selector("paste:");
            pasteMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            editMenu.AddItem(pasteMenuItem);

            var windowMenuItem = (new NSMenuItem(Strings.clouddrive_desktop_menu_window));
            menubar.AddItem(windowMenuItem);

            // AutoEnablesItems is left at its default here, unlike the App menu.
            var menu = new NSMenu(Strings.clouddrive_desktop_menu_window);
            windowMenuItem.Submenu = menu;

            var minimizeMenuItem = new NSMenuItem(Strings.clouddrive_desktop_menu_minimize, "m", (s, e) =>
            {
                // A null target sends performMiniaturize: down the responder chain, which
                // minimizes the key window when there is one.
                NSApplication.SharedApplication.SendAction(new Selector("performMiniaturize:"), null, this);
            });
            minimizeMenuItem.KeyEquivalentModifierMask = NSEventModifierMask.CommandKeyMask;
            menu.AddItem(minimizeMenuItem);
        }
        #region OnMenuWillShow and OnMenuClose

        /// <summary>
        /// The same label is used for both the open and the close metric, so the two can be paired.
        /// </summary>
        const string EventTag = "ContextMenu";

        [Export("menuWillOpen:")]
        void OnMenuWillShow(NSMenu menu)
        {
            App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag);
            _menuOpenedSubject.OnNext(true);

            // The refresh runs off the UI thread. The items are first set from the current state,
            // then the status is refreshed, then they are set again from the refreshed state. The
            // menu may already be visible with the first values.
            Task.Run(() =>
            {
                UpdateAppStatus(_appStatus);
                _appStatus.UpdateStatus();
                UpdateAppStatus(_appStatus);
            });
        }

        [Export("menuDidClose:")]
        void OnMenuClose(NSMenu menu)
        {
            App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1, EventTag);
            _menuOpenedSubject.OnNext(false);
        }
        #endregion

        private NSMenuItem _releaseNotesMainMenuItem;

        /// <summary>
        /// Maps the aggregated worker state to the pause/resume item's title, image and enabled
        /// flag. For example, Paused gives the resume text, the ResumeGray16 image and an enabled
        /// item. Running gives the pause text with PauseGray16. Transitioning, Stopped and
        /// ForceStopped leave the title as an empty string, and ForceStopped also disables the
        /// item. Any other state throws, which ends the background task before the main-thread
        /// update.
        /// </summary>
        private void UpdateAppStatus(IAppStatus appStatus)
        {
            NSImage menuImage;
            string menuItemText = string.Empty;
            bool isEnabled = true;

            switch (appStatus.WorkersStateMachine.GlobalState)
            {
                case Infrastructure.State.Workers.AggregatedWorkerState.Transitioning:
                    isEnabled = true;
                    menuImage = Images.Assets[UI.ImageType.PauseGray16];
                    break;
                case Infrastructure.State.Workers.AggregatedWorkerState.Stopped:
                    isEnabled = true;
                    menuImage = Images.Assets[UI.ImageType.PauseGray16];
                    break;
                case Infrastructure.State.Workers.AggregatedWorkerState.Running:
                    isEnabled = true;
                    menuItemText = Strings.clouddrive_desktop_pause;
                    menuImage = Images.Assets[UI.ImageType.PauseGray16];
                    break;
                case Infrastructure.State.Workers.AggregatedWorkerState.Paused:
                    isEnabled = true;
                    menuItemText = Strings.clouddrive_desktop_resume;
                    menuImage = Images.Assets[UI.ImageType.ResumeGray16];
                    break;
                case Infrastructure.State.Workers.AggregatedWorkerState.ForceStopped:
                    isEnabled = false;
                    menuImage = Images.Assets[UI.ImageType.PauseGray16];
                    break;
                default:
                    throw new NotImplementedException(string.Format("Not handled Global Worker State: {0}", appStatus.WorkersStateMachine.GlobalState));
            }

            // The menu items are changed on the main thread. InvokeOnMainThread blocks the
            // background task until this finishes. The release-notes item follows
            // IsNetworkAvailable as read at this moment.
            InvokeOnMainThread(() =>
            {
                _pauseResumeMenuItem.Title = menuItemText;
                _pauseResumeMenuItem.Enabled = isEnabled;
                _pauseResumeMenuItem.Image = menuImage;
                _releaseNotesMainMenuItem.Enabled = _appStatus.IsNetworkAvailable;
            });
        }

        private void ShutdownApplication()
        {
            // The shutdown service is looked up from the Splat locator when Quit is clicked, not
            // injected through the constructor.
            var appShutdown = Locator.Current.GetService<IAppShutdown>();
            appShutdown.Quit();
        }

        private void PauseResumeApplication()
        {
            // Only the Paused state leads to resume. Running, Stopped, Transitioning and
            // ForceStopped all run the pause command, though ForceStopped has the item disabled
            // after a refresh.
            if (_appStatus.WorkersStateMachine.GlobalState == Infrastructure.State.Workers.AggregatedWorkerState.Paused)
            {
                _resumeTransferActivityCommand.Execute(null);
                return;
            }

            _pauseTransferActivityCommand.Execute(null);
        }

        /// <summary>
        /// Null until Initialize has built the application menu.
        /// </summary>
        public NSMenu AppMenu
        {
            get { return _appMenu; }
        }

        /// <summary>
        /// The subject is exposed only as an IObservable, so callers can subscribe but cannot push
        /// values.
        /// </summary>
        public IObservable<bool> MenuOpen
        {
            get { return _menuOpenedSubject; }
        }

        private NSMenu _appMenu;
    }
}

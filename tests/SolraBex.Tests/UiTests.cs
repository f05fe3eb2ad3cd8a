/*
 * UI tests that drive the app's AppKit windows, menus and notifications in-process through the
 * service locator and the app's event service, then poll until the interface shows the expected
 * state. Each test begins with Wire, which initializes the process-wide app once and starts the
 * event-handler worker; disposing its result stops that worker. Windows are found by walking the
 * visible windows' view trees for a given view type (Shown and Gone), and Until polls any
 * condition every 20 ms for up to 5 s. Alerts and pop-up menus are answered through the static
 * NSAlert.Answer and NSMenu.ChooseOnPopUp hooks, and settings, hooks and culture live across
 * tests, so tests set back what they changed.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Feedback;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.UI.SelectiveSync;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using System.Reactive.Linq;
using Amazon.CloudDrive;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;
using WebKit;
using Xunit;

namespace SolraBex.Tests
{
    /// <summary>
    /// Tests share one app instance and its settings, which is why the assembly turns off test
    /// parallelization; a test's leftovers are the next test's starting state.
    /// </summary>
    public class UiTests
    {
        [Fact]
        public void PreferencesWindowSavesTheUploadLimitToTheCustomerSettings()
        {
            // The using disposes the Stop returned by Wire at the end of the test, stopping the
            // event-handler worker that Wire started for the intents published here.
            using var events = Wire();
            App.EventService.Publish(new ShowPreferencesIntent());
            var window = (PreferencesWindowService)Locator.Current.GetService<IPreferencesWindowService>();
            Shown<PreferencesView>();
            var vm = window.PreferencesViewModel;
            var settings = Locator.Current.GetService<ICustomerSettings>();
            // Choosing a value that differs from the stored one means the wait below can only
            // succeed after a real save: a stored 250 makes the test write 251, anything else
            // makes it write 250.
            var limit = settings.UploadTransferKiloBytesPerSecond == 250 ? 251 : 250;
            vm.UploadThrottlingEnabled = true;
            vm.UploadTransferKilobytesPerSecond = limit;
            // The two flags together ask for one intent to apply the view model to the settings
            // and close the window.
            App.EventService.Publish(new PreferencesActionIntent(CloseAction.Apply | CloseAction.Close, vm));
            Until(() => settings.UploadTransferKiloBytesPerSecond == limit);
            // Without this wait the still-closing window could be the one a later test's Shown
            // finds.
            Gone<PreferencesView>();
        }

        /// <summary>
        /// Out-of-range input is clamped to 1..99999: 0 becomes 1 and 200000 becomes 99999.
        /// </summary>
        [Theory]
        [InlineData(0, 1)]
        [InlineData(200000, 99999)]
        public void PreferencesClampTheUploadLimitToTheSupportedRange(int typed, int saved)
        {
            using var events = Wire();
            App.EventService.Publish(new ShowPreferencesIntent());
            Shown<PreferencesView>();
            var vm = ((PreferencesWindowService)Locator.Current.GetService<IPreferencesWindowService>()).PreferencesViewModel;
            vm.UploadThrottlingEnabled = true;
            vm.UploadTransferKilobytesPerSecond = typed;
            // Checked straight after the set, so the clamp happens in the view model's setter,
            // before any Apply.
            Assert.Equal(saved, vm.UploadTransferKilobytesPerSecond);
            App.EventService.Publish(new PreferencesActionIntent(CloseAction.Apply | CloseAction.Close, vm));
            Until(() => Locator.Current.GetService<ICustomerSettings>().UploadTransferKiloBytesPerSecond == saved);
            Gone<PreferencesView>();
        }

        [Fact]
        public void PreferencesWarnAndKeepTheProxyWhenAManualProxyIsInvalid()
        {
            using var events = Wire();
            var settings = Locator.Current.GetService<ICustomerSettings>();
            // Starting from NoProxy lets the last assert show that the invalid manual proxy was
            // not stored.
            settings.ProxySettingsType = ProxySettingsType.NoProxy;
            App.EventService.Publish(new ShowPreferencesIntent());
            Shown<PreferencesView>();
            var window = (PreferencesWindowService)Locator.Current.GetService<IPreferencesWindowService>();
            var vm = window.PreferencesViewModel;
            string warned = null;
            // Every alert is answered with its first button and its message text kept, so the
            // warning can be checked once the window has closed.
            NSAlert.Answer = a => { warned = a.MessageText; return (nint)(long)NSAlertButtonReturn.First; };
            vm.ProxySettingsType = ProxySettingsType.Manual;
            // Spaces and '!' make this host unusable, so Apply warns instead of saving the proxy.
            vm.IpAddress = "not a host!";
            vm.PortNumber = 8080;
            App.EventService.Publish(new PreferencesActionIntent(CloseAction.Apply | CloseAction.Close, vm));
            Gone<PreferencesView>();
            // Cleared before the asserts, so a failing assert does not leave alerts auto-answered
            // for later tests.
            NSAlert.Answer = null;
            Assert.Equal(Strings.clouddrive_desktop_preferences_proxy_warning_title, warned);
            Assert.Equal(ProxySettingsType.NoProxy, settings.ProxySettingsType);
        }

        [Fact]
        public void MenuBarIconShowsThePreloadedMenuThenTheStatusPopup()
        {
            using var events = Wire();
            // Runs the startup task that sets up the status bar icon and blocks on it; an empty
            // argument list parses to the default startup context.
            new AppIconTask.StartAppIcon(Locator.Current.GetService<IAppIconService>()).Run(StartupContext.Parse(new string[0])).Wait();
            // The status button is the content view of its own window; Last takes the final match
            // when more than one such window exists in the process.
            var button = NSApplication.SharedApplication.Windows.Select(w => w.ContentView).OfType<NSStatusBarButton>().Last();
            Assert.NotNull(button.Image);
            Assert.False(string.IsNullOrEmpty(button.ToolTip));
            var about = Locator.Current.GetService<IAboutWindowService>();
            // In the starting mode a click pops up the menu; the hook picks the About item from
            // it, so the click should open the About window.
            NSMenu.ChooseOnPopUp = m => m.Items.Single(i => i.Title == Strings.clouddrive_desktop_contextmenu_support_about);
            button.PerformClick(null);
            Shown<AboutView>();
            about.Close();
            Until(() => !about.IsOpen);

            // After switching to Backup mode the same button opens the status popup instead of the
            // menu.
            Locator.Current.GetService<IAppIconService>().SwitchMode(AppMode.Backup);
            button.PerformClick(null);
            var popup = Locator.Current.GetService<StatusPopupWindowService>();
            Until(() => popup.IsOpen);
            var header = Shown<StatusPopupHeaderView>();
            var machine = Locator.Current.GetService<IWorkersStateMachine>();
            // The account button in the popup header shows a menu; the hook picks its first item,
            // and the wait below expects it to pause the workers.
            NSMenu.ChooseOnPopUp = m => m.Items[0];
            Views(header.ContentView).OfType<NSButton>().First(b => b.ToolTip == Strings.clouddrive_desktop_preferences_account_title).PerformClick(null);
            Until(() => machine.GlobalState == AggregatedWorkerState.Paused);
            NSMenu.ChooseOnPopUp = null;
            popup.Close();
        }

        [Fact]
        public void AppMenuOpensWebPagesAboutAndPreferencesAndClosesAllWindows()
        {
            using var events = Wire();
            // Initialize builds the main menu; item 0's submenu is the application menu the test
            // clicks through.
            var menu = Locator.Current.GetService<MenuBarController>();
            menu.Initialize();
            var appMenu = NSApplication.SharedApplication.MainMenu.Items[0].Submenu;
            // Single fails if a title is missing or appears twice, so each click hits exactly one
            // item.
            NSMenuItem Item(string title) => appMenu.Items.Single(i => i.Title == title);
            // Opened records each workspace open as "open:" plus its target; the count taken here
            // lets the waits detect new opens.
            var opened = NSWorkspace.SharedWorkspace.Opened.Count;
            Item(Strings.clouddrive_desktop_contextmenu_support_help).PerformClick();
            Until(() => NSWorkspace.SharedWorkspace.Opened.Count > opened);
            Item(Strings.clouddrive_desktop_contextmenu_support_sendfeedback).PerformClick();
            // Help already added one entry, so feedback must push the count past opened + 1.
            Until(() => NSWorkspace.SharedWorkspace.Opened.Count > opened + 1);
            // The feedback form's link is absolute (here the old form's: the test customer has no region): it opens as it is.
            Assert.Equal("/clouddrive/desktop/feedback", new Uri(NSWorkspace.SharedWorkspace.Opened.Last().Substring("open:".Length)).AbsolutePath);
            // The three windows are requested back to back, and the Shown calls then wait for each
            // to appear.
            Item(Strings.clouddrive_desktop_contextmenu_support_about).PerformClick();
            Item(Strings.clouddrive_desktop_contextmenu_preferences).PerformClick();
            Item(Strings.clouddrive_desktop_contextmenu_releasenotes).PerformClick();
            var about = Locator.Current.GetService<IAboutWindowService>();
            var preferences = Locator.Current.GetService<IPreferencesWindowService>();
            var notes = Locator.Current.GetService<IReleaseNotesWindowService>();
            Shown<AboutView>();
            Shown<PreferencesView>();
            Shown<ReleaseNotesView>();
            // One Close Window click must close About, Preferences and Release Notes together.
            Item(Strings.clouddrive_desktop_menu_closewindow).PerformClick();
            Until(() => !about.IsOpen && !preferences.IsOpen && !notes.IsOpen);
            Gone<PreferencesView>();
        }

        [Fact]
        public void HomeButtonOpensTheDriveWindowWhereTheFeedbackCampaignPromptsAndRecordsTheRating()
        {
            using var events = Wire();
            // Kept so the original UI culture can be put back when the test ends.
            var culture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture;
            // A plain locale (LANG=C.UTF-8): the invariant culture, which stands for the default en-US.
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            // A fresh campaign id keeps interaction stats from other runs from satisfying the
            // final wait.
            var campaign = Guid.NewGuid().ToString("N");
            // The campaign is keyed by the Help-click trigger and runs from a day ago to a day
            // ahead, so it is active now and the Help click later in this test should bring up its
            // prompt.
            File.WriteAllText(Path.Combine(App.Info.LocalStoragePath, "feedback-campaign.config"), new JObject
            {
                ["IntervalBetweenFeedbackCampaignInDays"] = 0,
                ["Campaigns"] = new JObject
                {
                    ["OverflowMenuClick__HelpCenter"] = new JObject
                    {
                        ["Id"] = campaign, ["Name"] = "ui-test", ["Title"] = "How are we doing?", ["MaxRepeatCount"] = 1, ["DialUpValue"] = uint.MaxValue,
                        ["StartDate"] = DateTimeOffset.Now.AddDays(-1), ["EndDate"] = DateTimeOffset.Now.AddDays(1),
                    },
                },
            }.ToString());
            // The config file is picked up asynchronously; the test waits until the campaign key
            // is loaded before clicking anything.
            Until(() => Locator.Current.GetService<IFeedbackCampaignSettings>().Campaigns.ContainsKey("OverflowMenuClick__HelpCenter"));

            Locator.Current.GetService<IAppIconService>().Initialize();
            Locator.Current.GetService<IAppIconService>().ShowStatusWindow();
            var popup = Shown<StatusPopupHeaderView>();
            // The home tab button, found by its tooltip, opens the drive window; the popup is then
            // closed while the drive window stays.
            Views(popup.ContentView).OfType<NSButton>().First(b => b.ToolTip == Strings.clouddrive_desktop_statuswindow_hometabtitle).PerformClick(null);
            var drive = Shown<DriveMainView>();
            Locator.Current.GetService<StatusPopupWindowService>().Close();

            var menu = Locator.Current.GetService<MenuBarController>();
            menu.Initialize();
            NSApplication.SharedApplication.MainMenu.Items[0].Submenu.Items.Single(i => i.Title == Strings.clouddrive_desktop_contextmenu_support_help).PerformClick();
            // The prompt is expected inside the drive window's own view tree; Until returns the
            // FeedbackView as soon as it exists.
            var prompt = Until(() => Views(drive.ContentView).OfType<FeedbackView>().FirstOrDefault());
            // Clicks the rating button with Tag 4; Send is clicked only after it has become
            // enabled.
            Views(prompt).OfType<NSButton>().First(b => b.Tag == 4).PerformClick(null);
            var send = Views(prompt).OfType<NSButton>().First(b => b.Title == Strings.clouddrive_desktop_contextmenu_support_sendfeedback);
            Until(() => send.Enabled);
            send.PerformClick(null);
            var interactions = Locator.Current.GetService<IFeedbackCampaignInteractions>();
            // TimesShown of 1 for this campaign id shows the prompt and its rating were recorded.
            Until(() => interactions.LatestInteraction.TryGetValue(campaign, out var stats) && stats.TimesShown == 1);
            Locator.Current.GetService<IDriveWindowService>().Close();
            // Sets back the culture saved at the start.
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        [Fact]
        public void AboutWindowShowsTheVersionAndOpensItsLinks()
        {
            using var events = Wire();
            Locator.Current.GetService<IAboutWindowService>().Show();
            var about = Shown<AboutView>();
            // At least one text field must contain the running version string.
            Assert.Contains(Views(about.ContentView).OfType<NSTextField>(), f => f.StringValue.Contains(App.Info.Version));
            // For each link the open count is taken first, then the click must add an entry whose
            // target begins with http.
            foreach (var link in new[] { Strings.clouddrive_desktop_aboutwindow_termsofuse, Strings.clouddrive_desktop_aboutwindow_privacynotice, Strings.clouddrive_desktop_aboutwindow_thirdpartylicenses })
            {
                var opened = NSWorkspace.SharedWorkspace.Opened.Count;
                Views(about.ContentView).OfType<NSButton>().First(b => b.Title == link).PerformClick(null);
                Until(() => NSWorkspace.SharedWorkspace.Opened.Count > opened);
                Assert.StartsWith("open:http", NSWorkspace.SharedWorkspace.Opened.Last());
            }
            Views(about.ContentView).OfType<NSButton>().First(b => b.Title == Strings.clouddrive_desktop_about_close).PerformClick(null);
            // Waits on the window's visibility, since the Close button hides it.
            Until(() => !about.IsVisible);
        }

        [Fact]
        public void ReleaseNotesShowOnceAtAUserStartAndRecordTheVersion()
        {
            using var events = Wire();
            // The server process starts on a free port and is killed when the test ends.
            using var server = new StandInServer();
            // Written under the server's data folder at files/mac/releasenotes; the assert further
            // down expects the page at /mac/releasenotes/ on the server URL.
            var notes = Path.Combine(server.Data, "files", "mac", "releasenotes", "release_notes_en.html");
            Directory.CreateDirectory(Path.GetDirectoryName(notes));
            File.WriteAllText(notes, "<html>notes</html>");
            // The current app-settings file is kept so it can be restored or deleted at the end.
            var file = Path.Combine(Constants.LocalStoragePath, "app-settings.json");
            var before = File.Exists(file) ? File.ReadAllText(file) : null;
            var hosts = before == null ? new JObject() : JObject.Parse(before);
            // Both the token service and release-notes URLs point at the local server; other keys
            // in the file are kept.
            hosts["TokenServiceUrl"] = hosts["ReleaseNotesUrl"] = server.Url;
            File.WriteAllText(file, hosts.ToString());
            // The app reloads the settings file on its own; the test waits until the new URL is in
            // use.
            Until(() => App.Settings.ReleaseNotesUrl == server.Url);
            Assert.True(Locator.Current.GetService<Amazon.Auth.Map.INetworkDetector>().CheckAvailabilityAsync(true).Result);
            var settings = Locator.Current.GetService<ICustomerSettings>();
            // With the stored version at 10 the task should run; after it runs the version is 11
            // and ShouldRun turns false, so the notes show once.
            settings.ReleaseNotesVersion = 10;
            var task = Locator.Current.GetService<ShowReleaseNotesWindowTask>();
            var start = StartupContext.Parse(new string[0]);
            Assert.True(task.ShouldRun(start).Result);
            task.Run(start).Wait();
            var window = Shown<ReleaseNotesView>();
            // Polls the web view's main-frame request until it has a URL, then takes its full
            // string.
            var page = Until(() => Views(window.ContentView).OfType<WebView>().Single().MainFrame.Request?.Url.AbsoluteString);
            // The app appends its version as the currentAppVersion query to the release-notes
            // page.
            Assert.StartsWith(server.Url + "/mac/releasenotes/release_notes_en.html?currentAppVersion=", page);
            Assert.Equal(11, settings.ReleaseNotesVersion);
            Assert.False(task.ShouldRun(start).Result);
            Locator.Current.GetService<IReleaseNotesWindowService>().Close();
            // Puts the settings file back as it was, deleting it if there was none.
            if (before == null) File.Delete(file); else File.WriteAllText(file, before);
        }

        [Fact]
        public void MediaImportToastOpensTheDriveWindowFromItsActionButton()
        {
            using var events = Wire();
            // The event should deliver a notification with the media-import title and an action
            // button; Activate simulates clicking it.
            App.EventService.Publish(new MediaImportStartEvent());
            var toast = Until(() => NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications.LastOrDefault(n => n.Title == Strings.clouddrive_desktop_notification_mediaimport_title));
            Assert.Equal(Strings.clouddrive_desktop_notification_mediaimport_button, toast.ActionButtonTitle);
            NSUserNotificationCenter.DefaultUserNotificationCenter.Activate(toast);
            Shown<DriveMainView>();
            Locator.Current.GetService<IDriveWindowService>().Close();
        }

        /// <summary>An update found by the timed check while the drive window is open is told as a toast, with the
        /// minutes until it installs itself.</summary>
        [Fact]
        public void AnUpdateFoundWhileTheDriveWindowIsOpenIsToldWithTheMinutesUntilItInstalls()
        {
            using var events = Wire();
            App.EventService.Publish(new ShowDriveWindowIntent());
            Shown<DriveMainView>();
            // 5400 seconds until the automatic install is 90 minutes, the number the toast title
            // is expected to show.
            var settings = new Amazon.CloudDrive.Infrastructure.S3UpdateSettings(JObject.Parse("{\"Default\":{\"AutoUpdateAfterTimeInSeconds\":5400}}"), "US", App.Settings);

            App.EventService.Publish(new UpdateAvailableEvent(settings, TimeSpan.FromSeconds(settings.AutoUpdateAfterTimeInSeconds)));

            // The title is built from the same localized format with 90, so only the exact minute
            // count matches.
            var title = string.Format(Strings.clouddrive_desktop_notification_update_title, 90);
            Until(() => NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications.Any(n => n.Title == title));
            Locator.Current.GetService<IDriveWindowService>().Close();
        }

        /// <summary>Enable on the Preferences Sync tab asks first, closes Preferences, deletes the sync database and restarts into sync.</summary>
        [Fact]
        public void EnablingSyncInPreferencesDeletesTheSyncDatabaseAndRestartsIntoSync()
        {
            using var events = Wire();
            // Clearing the Sync flag puts the Sync tab in the state that offers Enable.
            Locator.Current.GetService<ICustomerSettings>().AppMode &= ~AppMode.Sync;
            var sync = Locator.Current.GetService<IFilesSyncDatabase>();
            // Queried once so the sync database file is on disk before the existence check.
            sync.ListExcludedFolders();
            var syncDb = (BaseDatabase)sync;
            Assert.True(File.Exists(syncDb.DatabasePath));
            App.EventService.Publish(new ShowPreferencesIntent());
            var window = Shown<PreferencesView>();
            SyncTab(window);
            // The restart count taken here lets the wait detect the restart this click causes.
            var restarts = Restarts.Args.Count;
            var asked = 0;
            // Counts alerts and confirms each with the first button.
            NSAlert.Answer = a => { asked++; return (nint)(long)NSAlertButtonReturn.First; };
            Views(window.ContentView).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_enablesync).PerformClick(null);
            Until(() => Restarts.Args.Count > restarts);
            NSAlert.Answer = null;
            Gone<PreferencesView>();
            // Exactly one confirmation is asked before the restart.
            Assert.Equal(1, asked);
            Assert.False(File.Exists(syncDb.DatabasePath));
            // The recorded restart arguments must parse to a startup context whose Enable is Sync.
            Assert.Equal(AppMode.Sync, StartupContext.Parse(Restarts.Args.Last()).Enable);
        }

        /// <summary>Preferences' selective sync sheet, "select none", Sync, OK and confirm: the cloud folder is excluded and sync hears of it.</summary>
        [Fact]
        public void SelectiveSyncExcludesTheDeselectedCloudFolderWhenPreferencesAreSaved()
        {
            using var events = Wire();
            var settings = Locator.Current.GetService<ICustomerSettings>();
            var cloud = Locator.Current.GetService<ICloudDriveDatabase>();
            // The new folder needs a parent id, so a root node is saved first when the database
            // has none.
            if (!cloud.HasRootNode)
            {
                cloud.SaveNode(new Node { NodeId = "root-ui", Name = "", Kind = NodeKind.Folder, IsRoot = true, Status = NodeStatus.Available, Parents = new(), Labels = new() });
            }
            // A unique node id keeps earlier runs' folders from matching the final check.
            var folder = new Node { NodeId = "trips-" + Guid.NewGuid().ToString("N"), Name = "Trips", Kind = NodeKind.Folder, Status = NodeStatus.Available, Parents = new() { cloud.RootNode.NodeId }, Labels = new() };
            Assert.True(cloud.SaveNode(folder));
            // Creates a sync folder under the test home and blocks until it reports success.
            Assert.True(Locator.Current.GetService<IAppSyncFolder>().Create(Path.Combine(TestEnvironment.Home, "sync-" + Guid.NewGuid().ToString("N"))).Result);
            settings.AppMode |= AppMode.Sync;
            // Replay plus Connect records sync-settings events from here on, so one published
            // before the final wait is not missed.
            var changed = App.EventService.OfType<SyncSettingsChangedEvent>().Replay();
            using var listening = changed.Connect();
            try
            {
                App.EventService.Publish(new ShowPreferencesIntent());
                var preferences = Shown<PreferencesView>();
                SyncTab(preferences);
                Views(preferences.ContentView).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_preferences_selective_sync_button_text).PerformClick(null);
                // Selective sync opens as a sheet on the Preferences window; Until returns it once
                // attached.
                var sheet = Until(() => preferences.AttachedSheet);
                var vm = Locator.Current.GetService<ISelectiveSyncWindowService>().SelectiveSyncWindowViewModel;
                // The folder list loads asynchronously; Select None only makes sense once Trips is
                // in it.
                Until(() => !vm.IsLoading && vm.SyncFolders.Any(f => f.Name == "Trips"));
                Views(sheet.ContentView).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_selectivesyncwindow_selectnone).PerformClick(null);
                Until(() => vm.SyncFolders.All(f => f.IsChecked == false));
                var sync = Views(sheet.ContentView).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_selectivesyncwindow_sync);
                Until(() => sync.Enabled);
                sync.PerformClick(null);
                Until(() => preferences.AttachedSheet == null);
                // Confirms the alert shown after OK with its first button.
                NSAlert.Answer = a => (nint)(long)NSAlertButtonReturn.First;
                Views(preferences.ContentView).OfType<NSButton>().Single(b => b.Title == Strings.clouddrive_desktop_preferences_okButton).PerformClick(null);
                Gone<PreferencesView>();
                // Saving must add the deselected folder's node id to the excluded folders in the
                // sync database.
                Until(() => Locator.Current.GetService<IFilesSyncDatabase>().ListExcludedFolders().Any(e => e.NodeId == folder.NodeId));
                // Takes the first recorded event, or throws if none arrives within 5 s.
                Assert.NotNull(changed.Timeout(TimeSpan.FromSeconds(5)).FirstAsync().Wait());
            }
            finally
            {
                NSAlert.Answer = null;
                // Sets the hook and the Sync flag back even when the test fails.
                settings.AppMode &= ~AppMode.Sync;
            }
        }

        /// <summary>With sync on, a setting changed (the navigation menu collapsed) keeps the menu's one sync tab.</summary>
        [Fact]
        public void TheNavigationMenuKeepsItsSyncTabWhenASettingChangesWithSyncOn()
        {
            using var events = Wire();
            var settings = Locator.Current.GetService<ICustomerSettings>();
            settings.AppMode |= AppMode.Sync;
            try
            {
                // The menu view model is built directly from the settings and event service and
                // disposed at the end of this block.
                using var menu = new Amazon.CloudDrive.UI.NavigationMenu.MenuViewModel(Locator.Current.GetService<IAppSettings>(), settings, App.EventService);
                var sync = menu.SyncItem;
                Assert.NotNull(sync);
                // Connected before the toggle so the settings change it causes is recorded.
                var changed = settings.Changed.Replay();
                using var listening = changed.Connect();

                menu.ToggleCollapsedCommand.Execute(null);

                changed.Timeout(TimeSpan.FromSeconds(5)).FirstAsync().Wait(); // the menu hears each change before this later subscriber
                // The same instance, not merely an equal one: the sync item was kept rather than
                // rebuilt.
                Assert.Same(sync, menu.SyncItem);
            }
            finally
            {
                // Sync is turned off again whatever the outcome, since settings outlive the test.
                settings.AppMode &= ~AppMode.Sync;
            }
        }

        /// <summary>
        /// Selects the Preferences Sync tab; Single fails unless the window has exactly one tab
        /// view and one Sync tab item.
        /// </summary>
        static void SyncTab(NSWindow preferences)
        {
            var tabs = Views(preferences.ContentView).OfType<NSTabView>().Single();
            // Tab selection is UI work, so it runs on the main thread.
            NSApplication.SharedApplication.InvokeOnMainThread(() => tabs.Select(tabs.Items.OfType<SyncPreferencesTabView>().Single()));
        }

        /// <summary>
        /// Yields a view followed by all its descendants, depth first, by recursing into each
        /// subview.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<NSView> Views(NSView view) =>
            new[] { view }.Concat(view.Subviews.SelectMany(Views));

        // A relaunch would replace the test host: the app's IAppRestart records the arguments instead.
        static readonly RestartRecorder Restarts = new();

        /// <summary>
        /// Each guard sets up its part once per process and is skipped when an earlier test already
        /// did it; the restart recorder is registered as IAppRestart so a restart enqueues its
        /// arguments instead of relaunching.
        /// </summary>
        static IDisposable Wire()
        {
            if (App.DependencyLocator == null)
            {
                App.Init(StartupContext.Parse(new[] { "--source-testing" }));
                Locator.CurrentMutable.Register(() => Restarts, typeof(IAppRestart));
                Program.RegisterPlatform();
            }
            // Directories and the logger are set up only when no log sink service is registered
            // yet.
            if (Locator.Current.GetService<Amazon.CloudDrive.Diagnostics.Sinks.IAmazonLogs>() == null)
            {
                App.BootstrapDirectories();
                App.BootstrapLogger();
            }
            // A customer and its settings are registered from a made-up profile when none exists.
            if (Locator.Current.GetService<ICustomerSettings>() == null)
            {
                new PandaGetUserProfileResponse { user_id = "A1UITEST", name = "Ui Tester", email = "ui@example.com" }.RegisterCustomerAndCustomerSettingsWithAutoFac();
            }
            // The worker is started for every test and waited for; the returned Stop stops it and
            // waits on dispose.
            var worker = Locator.Current.GetService<EventHandlerWorker>();
            worker.Start().Wait();
            return new Stop(() => worker.Stop().Wait());
        }

        /// <summary>
        /// Returns the last visible window whose view tree holds a T, polling until one appears.
        /// </summary>
        static NSWindow Shown<T>() where T : NSView =>
            Until(() => NSApplication.SharedApplication.Windows.LastOrDefault(w => w.IsVisible && w.ContentView != null && Views(w.ContentView).OfType<T>().Any()));

        // Waits until the window has closed and no show or close is pending for it.
        static void Gone<T>() where T : NSView
        {
            Until(() => !NSApplication.SharedApplication.Windows.Any(w => w.IsVisible && w.ContentView != null && Views(w.ContentView).OfType<T>().Any()));
            // InvokeOnMainThread returns only after its block has run, so main-thread work queued
            // earlier has run too; the second call also covers work that round queued.
            NSApplication.SharedApplication.InvokeOnMainThread(() => { });
            NSApplication.SharedApplication.InvokeOnMainThread(() => { });
        }

        /// <summary>
        /// Ends on any value that is neither null nor false, so it waits for true or for an object;
        /// a non-null value is returned to the caller.
        /// </summary>
        static T Until<T>(Func<T> value, int ms = 5000)
        {
            var clock = Stopwatch.StartNew();
            T v;
            while ((v = value()) == null || v is false)
            {
                // Fails once the limit has passed, checked before each 20 ms sleep, so the default
                // 5000 ms allows about 250 polls.
                Assert.True(clock.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(20);
            }
            return v;
        }

        /// <summary>
        /// Runs its action each time Dispose is called, letting Wire hand back the worker stop as a
        /// using target.
        /// </summary>
        sealed class Stop : IDisposable
        {
            readonly Action _a;
            public Stop(Action a) => _a = a;
            public void Dispose() => _a();
        }
    }
}


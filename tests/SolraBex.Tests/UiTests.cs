using System;
using System.Diagnostics;
using System.Threading;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using System.Linq;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.StatusPopup;
using AppKit;
using Xunit;

namespace SolraBex.Tests
{
    public class UiTests
    {
        [Fact]
        public void PreferencesWindowSavesTheUploadLimitToTheCustomerSettings()
        {
            using var events = Wire();
            App.EventService.Publish(new ShowPreferencesIntent());
            var window = (PreferencesWindowService)Locator.Current.GetService<IPreferencesWindowService>();
            Shown(Strings.clouddrive_desktop_preferences_window_title);
            var vm = window.PreferencesViewModel;
            var settings = Locator.Current.GetService<ICustomerSettings>();
            var limit = settings.UploadTransferKiloBytesPerSecond == 250 ? 251 : 250;
            vm.UploadThrottlingEnabled = true;
            vm.UploadTransferKilobytesPerSecond = limit;
            App.EventService.Publish(new PreferencesActionIntent(CloseAction.Apply | CloseAction.Close, vm));
            Until(() => settings.UploadTransferKiloBytesPerSecond == limit);
            Until(() => !window.IsOpen);
        }

        [Fact]
        public void MenuBarIconShowsThePreloadedMenuThenTheStatusPopup()
        {
            using var events = Wire();
            new AppIconTask.StartAppIcon(Locator.Current.GetService<IAppIconService>()).Run(StartupContext.Parse(new string[0])).Wait();
            var button = NSApplication.SharedApplication.Windows.Select(w => w.ContentView).OfType<NSStatusBarButton>().Last();
            Assert.NotNull(button.Image);
            Assert.False(string.IsNullOrEmpty(button.ToolTip));
            var about = Locator.Current.GetService<IAboutWindowService>();
            NSMenu.ChooseOnPopUp = m => m.Items.Single(i => i.Title == Strings.clouddrive_desktop_contextmenu_support_about);
            button.PerformClick(null);
            Shown(Strings.clouddrive_desktop_title);
            about.Close();
            Until(() => !about.IsOpen);

            Locator.Current.GetService<IAppIconService>().SwitchMode(AppMode.Backup);
            button.PerformClick(null);
            var popup = Locator.Current.GetService<StatusPopupWindowService>();
            Until(() => popup.IsOpen);
            Assert.Contains(NSApplication.SharedApplication.Windows, w => w.IsVisible && w.ContentView is NSStackView);
            popup.Close();
        }

        [Fact]
        public void AppMenuOpensWebPagesAboutAndPreferencesAndClosesAllWindows()
        {
            using var events = Wire();
            var menu = Locator.Current.GetService<MenuBarController>();
            menu.Initialize();
            var appMenu = NSApplication.SharedApplication.MainMenu.Items[0].Submenu;
            NSMenuItem Item(string title) => appMenu.Items.Single(i => i.Title == title);
            var opened = NSWorkspace.SharedWorkspace.Opened.Count;
            Item(Strings.clouddrive_desktop_contextmenu_support_help).PerformClick();
            Until(() => NSWorkspace.SharedWorkspace.Opened.Count > opened);
            Item(Strings.clouddrive_desktop_contextmenu_support_about).PerformClick();
            Item(Strings.clouddrive_desktop_contextmenu_preferences).PerformClick();
            var about = Locator.Current.GetService<IAboutWindowService>();
            var preferences = Locator.Current.GetService<IPreferencesWindowService>();
            Shown(Strings.clouddrive_desktop_title);
            Shown(Strings.clouddrive_desktop_preferences_window_title);
            Item(Strings.clouddrive_desktop_menu_closewindow).PerformClick();
            Until(() => !about.IsOpen && !preferences.IsOpen);
        }

        static IDisposable Wire()
        {
            if (App.DependencyLocator == null)
            {
                App.Init(StartupContext.Parse(new[] { "--source-testing" }));
            }
            if (Locator.Current.GetService<ICustomerSettings>() == null)
            {
                new PandaGetUserProfileResponse { user_id = "A1UITEST", name = "Ui Tester", email = "ui@example.com" }.RegisterCustomerAndCustomerSettingsWithAutoFac();
            }
            var worker = Locator.Current.GetService<EventHandlerWorker>();
            worker.Start().Wait();
            return new Stop(() => worker.Stop().Wait());
        }

        static NSWindow Shown(string title) =>
            Until(() => NSApplication.SharedApplication.Windows.FirstOrDefault(w => w.IsVisible && w.Title == title));

        static T Until<T>(Func<T> value, int ms = 5000)
        {
            var clock = Stopwatch.StartNew();
            T v;
            while ((v = value()) == null || v.Equals(false))
            {
                Assert.True(clock.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(20);
            }
            return v;
        }

        sealed class Stop : IDisposable
        {
            readonly Action _a;
            public Stop(Action a) => _a = a;
            public void Dispose() => _a();
        }
    }
}

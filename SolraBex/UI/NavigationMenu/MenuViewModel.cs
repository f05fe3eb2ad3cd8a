/*
 * Builds and maintains the navigation menu: fixed Home, Backup, Download and Settings entries,
 * plus a Sync entry that exists only while the customer's app mode includes the Sync flag.
 * Clicking an entry publishes an intent on the event service instead of switching screens itself.
 * The shown screen comes back in through SelectedScreen, which marks the matching entry selected
 * and records a click metric. The collapsed state is read from customer settings, falling back to
 * the app default. It is written back on each toggle and copied to every entry. A settings-change
 * subscription keeps the Sync entry in step and is released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using ReactiveUI;
using Str = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.NavigationMenu
{
    public class MenuViewModel : ReactiveLiteObject
    {
        private readonly IDisposable _appModeChangedSubscription;
        private readonly IEventService _eventService;
        private Screen _selectedScreen;
        private bool _collapsed;
        private MenuItemViewModel _syncItem;

        public MenuViewModel(
            [NotNull] IAppSettings appSettings,
            [NotNull] ICustomerSettings customerSettings,
            [NotNull] IEventService eventService)
        {
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            _eventService = eventService;

            // Home, Backup and Download navigate by publishing ShowDriveWindowIntent for their
            // screen; Settings publishes ShowPreferencesIntent instead.
            HomeItem = new MenuItemViewModel(Str.clouddrive_desktop_navigationMenu_home,
                ImageType.NavMenuItemHome, ChangeScreenCommand(Screen.Home, eventService));

            BackupItem = new MenuItemViewModel(Str.clouddrive_desktop_navigationMenu_backup,
                ImageType.NavMenuItemBackup, ChangeScreenCommand(Screen.Backup, eventService));

            DownloadItem = new MenuItemViewModel(Str.clouddrive_desktop_navigationMenu_download,
                ImageType.NavMenuItemDownload, ChangeScreenCommand(Screen.Restore, eventService));

            SettingsItem = new MenuItemViewModel(Str.clouddrive_desktop_navigationMenu_setttings,
                ImageType.NavMenuItemSettings, ShowSettingsCommand(eventService));

            // Settings is left out of this list, so it never takes part in selection; its
            // collapsed state is set separately.
            SelectableMenuItems = new List<MenuItemViewModel>
            {
                HomeItem,
                BackupItem,
                DownloadItem
            };

            // This assignment must come after the list and all items exist, because the Collapsed
            // setter walks the list and SettingsItem and would hit null earlier. A stored customer
            // value wins; null falls back to the app default.
            Collapsed = customerSettings.ShouldCollapseNavigationMenu ?? appSettings.DefaultShouldCollapseNavigationMenu;

            ToggleCollapsedCommand =
                new DelegateCommand(_ =>
                {
                    // Flips the state and stores it in customer settings in the same step, so the
                    // stored value matches what the menu shows.
                    Collapsed = !Collapsed;
                    customerSettings.ShouldCollapseNavigationMenu = Collapsed;
                });

            // Subscribed last so that a sync item it creates copies the Collapsed value already
            // set. StartWith delivers the current settings at once, so the sync entry matches the
            // current mode before any change event arrives.
            _appModeChangedSubscription =
                customerSettings.Changed.StartWith(customerSettings).Subscribe(x =>
                {
                    // Every settings change is handled, not only mode changes; ToggleSync with
                    // true while already on keeps the sync item it has.
                    var isSyncEnabled = customerSettings.AppMode.HasFlag(AppMode.Sync);
                    ToggleSync(isSyncEnabled);
                });
        }

        private List<MenuItemViewModel> SelectableMenuItems { get; }

        public MenuItemViewModel HomeItem { get; }

        public MenuItemViewModel BackupItem { get; }

        public MenuItemViewModel DownloadItem { get; }

        public MenuItemViewModel SyncItem
        {
            get => _syncItem;
            private set => RaiseAndSetIfChanged(ref _syncItem, value);
        }

        public MenuItemViewModel SettingsItem { get; }

        public ICommand ToggleCollapsedCommand { get; }

        public bool Collapsed
        {
            get => _collapsed;
            set
            {
                // The items are updated even when the value did not change, so a repeated set
                // reapplies the state to them.
                RaiseAndSetIfChanged(ref _collapsed, value);
                ToggleMenuItemsCollapsedState(value);
            }
        }

        public Screen SelectedScreen
        {
            get => _selectedScreen;
            set
            {
                // Runs on every set, so assigning the same screen again still records another
                // click metric.
                RaiseAndSetIfChanged(ref _selectedScreen, value);
                ActivateSelectedMenuItem(value);
            }
        }

        private void ActivateSelectedMenuItem(Screen screenType)
        {
            // Home is the fallback for any screen not named below and is selected without a
            // metric. For Screen.Sync while sync is off, SyncItem is null and the list does not
            // contain it, so the method returns and leaves the current selection untouched.
            var selectedMenuItem = HomeItem;
            switch (screenType)
            {
                case Screen.Home:
                    selectedMenuItem = HomeItem;
                    App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "HomeTab", "Home");
                    break;

                case Screen.Backup:
                    selectedMenuItem = BackupItem;
                    App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "SchedulesTab", "Schedules");
                    break;

                case Screen.Restore:
                    selectedMenuItem = DownloadItem;
                    App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "DownloadsTab", "Download");
                    break;

                case Screen.Sync:
                    selectedMenuItem = SyncItem;
                    App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "SyncStatusTab", "SyncStatus");
                    break;
            }

            if (!SelectableMenuItems.Contains(selectedMenuItem))
            {
                return;
            }

            // Marks the matched item selected and every other item not selected.
            foreach (var menuItem in SelectableMenuItems)
            {
                menuItem.Selected = menuItem.Equals(selectedMenuItem);
            }
        }

        private void ToggleMenuItemsCollapsedState(bool collapse)
        {
            foreach (var menuItem in SelectableMenuItems)
            {
                menuItem.Collapsed = collapse;
            }

            SettingsItem.Collapsed = collapse;
        }

        [ExcludeFromCodeCoverage]
        private ICommand ShowSettingsCommand(IEventService eventService)
        {
            return new DelegateCommand(_ =>
                {
                    eventService.Publish(new ShowPreferencesIntent());
                });
        }

        [ExcludeFromCodeCoverage]
        private static DelegateCommand ChangeScreenCommand(Screen selectedScreen, IEventService eventService)
        {
            return new DelegateCommand(_ =>
            {
                eventService.Publish(new ShowDriveWindowIntent(selectedScreen, DriveWindowLaunchSource.FromNavMenu));
            });
        }

        /// <summary>
        /// Adds the sync tab when enabled, or removes and disposes it when disabled; records a
        /// metric on every call that gets past the early returns.
        /// </summary>
        private void ToggleSync(bool enableSync)
        {
            if (enableSync)
            {
                // Already on: the sync item there stays; the metric is skipped too.
                if (SyncItem != null)
                {
                    return;
                }

                SyncItem = new MenuItemViewModel(Str.clouddrive_desktop_navigationMenu_sync,
                    ImageType.NavMenuItemSync, ChangeScreenCommand(Screen.Sync, _eventService));
                // A new item takes the menu's current collapsed state, since the list-wide update
                // runs only when Collapsed is set.
                SyncItem.Collapsed = Collapsed;

                SelectableMenuItems.Add(SyncItem);
            }
            else
            {
                if (SyncItem == null)
                {
                    return;
                }

                // Runs Home's command before removing the item, which publishes the same request a
                // click on Home would.
                if (SyncItem.Selected)
                {
                    HomeItem.ShowTabCommand.Execute(null);
                }

                SelectableMenuItems.Remove(SyncItem);
                // The item leaves the list before it is disposed, so later selection or collapse
                // passes never touch it; the property is then cleared through its setter so bound
                // views see the change.
                SyncItem.Dispose();
                SyncItem = null;
            }

            App.AddBusinessMetric(BusinessMetrics.SyncEnabled, 1, enableSync ? "True" : "False");
        }

        protected override void Dispose(bool disposing)
        {
            // The subscription is released first so no settings change can call ToggleSync while
            // the items are being disposed.
            _appModeChangedSubscription.Dispose();
            SelectableMenuItems.Clear();
            HomeItem?.Dispose();
            BackupItem?.Dispose();
            DownloadItem?.Dispose();
            SyncItem?.Dispose();
            SettingsItem?.Dispose();

            base.Dispose(disposing);
        }
    }
}

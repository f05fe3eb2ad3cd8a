using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DragDrop;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.NavigationMenu;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow
{
#if DEBUG
    [ExcludeFromCodeCoverage]
#endif
    public class DriveWindowViewModel : ReactiveLiteObject
    {
        private readonly CompositeDisposable _scope;

        private Screen _activeScreen;
        private TabScreenViewModel _selectedScreen;
        private bool _shouldShowSyncTab;

        public DriveWindowViewModel([NotNull] RestoreTabViewModel restoreTabViewModel, [NotNull] BackupScreenViewModel backupScreenViewModel,
            [NotNull] SyncStatusTabViewModel syncStatusTabViewModel, [NotNull] HomeTabViewModel homeTabViewModel, [NotNull] MenuViewModel menuViewModel, [NotNull] IAccountInfo accountInfo,
            [NotNull] IAppStatus appStatus, [NotNull] DragDropViewModel dragDropViewModel, [NotNull] IEventService eventService, [NotNull] ISchedulers schedulers,
            [NotNull] PauseTransferActivityCommand pauseCommand, [NotNull] ResumeTransferActivityCommand resumeCommand)
        {
            //Null Check
            if (restoreTabViewModel == null) throw new ArgumentNullException(nameof(restoreTabViewModel));
            if (backupScreenViewModel == null) throw new ArgumentNullException(nameof(backupScreenViewModel));
            if (syncStatusTabViewModel == null) throw new ArgumentNullException(nameof(syncStatusTabViewModel));
            if (homeTabViewModel == null) throw new ArgumentNullException(nameof(homeTabViewModel));
            if (menuViewModel == null) throw new ArgumentNullException(nameof(menuViewModel));
            if (accountInfo == null) throw new ArgumentNullException(nameof(accountInfo));
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));
            if (dragDropViewModel == null) throw new ArgumentNullException(nameof(dragDropViewModel));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));
            if (pauseCommand == null) throw new ArgumentNullException(nameof(pauseCommand));
            if (resumeCommand == null) throw new ArgumentNullException(nameof(resumeCommand));

            DragDropOverlayViewModel = dragDropViewModel;
            AccountInfo = accountInfo;
            AppStatus = appStatus;
            RestoreTabViewModel = restoreTabViewModel;
            BackupScreenViewModel = backupScreenViewModel;
            SyncTabViewModel = syncStatusTabViewModel;
            HomeTabViewModel = homeTabViewModel;
            NavMenuViewModel = menuViewModel;
            TransfersPauseCommand = pauseCommand;
            TransfersResumeCommand = resumeCommand;

            SelectedScreen = HomeTabViewModel;

            _scope = new CompositeDisposable();
            eventService.OfType<FilesDroppedEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(FilesDroppedHandler)
                .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            _scope.Dispose();
            RestoreTabViewModel.Dispose();
            BackupScreenViewModel.Dispose();
            SyncTabViewModel.Dispose();
            HomeTabViewModel.Dispose();
            base.Dispose(disposing);
        }

        public bool ShouldShowSyncTab
        {
            get { return _shouldShowSyncTab; }
            set { this.RaiseAndSetIfChanged(ref _shouldShowSyncTab, value); }
        }

        public TabScreenViewModel SelectedScreen
        {
            get { return _selectedScreen; }
            set { this.RaiseAndSetIfChanged(ref _selectedScreen, value); }
        }

        public Screen ActiveTab
        {
            get { return _activeScreen; }
            private set
            {
                this.RaiseAndSetIfChanged(ref _activeScreen, value);
                NavMenuViewModel.SelectedScreen = value;
            }
        }

        public ICommand TransfersPauseCommand { get; }

        public ICommand TransfersResumeCommand { get; }

        public bool SelectedScreenChangedDueToStatusWindowLaunch { get; set; }

        public RestoreTabViewModel RestoreTabViewModel { get; }

        public BackupScreenViewModel BackupScreenViewModel { get; }

        public SyncStatusTabViewModel SyncTabViewModel { get; }

        public HomeTabViewModel HomeTabViewModel { get; }

        public MenuViewModel NavMenuViewModel { get; }

        public IAccountInfo AccountInfo { get; }

        public IAppStatus AppStatus { get; }

        public void SetSelectedScreen(Screen screen)
        {
            ActiveTab = screen;
            switch (screen)
            {
                case Screen.Home:
                    SelectedScreen = HomeTabViewModel;
                    break;
                case Screen.Restore:
                    SelectedScreen = RestoreTabViewModel;
                    break;
                case Screen.Backup:
                    SelectedScreen = BackupScreenViewModel;
                    break;
                case Screen.Sync:
                    SelectedScreen = SyncTabViewModel;
                    break;
                case Screen.ThisDay:
                    SelectedScreen = HomeTabViewModel;
                    HomeTabViewModel.DelightersViewModel.OpenThisDayCommand.Execute("StatusPopup");
                    break;

                default:
                    SelectedScreen = HomeTabViewModel;
                    break;
            }

            HomeTabViewModel.IsSelected = SelectedScreen == HomeTabViewModel;
            BackupScreenViewModel.IsSelected = SelectedScreen == BackupScreenViewModel;
            RestoreTabViewModel.IsSelected = SelectedScreen == RestoreTabViewModel;
            SyncTabViewModel.IsSelected = SelectedScreen == SyncTabViewModel;
        }

        public DragDropViewModel DragDropOverlayViewModel { get; }

        private void FilesDroppedHandler(FilesDroppedEvent dropEvent)
        {
            App.AddHealthMetricWithPivot(HealthMetrics.DragDrop.PathsCount, ActiveTab, dropEvent.Count);
            const BusinessMetrics metric = BusinessMetrics.DragDrop;
            var tag = ActiveTab.ToString();
            App.AddBusinessMetric(metric, dropEvent.Count, dropEvent.OptionTag, tag);
        }
    }
}

/*
 * Drives the home tab screen. It holds the delighters, stats and recent-uploads child view models
 * and refreshes stats and recent uploads while the tab is selected. Refreshes come from four
 * triggers: a repeating timer, batches of finished uploads, cold boot completing, and selection
 * changes. All four go through Refresh, which runs one at a time and drops calls that arrive while
 * one is active. Once cold boot completes, a second timer refreshes aggregated stats on an
 * hour-based interval. Dispose stops the subscriptions and then disposes the child view models,
 * touching the this-day photo view model only if it was ever created.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.HomeTab
{
    public sealed class HomeTabViewModel : TabScreenViewModel
    {
        /// <summary>
        /// Owns every timer and event subscription made in WireEvents, including each stats timer
        /// added later when cold boot completes.
        /// </summary>
        private CompositeDisposable _homeTabSubscriptions;
        /// <summary>
        /// Guard for Refresh, used through Interlock.TryLock and Interlock.Unlock; when TryLock
        /// fails, Refresh returns at once.
        /// </summary>
        private long _refreshLock;

        private readonly IAppSettings _appSettings;
        private readonly IObservable<ITransferEvent> _transferEvents;
        private readonly TickTockTimer _timer;
        /// <summary>
        /// Lazy, so the this-day photo view model is built only when ThisDayPhotoViewModel is first
        /// read.
        /// </summary>
        private readonly Lazy<ThisDayPhotoViewModel> _thisDayPhotoViewModel;

        public HomeTabViewModel(
            [NotNull] ISchedulers schedulers,
            [NotNull] DelightersViewModel delightersViewModel,
            [NotNull] YourStatsViewModel yourStatsViewModel,
            [NotNull] RecentUploadsViewModel recentUploadsViewModel,
            [NotNull] Lazy<ThisDayPhotoViewModel> thisDayPhotoViewModel,
            [NotNull] IObservable<ITransferEvent> transferEvents,
            [NotNull] IAppSettings appSettings,
            [NotNull] IColdBootStatus coldBootStatus,
            [NotNull] IEventService eventService,
            [NotNull] IFolderManager folderManager,
            [NotNull] TickTockTimer timer) : base(schedulers)
        {
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));
            if (delightersViewModel == null) throw new ArgumentNullException(nameof(delightersViewModel));
            if (yourStatsViewModel == null) throw new ArgumentNullException(nameof(yourStatsViewModel));
            if (recentUploadsViewModel == null) throw new ArgumentNullException(nameof(recentUploadsViewModel));
            if (thisDayPhotoViewModel == null) throw new ArgumentNullException(nameof(thisDayPhotoViewModel));
            if (transferEvents == null) throw new ArgumentNullException(nameof(transferEvents));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (coldBootStatus == null) throw new ArgumentNullException(nameof(coldBootStatus));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (folderManager == null) throw new ArgumentNullException(nameof(folderManager));
            if (timer == null) throw new ArgumentNullException(nameof(timer));

            BrowseAndBackupCommand = new DelegateCommand(o => eventService.ExecuteHomeTabIntent(
                new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
                {
                    BackupConfigurationMode = BackupConfigurationMode.Create,
                    InitialPath = folderManager.GetFolderPath(FolderType.Pictures),
                    CanChangeSource = true,
                    CanChangeDestination = true
                }), Pivots.HomeTabEvent.Browse));

            DelightersViewModel = delightersViewModel;
            YourStatsViewModel = yourStatsViewModel;
            RecentUploadsViewModel = recentUploadsViewModel;
            _thisDayPhotoViewModel = thisDayPhotoViewModel;
            ColdBootStatus = coldBootStatus;
            // Observing starts before WireEvents subscribes to ColdBootState changes.
            ColdBootStatus.StartObservingColdBoot();
            _appSettings = appSettings;
            _transferEvents = transferEvents;
            _timer = timer;

            // WireEvents uses _timer, _appSettings and _transferEvents, so it must run after those
            // fields are assigned above.
            WireEvents();
        }

        /// <summary>
        /// The lock is released in the finally block, so an early return for an unselected tab or a
        /// fault from a child refresh still frees it for the next trigger.
        /// </summary>
        private async Task Refresh()
        {
            if (!Interlock.TryLock(ref _refreshLock))
            {
                return;
            }

            try
            {
                if (!IsSelected)
                {
                    return;
                }

                // True while cold boot is Unknown or InProgress; Complete or any other state gives
                // false.
                var refreshFromUser = this.ColdBootStatus.ColdBootState == ColdBootState.Unknown ||
                                      this.ColdBootStatus.ColdBootState == ColdBootState.InProgress;
                YourStatsViewModel.Refresh(refreshFromUser);
                // The tab state depends on the recent-upload count, so it is updated only after
                // that refresh finishes; if the refresh throws, the state is left unchanged.
                await RecentUploadsViewModel.Refresh(refreshFromUser).ConfigureAwait(false);
                UpdateTabState();
            }
            finally
            {
                Interlock.Unlock(ref _refreshLock);
            }
        }

        [ExcludeFromCodeCoverage]
        public DelightersViewModel DelightersViewModel { get; }

        public YourStatsViewModel YourStatsViewModel { get; }

        [ExcludeFromCodeCoverage]
        public RecentUploadsViewModel RecentUploadsViewModel { get; }

        [ExcludeFromCodeCoverage]
        public ThisDayPhotoViewModel ThisDayPhotoViewModel => _thisDayPhotoViewModel.Value;

        public ICommand BrowseAndBackupCommand { get; }
        public IColdBootStatus ColdBootStatus { get; }

        [ExcludeFromCodeCoverage]
        protected override void WireEvents()
        {
            base.WireEvents();
            _homeTabSubscriptions = new CompositeDisposable();

            // The interval comes from HomeTabRefreshTimeInSeconds through a delegate, and each
            // tick starts Refresh on the thread pool; failures of the timer itself are logged.
            _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.HomeTabRefreshTimeInSeconds),
                    dto => Task.Run(Refresh).ObserveFaults(),
                    e => App.Logger.Error(e, "Failed to refresh stats"))
                .WithScope(_homeTabSubscriptions);

            // Only completed, canceled or errored uploads seen while the tab is selected are kept.
            // Buffer(TimeSpan) emits at the end of every one-minute window even when empty, so
            // this path starts a Refresh once a minute, and Refresh returns if the tab is not
            // selected.
            _transferEvents
                .OfType<UploadStatusEvent>()
                .Where(_ => IsSelected)
                .Where(e => e.Status == TransferStatus.Completed || e.Status == TransferStatus.Canceled ||
                            e.Status == TransferStatus.Errored)
                .Buffer(TimeSpan.FromMinutes(1))
                .ObserveOn(Schedulers.TaskpoolScheduler)
                .Subscribe(_ => Task.Run(Refresh).ObserveFaults())
                .WithScope(_homeTabSubscriptions);

            // Each Complete value that arrives starts one refresh and adds another stats timer to
            // the subscription scope; that timer calls YourStatsViewModel.RefreshAsync directly,
            // bypassing the Refresh guard.
            ColdBootStatus
                .ObservableForPropertyValue(x => x.ColdBootState)
                .ObserveOn(Schedulers.TaskpoolScheduler)
                .Where(s => s == ColdBootState.Complete)
                .Subscribe(_ =>
                {
                    Task.Run(Refresh).ObserveFaults();

                    _timer.TickEvery(
                            () => TimeSpan.FromHours(_appSettings.HomeTabAggregationStatRefreshTimeInHours),
                            dto => Task.Run(YourStatsViewModel.RefreshAsync).ObserveFaults(),
                            e => App.Logger.Error(e, "Failed to refresh your stats"))
                        .WithScope(_homeTabSubscriptions);
                })
                .WithScope(_homeTabSubscriptions);
        }

        [ExcludeFromCodeCoverage]
        public override void SetFilter(TransferItemFilter filter)
        {
        }

        /// <summary>
        /// Runs on both selection and deselection; the IsSelected check inside Refresh makes
        /// deselection a no-op.
        /// </summary>
        protected override void HandleSelectedScreen(bool isSelected)
        {
            Task.Run(Refresh).ObserveFaults();
        }

        /// <summary>
        /// Example: with 3 recent uploads the main tab is shown, with 0 the empty state.
        /// </summary>
        protected override void UpdateTabState()
        {
            // The main view whenever any recent uploads exist; otherwise the empty view.
            TabState = RecentUploadsViewModel.RecentUploads.Count > 0 ? DriveWindowTabState.MainTab : DriveWindowTabState.EmptyState;
        }

        /// <summary>
        /// Subscriptions are disposed first so no timer or upload event starts a new refresh while
        /// the child view models are being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _homeTabSubscriptions?.Dispose();

            if (_thisDayPhotoViewModel.IsValueCreated)
            {
                _thisDayPhotoViewModel.Value.Dispose();
            }

            ((IDisposable)ColdBootStatus)?.Dispose();
            DelightersViewModel.Dispose();
            YourStatsViewModel.Dispose();
            RecentUploadsViewModel.Dispose();
            base.Dispose(disposing);
        }
    }
}

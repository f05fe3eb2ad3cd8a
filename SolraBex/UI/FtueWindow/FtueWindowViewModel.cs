/*
 * Backs the onboarding window: it owns the page state, the Pictures and Videos default-folder
 * models and the learn-more command. At construction it sets both folders unselected and, on a
 * pool thread, waits for account info. When that info arrives, the Pictures folder is preselected
 * from the account's benefit flag. IsFetchingAccountInfo is cleared either then or after a
 * three-second timeout. When the state's callback reports completion, backups are created for
 * folders that are both available and selected, and a close intent is published whether or not the
 * flow was completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public class FtueWindowViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// How long to wait for a first account-info update before giving up and clearing the
        /// fetching flag.
        /// </summary>
        private const int AccountInfoWaitTimeInSeconds = 3;

        public const string EventTag = "FTUE";
        public const string WelcomePage = "Welcome";
        public const string FolderSelectPage = "FolderSelect";

        private readonly IEventService _eventService;
        private readonly IAccountInfo _accountInfo;
        private readonly IBackupScannerService _backupScannerService;
        private bool _isFetchingAccountInfo;
        private IDisposable _accountInfoSubscription;
        private IDisposable _accountInfoTimeoutSubscription;
        private readonly FtueWindowSource _source;

        public FtueWindowViewModel([NotNull] IEventService eventService, [NotNull] IFolderManager folderManager,
                                   [NotNull] IAccountInfo accountInfo, [NotNull] IBackupScannerService backupScannerService,
                                   [NotNull] LaunchCloudDriveLinkCommand launchLinkCommand,
                                   [NotNull] ISchedulers schedulers, FtueWindowSource source)
        {
            Guard.ArgNotNull(eventService, nameof(eventService));
            Guard.ArgNotNull(folderManager, nameof(folderManager));
            Guard.ArgNotNull(accountInfo, nameof(accountInfo));
            Guard.ArgNotNull(backupScannerService, nameof(backupScannerService));
            Guard.ArgNotNull(launchLinkCommand, nameof(launchLinkCommand));
            Guard.ArgNotNull(schedulers, nameof(schedulers));

            // Starts true; it is cleared only by OnAccountInfoUpdated or OnAccountInfoError.
            _isFetchingAccountInfo = true;

            Pictures = new DefaultFolderViewModel(folderManager, FolderType.Pictures);
            Movies = new DefaultFolderViewModel(folderManager, FolderType.Videos);

            // The folder models must exist before this line, because DefaultFoldersAvailable reads
            // them to pick the Welcome page's primary action. CloseAction uses _eventService,
            // which is assigned below; this works because the callback runs only later, from a
            // button action.
            State = new FtueState(CloseAction, DefaultFoldersAvailable, source);
            LearnMoreAboutPhotosCommand = new DelegateCommand(
                _ =>
                {
                    App.AddBusinessMetric(BusinessMetrics.Learn, 1, EventTag, FtueWindowViewModel.WelcomePage);
                    launchLinkCommand.Execute(CloudDriveLink.WebPhotos);
                });

            _source = source;

            // Must follow the assignment of _source, which it switches on.
            ConfigureDefaultFoldersStrings();

            _eventService = eventService;
            _accountInfo = accountInfo;
            _backupScannerService = backupScannerService;

            Pictures.Selected = false;
            Movies.Selected = false;

            // Runs the account-info check off the constructor's thread; results reach properties
            // through InvokeOnMainThread.
            Task.Run(() =>
            {
                SubscribeChangesToAccountInfo(schedulers);
            });
        }

        public bool IsFetchingAccountInfo
        {
            get => _isFetchingAccountInfo;
            private set => RaiseAndSetIfChanged(ref _isFetchingAccountInfo, value);
        }

        private void CloseAction(bool completed)
        {
            if (completed)
            {
                // Backups start in the background and are not awaited, so the close intent below
                // is published without waiting for them. Faults of the task go to ObserveFaults.
                Task.Run(OnFtueCompleted).ObserveFaults();
            }

            _eventService.Publish(new CloseFtueWindowIntent(completed));
        }

        [NotNull]
        public ICommand LearnMoreAboutPhotosCommand { get; }

        [NotNull]
        public FtueState State { get; }

        [NotNull]
        public DefaultFolderViewModel Pictures { get; }

        [NotNull]
        public DefaultFolderViewModel Movies { get; }

        public string DefaultFoldersHeader { get; private set; }

        public string DefaultFoldersSubHeader { get; private set; }

        public bool DefaultFoldersAvailable => Pictures?.Available == true || Movies?.Available == true;

        public bool IsPrimeUser => _accountInfo.HasPrimeBenefit;

        public async Task OnFtueCompleted()
        {
            var addBackups = new List<Task>();
            // The metric value is built up as folders qualify. Pictures alone gives Pictures,
            // Movies alone gives Movies, both give Both, and neither leaves NoFolder. A folder
            // counts only if it is available and selected.
            var backupOptions = BusinessMetrics.NoFolder;
            if (Pictures.Available && Pictures.Selected)
            {
                addBackups.Add(_backupScannerService.CreateAndScanDefaultBackup(Pictures.Path));
                backupOptions = BusinessMetrics.Pictures;
            }

            if (Movies.Available && Movies.Selected)
            {
                addBackups.Add(_backupScannerService.CreateAndScanDefaultBackup(Movies.Path));
                backupOptions = backupOptions == BusinessMetrics.Pictures ? BusinessMetrics.Both : BusinessMetrics.Movies;
            }

            // The metric is recorded before the backups finish. Task.WhenAll then waits for all of
            // them, and completes at once on an empty list.
            App.AddBusinessMetric(backupOptions, 1, EventTag, FolderSelectPage);
            await Task.WhenAll(addBackups);
        }

        private void SubscribeChangesToAccountInfo(ISchedulers schedulers)
        {
            // If account info has already been loaded (a value other than
            // DateTimeOffset.MinValue), it is applied straight away with no subscription.
            if (_accountInfo.AccountInfoLastUpdated.HasValue && _accountInfo.AccountInfoLastUpdated != DateTimeOffset.MinValue)
            {
                OnAccountInfoUpdated(_accountInfo.AccountInfoLastUpdated);
                return;
            }

            var accountInfoLastUpdatedObs = _accountInfo.ObservableForPropertyValue(x => x.AccountInfoLastUpdated)
                .Where(x => x.HasValue)
                .ObserveOn(schedulers.TaskpoolScheduler);

            // This subscription only watches for errors. Timeout fails the sequence with a
            // TimeoutException if no non-null update arrives within three seconds, which sends
            // control to OnAccountInfoError.
            _accountInfoTimeoutSubscription = accountInfoLastUpdatedObs
                .Timeout(TimeSpan.FromSeconds(AccountInfoWaitTimeInSeconds))
                .SubscribeOnError(OnAccountInfoError);

            // The first non-null update is handled here. OnAccountInfoUpdated then disposes both
            // subscriptions, so only that first update is acted on and the timeout no longer
            // fires.
            _accountInfoSubscription = accountInfoLastUpdatedObs.Subscribe(OnAccountInfoUpdated);
        }

        private void OnAccountInfoError(Exception e)
        {
            // Stops listening for updates so a late arrival does not change the selection after
            // the timeout; Pictures stays unselected.
            _accountInfoSubscription?.Dispose();

            App.Logger.Error(e, "Failed to load account info");

            this.InvokeOnMainThread(() =>
            {
                IsFetchingAccountInfo = false;
            });
        }

        private void OnAccountInfoUpdated(DateTimeOffset? dto)
        {
            try
            {
                this.InvokeOnMainThread(() =>
                {
                    if (dto != null)
                    {
                        // Pictures is preselected exactly when the account has the benefit flag;
                        // Movies is left unselected.
                        Pictures.Selected = _accountInfo.HasPrimeBenefit;
                    }

                    IsFetchingAccountInfo = false;
                });
            }
            finally
            {
                // Runs in finally, so the subscriptions are released even if scheduling the
                // main-thread work throws.
                _accountInfoTimeoutSubscription?.Dispose();
                _accountInfoTimeoutSubscription = null;
                _accountInfoSubscription?.Dispose();
                _accountInfoSubscription = null;
            }
        }

        private void ConfigureDefaultFoldersStrings()
        {
            switch (_source)
            {
                case FtueWindowSource.FirstTimeOpened:
                    DefaultFoldersHeader = Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_header;
                    DefaultFoldersSubHeader = Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_subheader;
                    break;
                case FtueWindowSource.GetStarted:
                    DefaultFoldersHeader = Strings.clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_header;
                    DefaultFoldersSubHeader = Strings.clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_subheader;
                    break;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "By design, depends on 3rd party API.")]
        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _accountInfoTimeoutSubscription?.Dispose();
                _accountInfoSubscription?.Dispose();
                State?.Dispose();
                Pictures?.Dispose();
                Movies?.Dispose();
            }

            _accountInfoTimeoutSubscription = null;
            _accountInfoSubscription = null;

            base.Dispose(disposing);
        }
    }
}

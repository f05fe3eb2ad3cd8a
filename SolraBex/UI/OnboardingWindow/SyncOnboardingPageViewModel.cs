/*
 * Backs the onboarding sync page. It holds whether sync is on, the parent folder the customer
 * picks, the sync folder path derived from it, and the selective sync view model for choosing
 * cloud folders. ChooseSyncFolder works on the main thread: it may warn about replacing an
 * existing sync folder, then checks the pick against drive, customer and scheduled-folder rules
 * before accepting it. OnSelected records the starting toggle value so OnNext can report whether
 * it changed. When sync is on, OnNext creates the sync folder and, on success, queues the
 * selective sync changes to run after cold boot finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.SelectiveSync;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using ReactiveUI;
namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public partial class SyncOnboardingPageViewModel : OnboardingPageViewModel
    {
        private readonly Amazon.CloudDrive.Services.FileSystem.IFileSystem _fileSystem;
        private readonly IDialogService _dialogService;
        private readonly IOnboardingInfo _onboardingInfo;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IAppSyncFolder _syncFolder;
        private readonly ISelectiveSyncService _selectiveSyncService;
        /// <summary>
        /// Not readonly, because the property setter can replace it and Dispose nulls it.
        /// </summary>
        private SelectiveSyncWindowViewModel _selectiveSyncWindowViewModel;
        private readonly IFolderColdBootInfo _folderColdBootInfo;
        /// <summary>
        /// Parent folder picked by the customer; the sync folder path is always this path joined
        /// with the fixed folder name.
        /// </summary>
        private string _chosenFolderPath;
        private string _syncFolderPath;
        private bool _isSyncEnabled;
        /// <summary>
        /// Value of IsSyncEnabled captured by OnSelected and compared by OnNext.
        /// </summary>
        private bool _initiallyEnabled;

        public SyncOnboardingPageViewModel(Amazon.CloudDrive.Services.FileSystem.IFileSystem fileSystem, IDialogService dialogService, IOnboardingInfo onboardingInfo, ISchedulesManager schedulesManager, IAppSyncFolder syncFolder, ISelectiveSyncService selectiveSyncService, SelectiveSyncWindowViewModel selectiveSyncWindowViewModel, IFolderColdBootInfo folderColdBootInfo, ICustomerSettings customerSettings)
        {
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));
            if (onboardingInfo == null)
                throw new ArgumentNullException(nameof(onboardingInfo));
            if (schedulesManager == null)
                throw new ArgumentNullException(nameof(schedulesManager));
            if (syncFolder == null)
                throw new ArgumentNullException(nameof(syncFolder));
            if (selectiveSyncService == null)
                throw new ArgumentNullException(nameof(selectiveSyncService));
            if (selectiveSyncWindowViewModel == null)
                throw new ArgumentNullException(nameof(selectiveSyncWindowViewModel));
            if (folderColdBootInfo == null)
                throw new ArgumentNullException(nameof(folderColdBootInfo));
            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings));
            _fileSystem = fileSystem;
            _dialogService = dialogService;
            _onboardingInfo = onboardingInfo;
            _schedulesManager = schedulesManager;
            _syncFolder = syncFolder;
            _selectiveSyncService = selectiveSyncService;
            _selectiveSyncWindowViewModel = selectiveSyncWindowViewModel;
            _folderColdBootInfo = folderColdBootInfo;
            // Starts as the user path and is then replaced by the parent of the existing sync
            // folder path. If reading that path throws CustomerSettingNotProvidedException, the
            // user path default stays.
            _chosenFolderPath = fileSystem.UserPath;
            // The toggle starts from the stored app mode's Sync flag; SyncSetupTask can overwrite
            // it before the page is shown.
            _isSyncEnabled = customerSettings.AppMode.HasFlag(AppMode.Sync);
            try
            {
                _chosenFolderPath = PathEx.GetParentPath(_syncFolder.Path);
            }
            catch (CustomerSettingNotProvidedException)
            {
            }

            // Example: if GetParentPath returns C:\Users\a, the sync folder path becomes
            // C:\Users\a\Amazon Drive.
            _syncFolderPath = ConstructSyncFolderPath(_chosenFolderPath);
        }

        public bool IsSyncEnabled
        {
            get { return _isSyncEnabled; }
            set { this.RaiseAndSetIfChanged(ref _isSyncEnabled, value); }
        }

        public string ChosenFolderPath
        {
            get { return _chosenFolderPath; }
            // Setting the chosen folder also recomputes SyncFolderPath, so the two never disagree.
            // RaiseAndSetIfChanged sends no notification when the value is unchanged.
            set
            {
                this.RaiseAndSetIfChanged(ref _chosenFolderPath, value);
                SyncFolderPath = ConstructSyncFolderPath(value);
            }
        }

        public string SyncFolderPath
        {
            get { return _syncFolderPath; }
            // The private setter keeps the sync path derived only from ChosenFolderPath.
            private set { this.RaiseAndSetIfChanged(ref _syncFolderPath, value); }
        }

        public SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel
        {
            get { return _selectiveSyncWindowViewModel; }
            set { this.RaiseAndSetIfChanged(ref _selectiveSyncWindowViewModel, value); }
        }

        /// <summary>
        /// Null when a valid sync folder already exists, otherwise false.
        /// </summary>
        public bool? SelectiveSyncWindowInitialState => _onboardingInfo.IsSyncConfigured ? null : (bool?)false;

        public override Task<bool> OnSelected()
        {
            // If OnNext is reached without OnSelected having run, this stays false, so the changed
            // metric fires whenever sync is on.
            _initiallyEnabled = IsSyncEnabled;
            return Task.FromResult(true);
        }

        public override Task<bool> OnNext()
        {
            if (_initiallyEnabled != IsSyncEnabled)
            {
                App.AddBusinessMetric(BusinessMetrics.OnboardingSyncEnableDefaultChanged);
            }
            App.AddBusinessMetric(BusinessMetrics.OnboardingToNextClick, pageName: "sync");
            
            // With sync off, the page succeeds without creating a folder or touching selective
            // sync.
            if (!IsSyncEnabled)
            {
                // do nothing
                return Task.FromResult(true);
            }
            
            return ConfigureSync();
        }

        /// <summary>
        /// Configures the sync folder and excluded nodes
        /// </summary>
        private async Task<bool> ConfigureSync()
        {
            // Selective sync changes are persisted only after folder creation succeeds; if
            // creation fails, false is returned and selective sync is left alone.
            var success = await CreateSyncFolder().ConfigureAwait(false);
            if (success)
            {
                await PersistChangedNodes().ConfigureAwait(false);
            }
            return success;
        }

        public void ChooseSyncFolder()
        {
            // The dialogs run inside a main-thread callback, so ChooseSyncFolder returns before
            // the user has picked anything.
            BeginInvokeOnMainThread(async () =>
            {
                if (_onboardingInfo.IsSyncConfigured)
                {
                    // warn the user that they're changing their sync folder
                    var response = await _dialogService.ShowModalDialog(
                        Strings.clouddrive_desktop_onboarding_syncfolder_changeexisting_header,
                        Strings.clouddrive_desktop_onboarding_syncfolder_changeexisting_warningmessage,
                        Strings.clouddrive_desktop_yes,
                        Strings.clouddrive_desktop_no);
                    if (response != DialogResult.PositiveActionClicked)
                    {
                        return;
                    }
                }
                var selectedFolders = _dialogService.ShowFolderSelectionDialog(
                    Strings.clouddrive_desktop_onboarding_folderconflict_folderdialogheader,
                    ChosenFolderPath);
                // Only the first selected folder is used. A null result or an empty selection both
                // give null, which cancels without a message.
                var folderPath = selectedFolders?.FirstOrDefault();
                if (folderPath == null)
                {
                    return;
                }

                // Checks run in this order: drive, customer, then overlap with scheduled folders.
                // The first failing check shows its warning and leaves ChosenFolderPath unchanged.
                if (!_syncFolder.ValidateDrive(folderPath))
                {
                    await _dialogService.ShowWarning(Strings.clouddrive_desktop_onboarding_invalidsyncfolder_header,
                        Strings.clouddrive_desktop_onboarding_foldernotallowed_warningmessage);

                    return;
                }
                if (!_syncFolder.ValidateCustomer(folderPath))
                {
                    await _dialogService.ShowWarning(Strings.clouddrive_desktop_onboarding_folderconflict_warningheader,
                        Strings.clouddrive_desktop_onboarding_folderconflict_warningmessage);

                    return;
                }
                if (IsSyncFolderOverlappingWithScheduledFolders(folderPath))
                {
                    await _dialogService.ShowWarning(Strings.clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_header,
                        Strings.clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_warningmessage);

                    return;
                }
                // Comparing before the assignment means the metric counts only a folder that
                // differs from the current one.
                if (ChosenFolderPath != folderPath)
                {
                    App.AddHealthMetric(HealthMetrics.Onboarding.DifferentSyncFolderChosen);
                }
                ChosenFolderPath = folderPath;
            });
        }

        private bool IsSyncFolderOverlappingWithScheduledFolders(string syncPath)
        {
            // The sync path is normalized with a trailing slash once; schedule paths are passed as
            // stored.
            var normalizedSyncPath = syncPath.NormalizePathWithTrailingSlash();
            IEnumerable<IScheduleRecord> schedulesRecords = _schedulesManager.ListSchedules();
            // Any overlapping schedule rejects the folder; an empty schedule list accepts it.
            return schedulesRecords.Any(x => IsOverlappingFolder(x.LocalPath, normalizedSyncPath));
        }

        private static bool IsOverlappingFolder(string schedulePath, string normalizedSyncPath)
        {
            return PathEx.IsOverlappingFolder(schedulePath, normalizedSyncPath);
        }

        private Task PersistChangedNodes()
        {
            // The changes are read here, before the cold-boot continuation is queued, rather than
            // inside it.
            var changes = _selectiveSyncWindowViewModel.GetSelectiveSyncChanges();
            if (changes.ChangedFolders?.Any() == true)
            {
                App.AddBusinessMetric(BusinessMetrics.OnboardingDefaultCloudFolderChanged);
            }

            // The continuation is not awaited: this method returns true at once, and folder
            // exclusion and node updates run only after ColdBootingFinished completes. Awaiting t
            // rethrows a faulted cold boot, which is then logged and no updates are applied.
            _folderColdBootInfo.ColdBootingFinished.ContinueWith(async t =>
            {
                try
                {
                    await t;
                    _selectiveSyncService.ExcludeCloudFoldersInRoot();
                    foreach (var treeItem in changes.ChangedFolders)
                    {
                        // IsChecked != false treats both true and null as included; only an
                        // explicit false excludes the node.
                        await _selectiveSyncService
                            .UpdateNode(treeItem.Node, treeItem.IsChecked != false);
                    }
                }
                catch (Exception e)
                {
                    App.Logger.Error(e.ToString());
                }
            });
            return Task.FromResult(true);
        }

        private static string ConstructSyncFolderPath(string path)
        {
            return Path.Combine(path, "Amazon Drive");
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the selective sync view model whatever the disposing flag, then nulls the
            // field so a repeated Dispose skips it.
            _selectiveSyncWindowViewModel?.Dispose();
            _selectiveSyncWindowViewModel = null;

            base.Dispose(disposing);
        }
    }
}

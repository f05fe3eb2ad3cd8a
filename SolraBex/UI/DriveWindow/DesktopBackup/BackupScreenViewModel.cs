/*
 * Serves as the view model for the backup tab. It exposes the item list, a drive picker and an
 * empty-state view model to the view. A filter chosen for the tab goes to both the one-time and
 * the scheduled detail view models. When the tab gains or loses focus, it pauses or resumes
 * loading for whichever detail view matches the current selection. It also starts one-time backups
 * and opens the backup configuration window for new schedules.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public sealed class BackupScreenViewModel : TabScreenViewModel
    {
        readonly IEnumerationService _enumerationService;
        readonly ICloudDriveDatabase _cloudDriveDatabase;

        public BackupScreenViewModel(ISchedulers schedulers, IGlobalBackupTransferState globalBackupTransferState, IEnumerationService enumerationService, ICloudDriveDatabase cloudDriveDatabase, BackupItemsViewModel backupItemsViewModel, CloudDrivePickerViewModel cloudDrivePickerViewModel, EmptyBackupStateViewModel emptyBackupStateViewModel, IEventService eventService, IAppStatus appStatus) : base(schedulers)
        {
            Guard.ArgumentNotNull(schedulers, nameof(schedulers));
            Guard.ArgumentNotNull(globalBackupTransferState, nameof(globalBackupTransferState));
            Guard.ArgumentNotNull(enumerationService, nameof(enumerationService));
            Guard.ArgumentNotNull(cloudDriveDatabase, nameof(cloudDriveDatabase));
            Guard.ArgumentNotNull(backupItemsViewModel, nameof(backupItemsViewModel));
            Guard.ArgumentNotNull(cloudDrivePickerViewModel, nameof(cloudDrivePickerViewModel));
            Guard.ArgumentNotNull(emptyBackupStateViewModel, nameof(emptyBackupStateViewModel));
            Guard.ArgumentNotNull(eventService, nameof(eventService));
            Guard.ArgumentNotNull(appStatus, nameof(appStatus));

            _enumerationService = enumerationService;
            _cloudDriveDatabase = cloudDriveDatabase;

            GlobalBackupTransferState = globalBackupTransferState;
            BackupItemsViewModel = backupItemsViewModel;
            PickerViewModel = cloudDrivePickerViewModel;
            EmptyBackupStateViewModel = emptyBackupStateViewModel;
            WorkersStateMachine = appStatus.WorkersStateMachine;

            // Opens the configuration window in create mode, with both the source and the
            // destination left for the user to choose.
            AddScheduledBackupCommand = new DelegateCommand(a =>
            {
                eventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
                {
                    BackupConfigurationMode = BackupConfigurationMode.Create,
                    CanChangeSource = true,
                    CanChangeDestination = true
                }));
            });
        }

        public IGlobalBackupTransferState GlobalBackupTransferState { get; }

        public BackupItemsViewModel BackupItemsViewModel { get; }

        public CloudDrivePickerViewModel PickerViewModel { get; }

        public EmptyBackupStateViewModel EmptyBackupStateViewModel { get; }

        public IWorkersStateMachine WorkersStateMachine { get; }

        public ICommand AddScheduledBackupCommand { get; }

        /// <summary>
        /// Both detail view models get the same filter, so switching between the one-time item and
        /// a schedule keeps the filter the user picked.
        /// </summary>
        public override void SetFilter(TransferItemFilter filter)
        {
            BackupItemsViewModel.OneTimeBackupItemsViewModel.SelectedFilter = filter;
            BackupItemsViewModel.ScheduledBackupItemsViewModel.DisplayFilter = filter;
        }

        /// <summary>
        /// Only the detail view for the current selection is paused or resumed; with nothing
        /// selected, nothing changes.
        /// </summary>
        protected override void HandleSelectedScreen(bool isSelected)
        {
            if (BackupItemsViewModel.SelectedItem == null)
            {
                return;
            }

            if (BackupItemsViewModel.SelectedItem.ScheduleId == "ManualUpload")
            {
                // Loading is suspended while the tab is hidden (isSelected false) and resumed when
                // it is shown again.
                BackupItemsViewModel.OneTimeBackupItemsViewModel.TransferItemsLoadSuspended = !isSelected;
            }
            else
            {
                BackupItemsViewModel.ScheduledBackupItemsViewModel.LoadSuspended = !isSelected;
            }
        }

        protected override void UpdateTabState()
        {
        }

        public void StartOneTimeBackup(IEnumerable<string> paths, [CanBeNull] string destinationNodeId)
        {
            Guard.ArgumentNotNull(paths, nameof(paths));

            // Enumeration runs on the thread pool and is not awaited, so the method returns before
            // any paths are processed.
            Task.Run(() => _enumerationService.EnumerateOneTimeBackupUploadPaths(paths, destinationNodeId));
            // The metric is recorded as soon as enumeration is started. A null destination and the
            // root node's id both count as "Root"; any other node id counts as "Other".
            App.AddBusinessMetric(BusinessMetrics.UploadDestinationSelect, 1, destinationNodeId == null || destinationNodeId == _cloudDriveDatabase.RootNode.NodeId ? "Root" : "Other");
        }
    }
}

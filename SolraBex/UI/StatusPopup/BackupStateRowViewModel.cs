/*
 * Drives the backup row of the status popup by feeding backup-specific icons, text and a target
 * screen into the generic transfer-row base. It maps the global backup state to an icon and text
 * pair and carries out the row's call to action. When no backup items are counted, the row offers
 * to start a backup. Otherwise the base class picks the action. A retry publishes one intent per
 * scheduled backup that has failures, plus one for the one-time backup, and then records a metric.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public sealed class BackupStateRowViewModel : TransferStateRowViewModel<IGlobalBackupTransferState>
    {
        private static readonly ImageType _transferringIcon = ImageType.BackupBlue;
        private static readonly ImageType _pausedIcon = ImageType.PauseGray;
        /// <summary>
        /// Both suspended branches below use this text, with or without errors, and only the icon
        /// differs between them.
        /// </summary>
        private static readonly string PausedText = Strings.clouddrive_desktop_statuspopup_backuppaused;

        public BackupStateRowViewModel(
            [NotNull] IGlobalBackupTransferState backupTransferState,
            [NotNull] IEventService eventService)
            : base(backupTransferState, eventService)
        {
            // These checks run only after the base constructor has already received the same
            // arguments.
            if (backupTransferState == null) throw new ArgumentNullException(nameof(backupTransferState));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
        }

        protected override ImageType TransferringIcon => _transferringIcon;
        protected override string TransferringText => Strings.clouddrive_desktop_statuspopup_backingup;
        protected override string CompletedText => Strings.clouddrive_desktop_backup_complete;
        protected override Screen TabType => Screen.Backup;

        protected override void Action()
        {
            switch (ActionType)
            {
                case CallToAction.RetryErrored:
                    // The key of each pair is the scheduled backup id passed to the intent. Only
                    // schedules with failures get an intent, so failure counts of 0, 2 and 5
                    // across three schedules publish two intents.
                    foreach (var scheduled in GlobalState.ScheduledBackupTransferStates as IEnumerable<KeyValuePair<string, IScheduledBackupTransferState>>)
                    {
                        var scheduledBackupId = scheduled.Key;
                        var scheduledBackupstate = scheduled.Value;

                        if (scheduledBackupstate.Stats.FailedCount > 0)
                        {
                            EventService.Publish(new RetryErroredUploadsIntent(scheduledBackupId));
                        }
                    }

                    // When there is no one-time state, the null-conditional yields a null int, and
                    // null > 0 is false, so no intent is sent. The one-time backup is addressed by
                    // the fixed id "ManualUpload".
                    if (GlobalState.OneTimeBackupTransferState?.Stats.FailedCount > 0)
                    {
                        EventService.Publish(new RetryErroredUploadsIntent("ManualUpload"));
                    }

                    // This metric is recorded once per click, even when no intent was published.
                    App.AddHealthMetricWithPivot(HealthMetrics.CallToAction.RetryErrored, Pivots.TransferMode.Backup);

                    break;

                case CallToAction.StartBackup:
                    // Opens the configuration window in create mode, with both source and
                    // destination editable.
                    EventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
                    {
                        BackupConfigurationMode = BackupConfigurationMode.Create,
                        CanChangeSource = true,
                        CanChangeDestination = true
                    }));
                    App.AddBusinessMetric(BusinessMetrics.StatusPopupStartBackup);
                    App.AddHealthMetricWithPivot(HealthMetrics.CallToAction.StartBackup, Pivots.TransferMode.Backup);
                    break;
            }
        }

        protected override CallToAction GetActionType()
        {
            // A total count of zero replaces whatever the base would choose with StartBackup, so
            // an empty backup state always offers setup.
            if (GlobalState.Stats.TotalCount == 0)
            {
                return CallToAction.StartBackup;
            }

            return base.GetActionType();
        }

        protected override void UpdateStatusIconAndText()
        {
            var globalBackupTransferState = GlobalState;

            // Branch order matters: Completed is tested before Pending and Suspended. If no branch
            // matches, the icon and text keep their previous values.
            if (globalBackupTransferState.Completed() && globalBackupTransferState.WithoutErrors())
            {
                StatusIcon = CompletedIcon;
                StatusText = CompletedText;
            }
            else if (globalBackupTransferState.Completed() && globalBackupTransferState.WithErrors())
            {
                StatusIcon = ErroredIcon;
                StatusText = CompletedText;
            }
            else if (globalBackupTransferState.Pending())
            {
                StatusIcon = TransferringIcon;
                StatusText = TransferringText;
            }
            else if (globalBackupTransferState.Suspended() && globalBackupTransferState.WithoutErrors())
            {
                // A pause without errors shows the gray pause icon.
                StatusIcon = _pausedIcon;
                StatusText = PausedText;
            }
            else if (globalBackupTransferState.Suspended() && globalBackupTransferState.WithErrors())
            {
                // A pause with errors shows the error icon but keeps the paused wording.
                StatusIcon = ErroredIcon;
                StatusText = PausedText;
            }
        }
    }
}

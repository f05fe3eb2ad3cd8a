/*
 * Applies or discards the edits made in the backup configuration window for one backup item when
 * that window closes. ExecuteAsync branches on how the window was closed. On a save it writes the
 * item's schedule record, closes the window and hands the record plus a snapshot of the selected
 * options to SaveSchedule. SaveSchedule stops enumeration and suspends the schedule's uploads when
 * a setting changed, and then clears, deletes or un-defers queued uploads depending on which
 * setting changed. It then watches the folder, records metrics and requests a forced quick scan
 * unless the schedule is paused. Either branch ends by reloading the view item from the chosen
 * record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ConfigureBackupActionIntentHandler : AsyncIntentEventHandler<ConfigureBackupActionIntent>
    {
        private readonly IBackupConfigurationWindowService _backupConfigurationWindowService;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IEnumerationService _enumerationService;
        private readonly IBackupScannerService _backupScannerService;
        private readonly IBackupWatcherService _backupWatcherService;
        private readonly IDriveWindowService _driveWindowService;
        /// <summary>
        /// The workers state machine, used here only to interrupt the backup uploader worker while
        /// the schedule's uploads are suspended.
        /// </summary>
        private readonly IWorkersStateMachine _wsm;

        /// <summary>
        /// Every dependency is required: a null argument throws ArgumentNullException naming that
        /// parameter before any field is assigned.
        /// </summary>
        public ConfigureBackupActionIntentHandler(
            [NotNull] IBackupConfigurationWindowService backupConfigurationWindowService,
            [NotNull] IManualUploadDatabase manualUploadDatabase,
            [NotNull] ISchedulesManager schedulesManager,
            [NotNull] IEnumerationService enumerationService,
            [NotNull] IBackupScannerService backupScannerService,
            [NotNull] IBackupWatcherService backupWatcherService,
            [NotNull] IDriveWindowService driveWindowService,
            [NotNull] IWorkersStateMachine wsm)
        {
            if (backupConfigurationWindowService == null)
                throw new ArgumentNullException(nameof(backupConfigurationWindowService),
                    $"[NullGuard] {nameof(backupConfigurationWindowService)} is null.");
            if (manualUploadDatabase == null)
                throw new ArgumentNullException(nameof(manualUploadDatabase),
                    $"[NullGuard] {nameof(manualUploadDatabase)} is null.");
            if (schedulesManager == null)
                throw new ArgumentNullException(nameof(schedulesManager),
                    $"[NullGuard] {nameof(schedulesManager)} is null.");
            if (enumerationService == null)
                throw new ArgumentNullException(nameof(enumerationService),
                    $"[NullGuard] {nameof(enumerationService)} is null.");
            if (backupScannerService == null)
                throw new ArgumentNullException(nameof(backupScannerService),
                    $"[NullGuard] {nameof(backupScannerService)} is null.");
            if (backupWatcherService == null)
                throw new ArgumentNullException(nameof(backupWatcherService),
                    $"[NullGuard] {nameof(backupWatcherService)} is null.");
            if (driveWindowService == null)
                throw new ArgumentNullException(nameof(driveWindowService),
                    $"[NullGuard] {nameof(driveWindowService)} is null.");
            if (wsm == null)
                throw new ArgumentNullException(nameof(wsm), $"[NullGuard] {nameof(wsm)} is null.");

            _backupConfigurationWindowService = backupConfigurationWindowService;
            _manualUploadDatabase = manualUploadDatabase;
            _schedulesManager = schedulesManager;
            _enumerationService = enumerationService;
            _backupScannerService = backupScannerService;
            _backupWatcherService = backupWatcherService;
            _driveWindowService = driveWindowService;
            _wsm = wsm;
        }

        protected override async Task ExecuteAsync(ConfigureBackupActionIntent value)
        {
            var backupItem = value.BackupConfigurationViewModel.BackupItem;
            // With no backup item there is nothing to save or restore, so the window is left as it
            // is and no metric is recorded.
            if (backupItem == null) return;
            // The configuration mode, as text, is the extra metric dimension for both the Save and
            // Cancel counts below.
            var backupConfigurationMode = value.BackupConfigurationViewModel.BackupConfigurationMode.ToString();

            IScheduleRecord record;
            switch (value.CloseActionType)
            {
                case CloseAction.Apply:
                case CloseAction.ApplyAndClose:
                    // Captures the selected interval, content filter and dedup setting, plus the
                    // flags saying which of them the user changed, so SaveSchedule can decide what
                    // queued work to discard.
                    var backupItemInfo = new BackupItemInfo()
                    {
                        IntervalOptionSelected = backupItem.Interval.Option,
                        ContentFilterSelected = backupItem.ContentFilter,
                        AvoidDuplicates = backupItem.AvoidDuplicates,
                        DestinationChanged = backupItem.BackupDestinationChanged,
                        ContentFilterChanged = backupItem.ContentFilterScopeChanged,
                        AvoidDuplicatesOptionChanged = backupItem.AvoidDuplicatesChanged,
                        IntervalOptionChanged = backupItem.Interval.IntervalOptionDidChange
                    };

                    record = backupItem.ToScheduleRecord();
                    // The record is only persisted here. The window closes and upload state is
                    // touched only when this save reports success.
                    if (_schedulesManager.SaveScheduleRecord(record, ScheduleError.None))
                    {
                        // The configuration window is closed before SaveSchedule runs, so any
                        // interval prompt that SaveSchedule raises appears over the drive window
                        // instead.
                        _backupConfigurationWindowService.Close();

                        await SaveSchedule(record, backupItemInfo).ConfigureAwait(false);

                        App.AddBusinessMetric(BusinessMetrics.BackupConfig, 1, "Save", backupConfigurationMode);
                    }
                    else
                    {
                        // On a failed save a warning is shown modally over the still-open
                        // configuration window. The return skips the reload at the end, so the
                        // user's unsaved edits stay on screen.
                        await _backupConfigurationWindowService.ShowModalDialog(ds => ds.ShowWarning(
                                                                    Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosavetitle,
                                                                    Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosaveextra))
                                                               .ConfigureAwait(false);
                        return;
                    }
                    break;

                case CloseAction.Close:
                    _backupConfigurationWindowService.Close();
                    // Cancelling takes the record the item already holds instead of converting the
                    // edited item, so the reload below puts the stored settings back into the
                    // view.
                    record = backupItem.ScheduleRecord;

                    App.AddBusinessMetric(BusinessMetrics.BackupConfig, 1, "Cancel", backupConfigurationMode);
                    break;

                default:
                    // Any close action other than Apply, ApplyAndClose or Close is rejected with
                    // an exception.
                    throw new ArgumentOutOfRangeException($"Unknown CloseActionType '{value.CloseActionType}'");
            }

            // A null record, which only the Close branch can produce, leaves the item as it is.
            if (record != null)
            {
                backupItem.FromScheduleRecord(record);
            }
        }

        /// <summary>
        /// Brings queued uploads and scanning in line with a just-saved schedule. It must run after
        /// the record is saved, because the record's ScheduleId, LocalPath, IsPaused and next
        /// upload time drive every step.
        /// </summary>
        private async Task SaveSchedule(IScheduleRecord record, BackupItemInfo backupItemInfo)
        {
            // By default uploads are deferred for any interval other than Immediate. Only the
            // interval-change branch below can override this from the user's answer.
            var shouldDeferUploads = backupItemInfo.IntervalOptionSelected != IntervalOption.Immediate;
            // If nothing relevant changed, none of the cleanup runs. The method then only re-adds
            // the watcher, records metrics and scans with the default deferral.
            if (backupItemInfo.DestinationChanged || backupItemInfo.IntervalOptionChanged ||
                backupItemInfo.ContentFilterChanged || backupItemInfo.AvoidDuplicatesOptionChanged)
            {
                // Enumeration is cancelled first and uploads are suspended inside an interrupt of
                // the uploader worker, so no upload for this schedule is mid-flight while its rows
                // are changed below.
                await _enumerationService.CancelScheduleEnumeration(record).ConfigureAwait(false);
                await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused,
                                       () => _manualUploadDatabase.SuspendUploadsForSchedule(record.ScheduleId), null)
                          .ConfigureAwait(false);
                // A new destination clears the schedule's backup and upload rows entirely. The
                // deferred-upload reset below is skipped on this path.
                if (backupItemInfo.DestinationChanged)
                {
                    _manualUploadDatabase.CleanupBackupAndUploadsTableForSchedule(record.ScheduleId);
                }
                else
                {
                    // A content filter or dedup change takes priority over an interval change and
                    // deletes the pending uploads. If the interval is Immediate,
                    // shouldDeferUploads is still false, so the deferred rows are reset as well.
                    if (backupItemInfo.ContentFilterChanged || backupItemInfo.AvoidDuplicatesOptionChanged)
                    {
                        _manualUploadDatabase.DeletePendingUploadsForSchedule(record.ScheduleId);
                    }
                    else if (backupItemInfo.IntervalOptionChanged)
                    {
                        var uploadImmediately = backupItemInfo.IntervalOptionSelected == IntervalOption.Immediate;
                        // The user is asked only when the new interval is scheduled and the drive
                        // window is open. With the window closed, uploadImmediately stays false
                        // and uploads are deferred.
                        if (backupItemInfo.IntervalOptionSelected != IntervalOption.Immediate && _driveWindowService.IsOpen)
                        {
                            // If the record yields no next upload time, the current time is shown
                            // instead. For 15:30 on 5 March the message gets "03:30 PM" from the
                            // invariant culture and a date such as "Mar 5" from the current
                            // culture.
                            var nextUploadTime = record.GetNextUploadTime(DateTimeOffset.Now) ?? DateTimeOffset.Now;
                            string nextUploadTimeMessage = string.Format(Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_nextuploadtime,
                                                                         nextUploadTime.ToString("hh:mm tt", CultureInfo.InvariantCulture), nextUploadTime.ToString("MMM d"));
                            var confirmationMessage = Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_confirmation;
                            var dialogResult = await _driveWindowService.ShowModalDialog(ds => ds.ShowModalDialog(
                                                                            Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogtitle,
                                                                            nextUploadTimeMessage + Environment.NewLine + confirmationMessage,
                                                                            Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadimmediately,
                                                                            Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadlater,
                                                                            false)).ConfigureAwait(false);

                            // Only the positive button, "upload immediately", counts as yes. Any
                            // other result, such as the later button, leaves uploads deferred.
                            uploadImmediately = dialogResult == DialogResult.PositiveActionClicked;
                        }
                        // Example: the interval changed to a scheduled option and the user picks
                        // upload immediately. shouldDeferUploads becomes false, the deferred rows
                        // are reset and the scan below runs with DeferUploads false.
                        shouldDeferUploads = !uploadImmediately;
                    }
                    if (!shouldDeferUploads)
                    {
                        // Clearing the deferred state lets already-queued uploads for this
                        // schedule go ahead without waiting for the next interval.
                        _manualUploadDatabase.ResetDeferredUploadsForSchedule(record.ScheduleId);
                    }
                }
            }
            // The folder watcher is added on every successful save, whether or not any setting
            // changed.
            _backupWatcherService.AddFileSystemWatcherForPath(record.LocalPath);

            // Each save counts one for the chosen content filter and interval, and records dedup
            // as 1 or 0, both as health metrics and, below, as business metrics.
            App.AddHealthMetric(nameof(ContentFilter), new Dictionary<string, long>() { { backupItemInfo.ContentFilterSelected.ToString(), 1 } });
            App.AddHealthMetric(nameof(IntervalOption), new Dictionary<string, long>() { { backupItemInfo.IntervalOptionSelected.ToString(), 1 } });
            App.AddHealthMetric(HealthMetrics.Schedules.DeduplicationSelected, backupItemInfo.AvoidDuplicates ? 1 : 0);
            App.AddBusinessMetric(BusinessMetrics.BackupIntervalSelected, 1, backupItemInfo.IntervalOptionSelected.ToString());
            App.AddBusinessMetric(BusinessMetrics.BackupDeduplicationSelected, backupItemInfo.AvoidDuplicates ? 1 : 0);
            App.AddBusinessMetric(BusinessMetrics.FileTypeSelected, 1, backupItemInfo.ContentFilterSelected.ToString());

            // A paused schedule keeps its saved settings and watcher but gets no scan until it is
            // resumed elsewhere.
            if (record.IsPaused)
                return;

            // ForceScan requests a quick scan even when one might otherwise be skipped, and the
            // deferral decided above controls whether the found files upload now.
            _backupScannerService.RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan)
                                              { DeferUploads = shouldDeferUploads, ForceScan = true });
        }

        /// <summary>
        /// A value snapshot of the item's selections and change flags, passed from ExecuteAsync to
        /// SaveSchedule.
        /// </summary>
        private struct BackupItemInfo
        {
            public ContentFilter ContentFilterSelected { get; set; }
            public IntervalOption IntervalOptionSelected { get; set; }
            public bool AvoidDuplicates { get; set; }
            public bool DestinationChanged { get; set; }
            public bool ContentFilterChanged { get; set; }
            public bool IntervalOptionChanged { get; set; }
            public bool AvoidDuplicatesOptionChanged { get; set; }
        }
    }
}

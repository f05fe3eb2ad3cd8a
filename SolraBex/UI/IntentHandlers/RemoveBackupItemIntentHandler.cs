/*
 * Removes a backup schedule after the user confirms in a yes/no dialog over the drive window. On
 * confirmation the schedule record is deleted. Only if that deletion succeeds is the folder
 * watcher removed, the schedule's enumeration cancelled and each of its scheduled multipart
 * uploads aborted while the uploader worker is interrupted. Finally the backup and upload table is
 * cleaned up.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class RemoveBackupItemIntentHandler : AsyncIntentEventHandler<RemoveBackupItemIntent>
    {
        private readonly ISchedulesManager _schedulesManager;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly IDriveWindowService _driveWindowService;
        private readonly IBackupWatcherService _backupWatcherService;
        private readonly IEnumerationService _enumerationService;
        private readonly IWorkersStateMachine _wsm;
        private readonly IAbortMultipartUploadService _abortMultipartUploadService;

        /// <summary>
        /// Every dependency is required: a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public RemoveBackupItemIntentHandler([NotNull] ISchedulesManager schedulesManager,
            [NotNull] IManualUploadDatabase manualUploadDatabase,
            [NotNull] IDriveWindowService driveWindowService,
            [NotNull] IBackupWatcherService backupWatcherService,
            [NotNull] IEnumerationService enumerationService,
            [NotNull] IWorkersStateMachine wsm,
            [NotNull] IAbortMultipartUploadService abortMultipartUploadService)
        {
            if (schedulesManager == null)
                throw new ArgumentNullException(nameof(schedulesManager),
                    $"[NullGuard] {nameof(schedulesManager)} is null.");
            if (manualUploadDatabase == null)
                throw new ArgumentNullException(nameof(manualUploadDatabase),
                    $"[NullGuard] {nameof(manualUploadDatabase)} is null.");
            if (driveWindowService == null)
                throw new ArgumentNullException(nameof(driveWindowService),
                    $"[NullGuard] {nameof(driveWindowService)} is null.");
            if (backupWatcherService == null)
                throw new ArgumentNullException(nameof(backupWatcherService),
                    $"[NullGuard] {nameof(backupWatcherService)} is null.");
            if (enumerationService == null)
                throw new ArgumentNullException(nameof(enumerationService),
                    $"[NullGuard] {nameof(enumerationService)} is null.");
            if (wsm == null)
                throw new ArgumentNullException(nameof(wsm), $"[NullGuard] {nameof(wsm)} is null.");
            if (abortMultipartUploadService == null)
            {
                throw new ArgumentNullException(nameof(abortMultipartUploadService),
                    $"[NullGuard] {nameof(abortMultipartUploadService)} is null.");
            }

            _schedulesManager = schedulesManager;
            _manualUploadDatabase = manualUploadDatabase;
            _driveWindowService = driveWindowService;
            _backupWatcherService = backupWatcherService;
            _enumerationService = enumerationService;
            _wsm = wsm;
            _abortMultipartUploadService = abortMultipartUploadService;
        }

        protected override async Task ExecuteAsync(RemoveBackupItemIntent value)
        {
            var item = value.Item;
            // The confirmation dialog is awaited. Any result other than the positive (Yes) button
            // leaves the schedule untouched.
            var result = await _driveWindowService.ShowModalDialog(ds => ds.ShowModalDialog(
                                                                      Strings.clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningtitle,
                                                                      Strings.clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningmessage,
                                                                      Strings.clouddrive_desktop_yes, Strings.clouddrive_desktop_no,
                                                                      false)).ConfigureAwait(false);

            if (result == DialogResult.PositiveActionClicked)
            {
                // The deletion metric is counted as soon as the user confirms, before the delete
                // is attempted, so a failed delete is still counted.
                App.AddBusinessMetric(BusinessMetrics.NumOfDeletedSchedule, 1);

                var backupRecordToRemove = item.ToScheduleRecord();
                // When DeleteScheduleRecord reports failure, the watcher, enumeration and uploads
                // are all left running for the schedule.
                if (_schedulesManager.DeleteScheduleRecord(backupRecordToRemove))
                {
                    // Watching and enumeration for the folder are stopped before any uploads are
                    // aborted.
                    _backupWatcherService.RemoveFileSystemWatcherForPath(item.Path);
                    await _enumerationService.CancelScheduleEnumeration(backupRecordToRemove).ConfigureAwait(false);
                    // The aborts run inside an interrupt of the backup uploader worker, with the
                    // pause attributed to the user. This keeps the worker from continuing these
                    // uploads while they are being aborted.
                    await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused, async () =>
                    {
                        // Multipart uploads are looked up by the removed record's ScheduleId. Each
                        // one is aborted in turn by node id and upload id, and each abort is
                        // awaited before the next starts.
                        var scheduledMultipartUploads = _manualUploadDatabase.GetScheduledMultipartUploads(backupRecordToRemove.ScheduleId);
                        foreach (var uploadRecord in scheduledMultipartUploads)
                        {
                            // TryAbortMultipartUpload is awaited directly, so an exception it
                            // raises stops the loop.
                            await _abortMultipartUploadService.TryAbortMultipartUpload(uploadRecord.NodeId, uploadRecord.UploadId, default).ConfigureAwait(false);
                        }
                    }).ConfigureAwait(false);
                    // This cleanup takes no schedule id and runs after the interrupt has
                    // completed.
                    _manualUploadDatabase.CleanupBackupAndUploadsTable();
                }
            }
        }
    }
}

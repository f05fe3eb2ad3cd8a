/*
 * Resumes one scheduled backup item. After checking the item, its type and its schedule record, it
 * marks that schedule unpaused in the schedules manager and requests a quick scan for it from the
 * backup scanner service. Unlike the pause handler, an empty schedule id does not stop it here.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;
using System;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ResumeBackupItemIntentHandler : IntentEventHandler<ResumeBackupItemIntent>
    {
        private readonly IBackupScannerService _backupScannerService;
        private readonly ISchedulesManager _schedulesManager;

        public ResumeBackupItemIntentHandler([AllowNull]ISchedulesManager schedulesManager, [AllowNull]IBackupScannerService backupScannerService)
        {
            if (schedulesManager == null)
            {
                throw new ArgumentNullException(nameof(schedulesManager));
            }
            if (backupScannerService == null)
            {
                throw new ArgumentNullException(nameof(backupScannerService));
            }
            _schedulesManager = schedulesManager;
            _backupScannerService = backupScannerService;
        }

        protected override void Execute(ResumeBackupItemIntent value)
        {
            if (value.Item == null)
                return;
            ScheduledBackupItem scheduleItem;
            // Returns without change when the item is not flagged as scheduled or is not a
            // ScheduledBackupItem; no pause state is touched and no scan is requested.
            if (!value.Item.IsScheduledBackup || (scheduleItem = value.Item as ScheduledBackupItem) == null)
            {
                return;
            }

            var scheduleRecord = scheduleItem.ToScheduleRecord();
            if (scheduleRecord == null)
                return;

            _schedulesManager.UpdateSchedulePauseState(scheduleRecord, pause: false);
            // ForceScan reads IsPaused from the record after UpdateSchedulePauseState has run; the
            // scan is forced only when that record reports not paused.
            _backupScannerService.RequestScan(
                new BackupScanRequest(scheduleRecord, BackupScanType.QuickScan) { ForceScan = !scheduleRecord.IsPaused });
        }
    }
}

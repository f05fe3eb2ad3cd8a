/*
 * Resumes every scheduled backup. All schedules are first marked unpaused through the schedules
 * manager. Then each schedule listed as not paused gets a forced quick scan request from the
 * backup scanner service. Because the listing comes after the update, schedules that were just
 * resumed are included.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using NullGuard;
using System;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public sealed class ResumeAllBackupsIntentHandler : IntentEventHandler<ResumeAllBackupsIntent>
    {
        private readonly IBackupScannerService _backupScannerService;
        private readonly ISchedulesManager _schedulesManager;

        public ResumeAllBackupsIntentHandler([AllowNull]ISchedulesManager schedulesManager, [AllowNull]IBackupScannerService backupScannerService)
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

        protected override void Execute(ResumeAllBackupsIntent value)
        {
            _schedulesManager.UpdateSchedulesPauseState(pause: false);
            // Every schedule left unpaused gets a scan; an empty list queues nothing.
            var schedules = _schedulesManager.ListSchedules(isPaused: false);
            foreach (var schedule in schedules)
            {
                // ForceScan is true for every request here, unlike the single-item resume, which
                // derives it from the record's pause flag; three unpaused schedules yield three
                // requests.
                _backupScannerService.RequestScan(
                    new BackupScanRequest(schedule, BackupScanType.QuickScan) { ForceScan = true });
            }
        }
    }
}

/*
 * Pauses a single scheduled backup shown in the backup UI. The intent's item is checked in stages,
 * and the handler returns quietly if there is no item, if it is not flagged as a scheduled backup,
 * if it is not a ScheduledBackupItem, if its schedule id is null or empty, or if it yields no
 * schedule record. A surviving record drives one interrupt of the backup uploader worker: one
 * callback marks that schedule paused in the schedules manager, and the other has the worker
 * cancel the items for its schedule id.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using NullGuard;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    [UsedImplicitly]
    public class PauseBackupItemIntentHandler : AsyncIntentEventHandler<PauseBackupItemIntent>
    {
        private readonly IWorkersStateMachine _wsm;
        private readonly IGlobalBackupTransferState _backupTransferState;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IManualUploadDatabase _db;
        private readonly IEventService _eventService;

        public PauseBackupItemIntentHandler([AllowNull] IWorkersStateMachine wsm, [AllowNull] IGlobalBackupTransferState backupTransferState, [AllowNull] ISchedulesManager schedulesManager, [AllowNull] IManualUploadDatabase db, [AllowNull] IEventService eventService)
        {
            if (wsm == null)
            {
                throw new ArgumentNullException(nameof(wsm));
            }
            if (backupTransferState == null)
            {
                throw new ArgumentNullException(nameof(backupTransferState));
            }
            if (schedulesManager == null)
            {
                throw new ArgumentNullException(nameof(schedulesManager));
            }
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }
            _wsm = wsm;
            _backupTransferState = backupTransferState;
            _schedulesManager = schedulesManager;
            _db = db;
            _eventService = eventService;
        }

        protected override async Task ExecuteAsync(PauseBackupItemIntent value)
        {
            if (value.Item == null)
                return;
            ScheduledBackupItem scheduleItem;
            // The flag and the cast must both pass: an item flagged as scheduled but of another
            // type is skipped, and the assignment inside the condition runs only when the flag is
            // true.
            if (!value.Item.IsScheduledBackup || (scheduleItem = value.Item as ScheduledBackupItem) == null
                || string.IsNullOrEmpty(scheduleItem.ScheduleId))
            {
                return;
            }

            var scheduleRecord = scheduleItem.ToScheduleRecord();
            if (scheduleRecord == null)
                return;

            await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused, () =>
            {
                _schedulesManager.UpdateSchedulePauseState(scheduleRecord, true);
            }, (worker) =>
            {
                // The second callback receives the worker instance, so the cancellation is given
                // just this record's schedule id rather than acting on all backups.
                worker.CancelScheduleItems(scheduleRecord.ScheduleId);
            }).ConfigureAwait(false);
        }
    }
}

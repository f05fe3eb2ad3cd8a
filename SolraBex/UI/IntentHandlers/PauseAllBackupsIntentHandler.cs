/*
 * Pauses every scheduled backup when the user asks to pause all. A status-click business metric
 * tagged PauseAll/ScheduledBackup is recorded first. The workers state machine then interrupts the
 * backup uploader worker with a user-paused source and runs a callback that marks all schedules
 * paused through the schedules manager.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;
using System;
using Amazon.CloudDrive.Diagnostics;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public sealed class PauseAllBackupsIntentHandler : AsyncIntentEventHandler<PauseAllBackupsIntent>
    {
        private readonly ISchedulesManager _schedulesManager;
        private readonly IWorkersStateMachine _wsm;

        public PauseAllBackupsIntentHandler([AllowNull] IWorkersStateMachine wsm, [AllowNull] ISchedulesManager schedulesManager)
        {
            if (wsm == null)
            {
                throw new ArgumentNullException(nameof(wsm));
            }
            if (schedulesManager == null)
            {
                throw new ArgumentNullException(nameof(schedulesManager));
            }
            _wsm = wsm;
            _schedulesManager = schedulesManager;
        }

        protected override async Task ExecuteAsync(PauseAllBackupsIntent value)
        {
            App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "PauseAll", "ScheduledBackup");
            // The pause-state update is passed as a callback rather than run directly, so it
            // happens as part of interrupting the backup uploader worker; its timing relative to
            // the worker stopping is set by Interrupt.
            await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused, () =>
            {
                _schedulesManager.UpdateSchedulesPauseState(pause: true);
            }).ConfigureAwait(false);
        }
    }
}

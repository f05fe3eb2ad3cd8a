/*
 * Cancels the manual download batch. Execute hands the work to a thread-pool task, which records a
 * metric, publishes a cancel event with the remaining transfer stats, asks the manual download
 * service to cancel, and then interrupts the manual downloader worker so the database can drop
 * pending downloads. The batch fields in the download database are cleared only after both the
 * service cancel and the worker interrupt report success.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Infrastructure.State.Transfer;

namespace Amazon.CloudDrive.UI.Commands
{
    public class CancelManualDownloadsCommand : CommandBase
    {
        private readonly IManualDownloadService _manualDownloadService;
        private readonly Database.ManualDownload.IManualDownloadDatabase _db;
        private readonly IWorkersStateMachine _workersStateMachine;
        private readonly IEventService _eventService;
        private readonly IGlobalDownloadTransferState _downloadTransferState;

        public CancelManualDownloadsCommand(IManualDownloadService manualDownloadService, Database.ManualDownload.IManualDownloadDatabase db, 
            IWorkersStateMachine workersStateMachine, IEventService eventService, IGlobalDownloadTransferState downloadTransferState)
        {
            _manualDownloadService = manualDownloadService;
            _db = db;
            _workersStateMachine = workersStateMachine;
            _eventService = eventService;
            _downloadTransferState = downloadTransferState;
        }

        public override void Execute([JetBrains.Annotations.CanBeNull] object parameter)
        {
            // Execute returns at once, so the UI thread never waits on the cancel work.
            System.Threading.Tasks.Task.Run(ExecuteAsync).ObserveFaults();
        }

        private async System.Threading.Tasks.Task ExecuteAsync()
        {
            App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "CancelDownload", "Download");
            // Remaining bytes and count are read before Cancel runs, so the event carries the
            // counts as they stood before cancelling.
            _eventService.Publish(new DownloadCanceledEvent
            {
                RemainingBytes = _downloadTransferState.Stats.RemainingBytes,
                RemainingCount = _downloadTransferState.Stats.RemainingCount
            });
            var cancelSucceeded = _manualDownloadService.Cancel();
            // When the service refuses, the metric and event have already gone out, but the worker
            // and database are left untouched.
            if (!cancelSucceeded) return;
            // The callback handed to Interrupt cancels pending downloads in the database. Only a
            // true result marks the batch as canceled and clears its id.
            if (await _workersStateMachine
                .Interrupt<ManualDownloaderWorker>(PauseSource.UserPaused, () => _db.CancelPendingDownload())
                .ConfigureAwait(false))
            {
                _db.LastBatchCanceled = true;
                _db.BatchId = null;
            }
        }
    }
}

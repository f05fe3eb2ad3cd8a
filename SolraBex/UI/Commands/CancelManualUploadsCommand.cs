/*
 * Cancels the manual upload batch in a fixed order. It stops the manual upload enumeration,
 * publishes a cancel event with the remaining backup stats, and interrupts the backup uploader
 * worker while aborting open multipart uploads and cancelling pending uploads. Finally it marks
 * the batch canceled in the upload database. Unlike the download cancel, this final marking does
 * not depend on the interrupt's result.
 */
using System.Threading;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.UI.Commands
{
    public class CancelManualUploadsCommand : CommandBase
    {
        private readonly IWorkersStateMachine _wsm;
        private readonly IGlobalBackupTransferState _backupTransferState;
        private readonly IEnumerationService _enumerationService;
        private readonly IEventService _eventService;
        private readonly IManualUploadDatabase _db;
        private readonly IAbortMultipartUploadService _abortMultipartUploadService;

        public CancelManualUploadsCommand(IWorkersStateMachine wsm, IGlobalBackupTransferState backupTransferState, IEnumerationService enumerationService, IEventService eventService, IManualUploadDatabase db, IAbortMultipartUploadService abortMultipartUploadService)
        {
            _wsm = wsm;
            _backupTransferState = backupTransferState;
            _enumerationService = enumerationService;
            _eventService = eventService;
            _db = db;
            _abortMultipartUploadService = abortMultipartUploadService;
        }

        public override void Execute([CanBeNull] object parameter)
        {
            // The returned task is not awaited, so Execute returns as soon as ExecuteAsync reaches
            // its first incomplete await.
            ExecuteAsync();
        }

        public async Task ExecuteAsync()
        {
            App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "CancelUpload", "ManualUpload");

            // Awaited first, so the stats below are read only after manual upload enumeration has
            // been told to stop.
            await _enumerationService.CancelManualUploadEnumeration().ConfigureAwait(false);
            _eventService.Publish(new UploadCanceledEvent
            {
                RemainingBytes = _backupTransferState.Stats.RemainingBytes,
                RemainingCount = _backupTransferState.Stats.RemainingCount
            });
            // The first callback aborts every multipart upload the database lists, one at a time,
            // then cancels pending uploads; with an empty list it goes straight to the cancel. The
            // second callback cancels the worker's schedule items tagged ManualUpload.
            await _wsm.Interrupt<BackupUploaderWorker>(Infrastructure.State.Workers.PauseSource.UserPaused, async () => 
            {
                var multipartUploads = _db.GetManualMultipartUploads();
                foreach (var multipartUpload in multipartUploads)
                {
                    // Each abort gets CancellationToken.None, so no token can cut it short. Its
                    // result is ignored and the loop moves on to the next upload.
                    await _abortMultipartUploadService.TryAbortMultipartUpload(multipartUpload.NodeId, multipartUpload.UploadId, CancellationToken.None).ConfigureAwait(false);
                }

                _db.CancelPendingUpload();
            },
            worker => worker.CancelScheduleItems("ManualUpload"))
            .ConfigureAwait(false);
            // Reached once the interrupt completes without throwing; its result is not checked
            // here.
            _db.LastBatchCanceled = true;
            _db.BatchId = null;
        }
    }
}

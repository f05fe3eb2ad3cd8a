/*
 * Sends a file through the multipart upload calls and keeps part state in IPartCoordinator so a
 * later run can carry on. ResumeOrUploadFile picks between two paths. A fresh start initiates the
 * upload, stores its ids on the record and creates part records, while a resume reloads the stored
 * parts. Both paths then share one loop that sends the unfinished parts in order, completes the
 * upload and fetches the resulting node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.MultipartUpload.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Uploads a file in parts: starts the upload (which gives the node, the upload id and the part
    /// size), sends each part not yet sent, then asks the service to assemble them. The record
    /// carries NodeId and UploadId so an interrupted upload can be resumed.
    /// </summary>
    public class MultipartUploader : IMultipartUploader
    {
        private readonly IMultipartUploadService _service;
        private readonly IPartCoordinator _partCoordinator;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly Serilog.ILogger _logger;

        public MultipartUploader(IMultipartUploadService service, IPartCoordinator partCoordinator, ICloudDriveService cloudDriveService, Serilog.ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _partCoordinator = partCoordinator ?? throw new ArgumentNullException(nameof(partCoordinator));
            _cloudDriveService = cloudDriveService ?? throw new ArgumentNullException(nameof(cloudDriveService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<Node> UploadFile(UploadRecord uploadRecord, bool overwrite, CancellationToken cancellationToken)
        {
            var initiated = await _service.InitiateMultipartUpload(new InitiateMultipartUploadRequest(uploadRecord, overwrite), cancellationToken)
                .ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
            // The ids go on the record only after initiation returns; they are what
            // ResumeOrUploadFile later looks for.
            uploadRecord.NodeId = initiated.Data.NodeId;
            uploadRecord.UploadId = initiated.Data.UploadId;
            _logger.Information("Multipart upload {0} of {1} started, parts of {2} bytes", uploadRecord.UploadId, uploadRecord.Path, initiated.Data.PartSize);
            // With only the last part smaller than PartSize, a 25 MB file at 10 MB parts comes out
            // as parts of 10, 10 and 5 MB.
            var parts = _partCoordinator.CreateParts(uploadRecord.NodeId, uploadRecord.UploadId, uploadRecord.Size, initiated.Data.PartSize);
            return await UploadPartsAndComplete(uploadRecord, parts, cancellationToken).ConfigureAwait(false);
        }

        public Task<Node> ResumeFile(UploadRecord uploadRecord, CancellationToken cancellationToken) =>
            UploadPartsAndComplete(uploadRecord, _partCoordinator.GetParts(uploadRecord.NodeId, uploadRecord.UploadId).ToList(), cancellationToken);

        /// <summary>
        /// Resuming needs both ids and at least one stored part; a record with ids but no parts
        /// starts a new upload with new ids.
        /// </summary>
        public Task<Node> ResumeOrUploadFile(UploadRecord uploadRecord, bool overwrite, CancellationToken cancellationToken) =>
            uploadRecord.UploadId != null && uploadRecord.NodeId != null && _partCoordinator.GetParts(uploadRecord.NodeId, uploadRecord.UploadId).Any()
                ? ResumeFile(uploadRecord, cancellationToken)
                : UploadFile(uploadRecord, overwrite, cancellationToken);

        /// <summary>
        /// The service may still be assembling when this returns (the node is then PENDING); the
        /// progress check follows such uploads.
        /// </summary>
        private async Task<Node> UploadPartsAndComplete(UploadRecord uploadRecord, IList<MultipartUploadRecord> parts, CancellationToken cancellationToken)
        {
            // Parts go one at a time in PartId order, and those already Completed from an earlier
            // run are skipped.
            foreach (var part in parts.Where(p => p.Status != TransferStatus.Completed).OrderBy(p => p.PartId))
            {
                await _service.UploadPart(uploadRecord, part, cancellationToken).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
                part.Status = TransferStatus.Completed;
                // Saving each part right after it is sent means an interruption loses at most the
                // part in flight.
                _partCoordinator.UpdateParts(new[] { part });
            }

            // Complete is called even when no part was left to send, as when a resumed upload had
            // all parts done.
            await _service.CompleteMultipartUpload(new CompleteMultipartUploadRequest(uploadRecord.NodeId, uploadRecord.UploadId), cancellationToken)
                .ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
            var node = await _cloudDriveService.GetNode(uploadRecord.NodeId).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
            return node.Data;
        }
    }
}

/*
 * Asks the service to abort one multipart upload, then deletes the part records kept for it, and
 * reports through the returned bool whether the service accepted the abort. Failures are logged as
 * warnings, not thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Cancels a multipart upload on the service and drops its local part records.
    /// </summary>
    public class AbortMultipartUploadService : IAbortMultipartUploadService
    {
        private readonly IMultipartUploadService _service;
        private readonly IPartCoordinator _partCoordinator;
        private readonly Serilog.ILogger _logger;

        public AbortMultipartUploadService(IMultipartUploadService service, IPartCoordinator partCoordinator, Serilog.ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _partCoordinator = partCoordinator ?? throw new ArgumentNullException(nameof(partCoordinator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> TryAbortMultipartUpload(string nodeId, string uploadId, CancellationToken cancellationToken)
        {
            // Without both ids there is nothing to address, so no call is made.
            if (nodeId == null || uploadId == null)
            {
                return false;
            }

            try
            {
                var response = await _service.AbortMultipartUpload(nodeId, uploadId, cancellationToken).ConfigureAwait(false);
                // This runs after any completed response, successful or not, so local parts are
                // removed even when the service refused the abort; an exception from the abort
                // call skips it.
                _partCoordinator.DeleteAllParts(nodeId, uploadId);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Warning("Aborting multipart upload {0} of {1} failed: {2}", uploadId, nodeId, response);
                }

                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                // Cancellation also lands here, so a cancelled abort returns false rather than
                // throwing.
                _logger.Warning(e, "Aborting multipart upload {0} of {1} failed", uploadId, nodeId);
                return false;
            }
        }
    }
}

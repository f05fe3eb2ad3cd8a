/*
 * Fetches the progress of a multipart upload through the multipart upload service. It returns the
 * response data on a success status and throws the exception built from the response otherwise.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.MultipartUpload.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public class CheckProgressService : ICheckProgressService
    {
        private readonly IMultipartUploadService _multipartUploadService;

        public CheckProgressService(IMultipartUploadService multipartUploadService)
        {
            _multipartUploadService = multipartUploadService;
        }

        public async Task<GetMultipartUploadProgressResponse> GetUploadStatus(string nodeId, string uploadId, CancellationToken cancellationToken)
        {
            AmazonHttpResponse<GetMultipartUploadProgressResponse> uploadProgress =
                await _multipartUploadService.GetMultipartUploadProgress(nodeId, uploadId, cancellationToken).ConfigureAwait(false);

            if (uploadProgress.IsSuccessStatusCode)
            {
                return uploadProgress.Data;
            }

            // A failed status never yields data here; it reaches the caller only as the exception
            // the response builds.
            throw uploadProgress.ToException();
        }
    }
}

/*
 * Wraps the multipart upload calls: initiate, upload one part, complete, query progress and abort.
 * Each call returns an AmazonHttpResponse around its response model. An upload is addressed by
 * node id and upload id, and every call takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface IMultipartUploadService
    {
        Task<AmazonHttpResponse<InitiateMultipartUploadResponse>> InitiateMultipartUpload(
            InitiateMultipartUploadRequest initiateMultipartUploadRequest, CancellationToken cancellationToken);

        /// <summary>
        /// UploadPart takes the stored upload and part records, whereas initiate and complete take
        /// request objects.
        /// </summary>
        Task<AmazonHttpResponse<UploadPartResponse>> UploadPart(UploadRecord uploadRecord, MultipartUploadRecord multipartUploadRecord,
            CancellationToken cancellationToken);

        Task<AmazonHttpResponse<CompleteMultipartUploadResponse>> CompleteMultipartUpload(
            CompleteMultipartUploadRequest completeMultipartUploadRequest,
            CancellationToken cancellationToken);

        Task<AmazonHttpResponse<GetMultipartUploadProgressResponse>> GetMultipartUploadProgress(string nodeId,
            string uploadId,
            CancellationToken cancellationToken);
        
        Task<AmazonHttpResponse<AbortMultipartUploadResponse>> AbortMultipartUpload(string nodeId,
            string uploadId,
            CancellationToken cancellationToken);
    }
}

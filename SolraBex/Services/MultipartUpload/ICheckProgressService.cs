/*
 * Fetches the progress of a multipart upload by node id and upload id. It returns the bare
 * response model, not the AmazonHttpResponse wrapper that IMultipartUploadService uses.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.MultipartUpload.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface ICheckProgressService
    {
        Task<GetMultipartUploadProgressResponse> GetUploadStatus(string nodeId, string uploadId,
            CancellationToken cancellationToken);
    }
}

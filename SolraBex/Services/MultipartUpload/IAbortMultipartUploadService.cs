/*
 * Tries to abort one multipart upload, identified by node id and upload id. The Task yields a
 * bool, following the Try naming.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface IAbortMultipartUploadService
    {
        Task<bool> TryAbortMultipartUpload(string nodeId, string uploadId, CancellationToken cancellationToken);
    }
}

/*
 * Uploads a file in parts for an UploadRecord and returns the resulting cloud Node. UploadFile
 * starts with an overwrite choice and ResumeFile continues an upload. ResumeOrUploadFile combines
 * both and also takes overwrite.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface IMultipartUploader
    {
        Task<Node> UploadFile(UploadRecord uploadRecord, bool overwrite, CancellationToken cancellationToken);

        Task<Node> ResumeFile(UploadRecord uploadRecord, CancellationToken cancellationToken);

        Task<Node> ResumeOrUploadFile(UploadRecord uploadRecord, bool overwrite, CancellationToken cancellationToken);
    }
}

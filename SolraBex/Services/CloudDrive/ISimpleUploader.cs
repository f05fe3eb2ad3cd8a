using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using System.IO;
using Amazon.CloudDrive.Services.CloudDrive;
using Newtonsoft.Json;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Single-request upload of a whole stream, as opposed to the resumable legacy path.
    /// </summary>
    public interface ISimpleUploader
    {
        /// <summary>
        /// Uplaods a stream as a file to the server.
        /// </summary>
        /// <param name="fso"></param>
        /// <param name="stream"></param>
        /// <param name="md5">MD5 of the source stream being uploaded</param>
        /// <param name="parentNodeId"></param>
        /// <param name="doOverwrite">Flag to indicate whether the operation overwrites the existing node, if there is one</param>
        /// <param name="nodeId">If provided it will ensure the second lookup for existing nodes uses this nodeID as well. Needed for photos uploads. </param>
        /// <param name="conflictResolution">Whether the user needs to be asked for conflict resolution or not.</param>
        /// <param name="suppress">Suppress properties</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<AmazonHttpResponse<Node>> UploadFile(IFileSystemObject fso, Stream stream, string md5, string parentNodeId, bool doOverwrite, [CanBeNull] string nodeId, CloudDriveConflictResolution conflictResolution, SuppressFileUpload? suppress, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }
}

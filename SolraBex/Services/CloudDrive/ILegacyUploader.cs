using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Helpers;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// This class is still being used for resume.
    /// </summary>
    public interface ILegacyUploader
    {
        /// <summary>
        /// Uploads a user file. Supports cancellation
        /// </summary>
        /// <param name="content"></param>
        /// <param name="md5">The MD5 hash of the content</param>
        /// <param name="name"></param>
        /// <param name="parentNodeId"></param>
        /// <param name="doOverwrite">Flag to indicate whether the operation overwrites the existing node, if there is one</param>
        /// <param name="nodeId">If provided it will ensure the second lookup for existing nodes uses this nodeID as well. Needed for photos uploads. </param>
        /// <param name="conflictResolution">Whether the user needs to be asked for conflict resolution or not.</param>
        /// <param name="suppress">Suppress properties</param>
        /// <param name="cancellationToken"></param>
        /// <param name="throwOnIgnored">Flag to determine if the request should throw if the item is disallowed due to the file extension</param>
        /// <param name="enforceContentVersion">Whether the content version should be enforced by the service or not.</param>
        /// <param name="previousContentVersion">Preious content version of the node in the drive</param>
        /// <returns></returns>
        Task<AmazonHttpResponse<Node>> UploadFile(IFileSystemObject fso, HashStream stream, string md5, string parentNodeId, bool tryResume, [CanBeNull] string localId, [CanBeNull] string nodeId, DateTimeOffset? retryTimerStart, bool allowOverwrite, bool doOverwrite, bool enforceContentVersion, int previousContentVersion, CloudDriveConflictResolution conflictResolution, SuppressFileUpload? suppress, CancellationToken cancellationToken, bool throwOnIgnored);
    }
}

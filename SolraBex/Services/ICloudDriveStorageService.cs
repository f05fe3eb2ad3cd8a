using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Remote storage operations for one account: folder lookup and creation, file upload, and a
    /// local pre-check before uploading. Both CreateFolder overloads take the same throwOnIgnored,
    /// labels and forceNetwork options; only the source of the name and timestamps differs.
    /// </summary>
    public interface ICloudDriveStorageService
    {
        /// <summary>
        /// Get the root folder node for this account
        /// </summary>
        /// <returns>Node.</returns>
        Task<Node> GetRootFolder();

        /// <summary>
        /// Creates a folder in a given parent
        /// using an IFileSystemObject to get the timestamps
        /// </summary>
        /// <param name="fileSystemObject"></param>
        /// <param name="parentNodeId"></param>
        /// <param name="throwOnIgnored">Flag to determine if the request should throw if the item is disallowed due to the file extension</param>
        /// <param name="labels">List of nodes labels to add tag to the resulting node</param>
        /// <returns></returns>
        Task<Node> CreateFolder(IFileSystemObject fileSystemObject, string parentNodeId, bool throwOnIgnored = false, List<string> labels = default(List<string>), bool forceNetwork = false);

        /// <summary>
        /// Creates a folder in a given parent
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentNodeId"></param>
        /// <param name="createdDate"></param>
        /// <param name="modifiedDate"></param>
        /// <param name="throwOnIgnored">Flag to determine if the request should throw if the item is disallowed due to the file extension</param>
        /// <param name="labels">List of nodes labels to add tag to the resulting node</param>
        /// <returns></returns>
        Task<Node> CreateFolder(string name, string parentNodeId, DateTimeOffset? createdDate = null, DateTimeOffset? modifiedDate = null, bool throwOnIgnored = false, List<string> labels = default(List<string>), bool forceNetwork = false);

        /// <summary>
        /// Uploads a file from an IFileSystemObject source object
        /// </summary>
        /// <param name="fso"></param>
        /// <param name="parentNodeId"></param>
        /// <param name="conflictResolution"></param>
        /// <param name="suppress">Suppress properties</param>
        /// <param name="cancellationToken"></param>
        /// <param name="allowOverwrite">Flag to indicate whether the operation allows or denies overwriting the file at the source. This is an option to handle potential conflicts at the target.</param>
        /// <param name="allowResume">Flag to indicate if the request is a resume request.</param>
        /// <param name="localId">If provided it will use it to update the localID of the node if the nodeID is provided else it will rely on the resume path to decide it.</param>
        /// <param name="retryTimerStart">The time when the first retry was attempted for this node.</param>
        /// <param name="throwOnIgnored">Flag to determine if the request should throw if the item is disallowed due to the file extension</param>
        /// <param name="nodeId">If provided it will ensure the second lookup for existing nodes uses this nodeID as well. Needed for photos uploads. </param>
        /// <param name="enforceContentVersion">Whether the content version should be enforced by the service or not.</param>
        /// <param name="previousContentVersion">The previous content version to enforce.</param>
        /// <param name="forceNodeIdLookupUsingLocalId">If provided it will override the default behavior of the second look up using the cache-scanid</param>
        /// <param name="suppressMd5Check">Flag to suppress Md5 check to prevent unwanted a second Stream read</param>
        /// <returns></returns>
        Task<Node> UploadFile(IFileSystemObject fso, HashStream stream, string parentNodeId, string md5, CloudDriveConflictResolution conflictResolution = CloudDriveConflictResolution.None, SuppressFileUpload? suppress = null, CancellationToken cancellationToken = default(CancellationToken), bool allowOverwrite = false, bool allowResume = false, string localId = null, DateTimeOffset? retryTimerStart = null, bool throwOnIgnored = false, string nodeId = null, bool enforceContentVersion = false, int previousContentVersion = 0, bool forceNodeIdLookupUsingLocalId = false, bool suppressMd5Check = false);

        /// <summary>
        /// Uploads a file from a provided input stream
        /// </summary>
        /// <param name="uploadRecord"></param>
        /// <param name="stream"></param>
        /// <param name="allowOverwrite">Flag to indicate whether the operation allows or denies overwriting the file at the source. This is an option to handle potential conflicts at the target.</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<Node> UploadFile(UploadRecord uploadRecord, HashStream stream, bool allowOverwrite, bool enforceContentVersion, int previousContentVersion, CancellationToken cancellationToken);

        /// <summary>
        /// Local pre-check, with no network call in its signature, on whether the object may be
        /// uploaded. existingSize defaults to 0, so a caller that passes nothing is checked as if
        /// nothing of the file is already on the server.
        /// </summary>
        bool CanUploadFile(IFileSystemObject fileSystemObject, long existingSize = 0L);
    }
}

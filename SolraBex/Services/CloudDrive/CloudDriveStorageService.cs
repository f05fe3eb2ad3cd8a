/*
 * Turns folder and file requests into cloud nodes and records each one in the local cloud
 * database. Folder creation first looks in that database for an available folder with the same
 * name and parent. Each upload goes to one of three uploaders. Each HTTP reply passes through
 * Save, which accepts a success or a 409 carrying a node and otherwise throws. CanUploadFile is a
 * local check against the cached account info and sends no request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Folder creation and file upload for the sync and backup paths. Sync uploads go through the
    /// resumable uploader; backup uploads through the single-request uploader, or in parts from
    /// MultipartUploadMinSizeInBytes on. Every node obtained is saved to the local cloud database.
    /// A 409 whose body names the existing node counts as success ("get or create").
    /// </summary>
    public class CloudDriveStorageService : ICloudDriveStorageService
    {
        private readonly ICloudDriveService _service;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly INodeService _nodeService;
        private readonly ILegacyUploader _legacyUploader;
        private readonly ISimpleUploader _simpleUploader;
        private readonly IMultipartUploader _multipartUploader;
        private readonly IAccountInfo _accountInfo;
        private readonly IAppSettings _appSettings;
        private readonly Serilog.ILogger _logger;

        public CloudDriveStorageService(ICloudDriveService service, ICloudDriveDatabase cloudDriveDatabase, INodeService nodeService,
            ILegacyUploader legacyUploader, ISimpleUploader simpleUploader, IMultipartUploader multipartUploader, IAccountInfo accountInfo,
            IAppSettings appSettings, Serilog.ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _legacyUploader = legacyUploader ?? throw new ArgumentNullException(nameof(legacyUploader));
            _simpleUploader = simpleUploader ?? throw new ArgumentNullException(nameof(simpleUploader));
            _multipartUploader = multipartUploader ?? throw new ArgumentNullException(nameof(multipartUploader));
            _accountInfo = accountInfo ?? throw new ArgumentNullException(nameof(accountInfo));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<Node> GetRootFolder() => _nodeService.GetRootNode();

        /// <summary>
        /// The object's name and its created and modified dates are passed on as the folder's name
        /// and client properties.
        /// </summary>
        public Task<Node> CreateFolder(IFileSystemObject fileSystemObject, string parentNodeId, bool throwOnIgnored = false, List<string> labels = default, bool forceNetwork = false) =>
            CreateFolder(fileSystemObject.Name, parentNodeId, fileSystemObject.CreatedDate, fileSystemObject.ModifiedDate, throwOnIgnored, labels, forceNetwork);

        /// <summary>
        /// A folder of that name already known under the parent is returned without a request,
        /// unless forceNetwork.
        /// </summary>
        public async Task<Node> CreateFolder(string name, string parentNodeId, DateTimeOffset? createdDate = null, DateTimeOffset? modifiedDate = null,
            bool throwOnIgnored = false, List<string> labels = default, bool forceNetwork = false)
        {
            if (!forceNetwork)
            {
                var known = _cloudDriveDatabase.GetNodeByNameAndParentIfExists(name, parentNodeId, NodeKind.Folder);
                // A known folder whose status is not Available is not reused; in that case the
                // request is sent and the returned node is saved.
                if (known != null && known.Status == NodeStatus.Available)
                {
                    return known;
                }
            }

            // Parents holds only the given parent. Labels is null when the caller passes none.
            var metadata = new CloudDriveFolderMetadata
            {
                Name = name,
                Parents = new List<string> { parentNodeId },
                Labels = labels,
                ClientProperties = new ClientProperties { DateCreated = createdDate, DateUpdated = modifiedDate }
            };
            return Save(await _service.CreateFolder(metadata).ConfigureAwait(false));
        }

        /// <summary>
        /// forceNodeIdLookupUsingLocalId and suppressMd5Check are not needed by this uploader.
        /// </summary>
        public async Task<Node> UploadFile(IFileSystemObject fso, HashStream stream, string parentNodeId, string md5,
            CloudDriveConflictResolution conflictResolution = CloudDriveConflictResolution.None, SuppressFileUpload? suppress = null,
            CancellationToken cancellationToken = default, bool allowOverwrite = false, bool allowResume = false, string localId = null,
            DateTimeOffset? retryTimerStart = null, bool throwOnIgnored = false, string nodeId = null, bool enforceContentVersion = false,
            int previousContentVersion = 0, bool forceNodeIdLookupUsingLocalId = false, bool suppressMd5Check = false)
        {
            // allowOverwrite is passed twice: once as given, and once as a flag that is true only
            // when overwriting is allowed and a node id is known.
            var response = await _legacyUploader.UploadFile(fso, stream, md5, parentNodeId, allowResume, localId, nodeId, retryTimerStart,
                allowOverwrite, allowOverwrite && nodeId != null, enforceContentVersion, previousContentVersion, conflictResolution, suppress,
                cancellationToken, throwOnIgnored).ConfigureAwait(false);
            return Save(response);
        }

        public async Task<Node> UploadFile(UploadRecord uploadRecord, HashStream stream, bool allowOverwrite, bool enforceContentVersion,
            int previousContentVersion, CancellationToken cancellationToken)
        {
            // Files at or above the setting go to the multipart path, e.g. with a 100 MB limit a
            // file of exactly 100 MB is sent in parts; the stream argument is not used there.
            if (uploadRecord.Size >= _appSettings.MultipartUploadMinSizeInBytes)
            {
                var node = await _multipartUploader.ResumeOrUploadFile(uploadRecord, allowOverwrite, cancellationToken).ConfigureAwait(false);
                // The multipart uploader returns a node rather than a response, so Save's status
                // handling does not apply. A null node is returned as is, and nothing is saved.
                if (node != null)
                {
                    _cloudDriveDatabase.SaveNode(node);
                }

                return node;
            }

            // The record is wrapped as a file system object. Its precomputed MD5, parent, node id,
            // conflict resolution and suppress setting all come from the record.
            var response = await _simpleUploader.UploadFile(new ManualUploadFileSystemObject(uploadRecord), stream, uploadRecord.PrecomputedMd5,
                uploadRecord.ParentId, allowOverwrite, uploadRecord.NodeId, uploadRecord.GetConflictResolution(), uploadRecord.GetSuppressFileUpload(),
                cancellationToken).ConfigureAwait(false);
            return Save(response);
        }

        /// <summary>
        /// False when the account is over quota or the file (less what the cloud already holds of
        /// it) is bigger than the space left. Before the quota is first known, everything may go.
        /// </summary>
        public bool CanUploadFile(IFileSystemObject fileSystemObject, long existingSize = 0L)
        {
            // An unlimited account passes without any size check.
            if (_accountInfo.AccountInfoLastUpdated == null || _accountInfo.HasUnlimitedEverything)
            {
                return true;
            }

            // existingSize is subtracted, so replacing a cloud copy needs room only for the
            // growth. E.g. Size 500, existingSize 300 and Available 200 give 200 <= 200, which is
            // allowed, while Available 199 refuses. A file smaller than its cloud copy gives a
            // negative difference and passes unless the account is over quota.
            return !_accountInfo.IsOverQuota && fileSystemObject.Size - existingSize <= _accountInfo.Available;
        }

        private Node Save(AmazonHttpResponse<Node> response)
        {
            // A 409 counts only when it carries a node; a 409 with null Data goes to the failure
            // branch like any other error.
            var usable = response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Conflict;
            if (!usable || response.Data == null)
            {
                _logger.Warning("Cloud request failed: {0}", response);
                // Over quota gets its own exception type. Any other failure throws the exception
                // ToException builds from the response.
                if (response.IsErrorTypeOverquota())
                {
                    throw new FileOverQuotaException();
                }

                throw response.ToException();
            }

            // The node is saved locally before it is returned, so a returned node has already been
            // written to the cloud database.
            _cloudDriveDatabase.SaveNode(response.Data);
            return response.Data;
        }
    }
}

/*
 * Uploads one file's stream as a node and returns the result typed as a node response. UploadFile
 * builds an UploadRequest from the file object, the stream length and the options. It uses PUT on
 * an existing node only when overwriting is asked for and a node id is given, and otherwise POST
 * to create a new one. The service's response is then copied field by field into a node response.
 * On a 409 conflict the conflicting node is fetched and its data replaces the upload data, and a
 * missing creator is filled with a fixed default before returning.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public sealed class SimpleUploader : ISimpleUploader
    {
        private readonly ICloudDriveService _service;
        private readonly Serilog.ILogger _logger;

        public SimpleUploader(ICloudDriveService service, Serilog.ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<AmazonHttpResponse<Node>> UploadFile(IFileSystemObject fso,
            System.IO.Stream stream,
            string md5,
            string parentNodeId,
            bool doOverwrite,
            [CanBeNull] string nodeId,
            CloudDriveConflictResolution conflictResolution,
            SuppressFileUpload? suppress,
            CancellationToken cancellationToken = default)
        {
            if (fso == null) throw new ArgumentNullException(nameof(fso));
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (md5 == null) throw new ArgumentNullException(nameof(md5));
            if (parentNodeId == null) throw new ArgumentNullException(nameof(parentNodeId));

            // Overwriting needs both the flag and a node id: doOverwrite true with a null nodeId
            // still posts a new file and counts no overwrite metric.
            var overwrite = doOverwrite  && nodeId != null;
            
            // FileSize reads stream.Length, so the stream must support Length. Suppress is the
            // enum name in upper case, so a member named Metadata is sent as METADATA; a null
            // suppress sends null.
            var uploadRequest = new UploadRequest
            {
                Name = fso.Name,
                FileSize = stream.Length,
                ParentNodeId = parentNodeId,
                Kind = "FILE",
                NodeId = overwrite? nodeId : null,
                Suppress = suppress?.ToString().ToUpper(),
                ConflictResolution = conflictResolution.GetServiceValue(),
                Method = overwrite? HttpMethod.Put : HttpMethod.Post,
            };

            if (overwrite)
            {
                App.AddHealthMetric(HealthMetrics.SimpleUploads.BackupUploadOverwrite, 1);
            }

            _logger.Information("UploadingFile " + uploadRequest);
            // The stream, md5 and cancellation token are handed on unchanged; the upload itself
            // happens in the service.
            var uploadResponse = await _service
                .UploadFile<UploadResponseNode>(uploadRequest, stream, md5, cancellationToken)
                .ConfigureAwait(false);

            var cloudNodeResponse = await UploadResponseToNodeResponse(uploadResponse)
                .ConfigureAwait(false);
            return cloudNodeResponse;
        }

        private async Task<AmazonHttpResponse<Node>> UploadResponseToNodeResponse(
            AmazonHttpResponse<UploadResponseNode> uploadResponse)
        {
            // Every field is copied, so callers see the same status, error and request details as
            // the upload, only typed as Node.
            var cloudNodeResponse = new AmazonHttpResponse<Node>
            {
                RequestUrl = uploadResponse.RequestUrl,
                RequestMethod = uploadResponse.RequestMethod,
                StatusCode = uploadResponse.StatusCode,
                ETag = uploadResponse.ETag,
                AmazonRequestId = uploadResponse.AmazonRequestId,
                Error = uploadResponse.Error,
                ErrorType = uploadResponse.ErrorType,
                ErrorDetails = uploadResponse.ErrorDetails,
                Data = uploadResponse.Data
            };

            //Could not create a child node due to a conflict.
            //More information can be retrieved from the conflicting node id
            if (uploadResponse.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                // Relies on a 409 response carrying Data with the conflicting node's id.
                var conflictNodeId = uploadResponse.Data.ConflictNodeId;
                var cloudNodeResponseConflict = await _service.GetNode(conflictNodeId).ConfigureAwait(false);
                // Only Data is replaced: the status stays 409 and the error fields stay those of
                // the upload, so callers get a conflict together with the existing node.
                cloudNodeResponse.Data = cloudNodeResponseConflict.Data;
                _logger.Information("UploadConflict error:"+cloudNodeResponse.ErrorType+", conflictNodeId=" + conflictNodeId + " has already been uploaded. Skip creating.");
            }
            // This logs the upload response's own data, so after a conflict the name and id come
            // from the upload reply, not from the fetched node.
            _logger.Information($"{uploadResponse.StatusCode}, FileName: {uploadResponse.Data?.Name}, NodeId: {uploadResponse.Data?.NodeId}");
            if (cloudNodeResponse.Data!=null)
            {
                // A node without a creator gets the fixed value, whether it came from the upload
                // or from the conflict lookup.
                if (cloudNodeResponse.Data.CreatedBy == null)
                {
                    cloudNodeResponse.Data.CreatedBy = "CloudDriveDesktop";
                }
            }

            return cloudNodeResponse;
        }
    }

    /// <summary>
    /// Describes one upload request; most properties carry a QueryParameter name, while NodeId,
    /// ResourceVersion and Method carry none.
    /// </summary>
    public struct UploadRequest
    {
        private const string _resourceVersion = "v2";

        [QueryParameter("name")]
        public string Name { get; set; }

        [QueryParameter("fileSize")]
        public long? FileSize { get; set; }

        [QueryParameter("contentDate")]
        public string ContentDate { get; set; }

        /// <summary>
        ///     Whether to return an error or to append data to an existing node
        /// </summary>
        [QueryParameter("conflictResolution")]
        public string ConflictResolution { get; set; }

        /// <summary>
        ///    Suppress committing the file to a library(All or Metadata)
        /// </summary>
        [QueryParameter("suppress")]
        public string Suppress { get; set; }

        /// <summary>
        ///     The kind of the node being uploaded. Can be one of FILE or ASSET.
        /// </summary>
        [QueryParameter("kind")]
        public string Kind { get; set; }

        [QueryParameter("subkind")]
        public string SubKind { get; set; }

        [QueryParameter("assetType")]
        public string AssetType { get; set; }

        [QueryParameter("addToFamilyArchive")]
        public string AddToFamilyArchive { get; set; }

        [QueryParameter("isfavorite")]
        public string IsFavorite { get; set; }

        [QueryParameter("isHidden")]
        public string IsHidden { get; set; }

      
        [QueryParameter("parentNodeId")]
        public string ParentNodeId { get; set; }

        /// <summary>
        /// SimpleUploader sets this only when overwriting and leaves it null for a new upload.
        /// </summary>
        public string NodeId { get; set; }
        public string ResourceVersion => _resourceVersion;
      
        public HttpMethod Method { get; set; }

        /// <summary>
        /// Used in the upload log line, for example "POST, FileName: a.jpg, NodeId:, parentNodeId:
        /// p1" for a new file.
        /// </summary>
        public override string ToString() =>
            $"{Method}, FileName: {Name}, NodeId:{NodeId}, parentNodeId: {ParentNodeId}" ??
            throw new InvalidOperationException(nameof(ToString) + " should never return null.");
    }
}

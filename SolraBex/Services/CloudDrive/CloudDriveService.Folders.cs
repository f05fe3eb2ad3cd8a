using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService {
        /// <summary>
        ///     Creates a folder under the node with the name in the supplied body.
        /// </summary>
        /// <param name="metadata">Folder metadata</param>
        /// <param name="localId">client-specified optional id for the folder node created.</param>
        /// <returns></returns>
        public async Task<AmazonHttpResponse<Node>> CreateFolder(
            CloudDriveFolderMetadata metadata,
            string localId = null) {
            App.Logger.Debug("Creating CDS Folder Node {0}", metadata.Name);
            var url = await this.GetMetadataUrl("nodes").ConfigureAwait(false);
            // localId is appended unencoded, so it must already be safe to place in a query
            // string; blank or whitespace values are left off entirely.
            if (!string.IsNullOrWhiteSpace(localId)) {
                url = $"{url}?localId={localId}";
            }

            var request = CreateRequest(HttpMethod.Post, url);
            // The request body is logged, which includes the folder name and parent ids from the
            // metadata.
            request.Content = AddJsonObjectContent(metadata, logContent: true);

            var res = await Client.SendAsync(request).ConfigureAwait(false);
            // A 409 means a folder with this name already exists under the parent; the existing
            // node is returned instead of failing, so callers can treat "create" as "get or
            // create".
            if (res.StatusCode == System.Net.HttpStatusCode.Conflict) {
                var conflicted = await res.TryReadAsAmazonResponseAsync<LegacyUploadResponseNode>().ConfigureAwait(false);
                // The conflict body is read only for the id of the node that already holds this
                // name; the lookup below depends on it being present.
                var nodeId = conflicted.Data.ConflictNodeId;
                
                // We sometimes hit a 409 on uploading a folder like Google Drive, hit the node location directly
                // and not just via the url
                var response = await InternalCloudDriveService.GetNode(nodeId).ConfigureAwait(false);
                // The body comes from the fetched node, but status, ETag, request id and error
                // fields are copied from the 409 reply, so callers still see Conflict and can tell
                // an existing folder from a new one.
                response.StatusCode = conflicted.StatusCode;
                response.ETag = conflicted.ETag;
                response.AmazonRequestId = conflicted.AmazonRequestId;
                response.Error = conflicted.Error;
                response.ErrorType = conflicted.ErrorType;
                response.ErrorDetails = conflicted.ErrorDetails;
                
                return response;
            }

            return await res.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
        }

        /// <summary>
        ///     List all the children the node references. The resource allows limiting the query with a set of optional parameters.
        ///     Extra parameters that can be added are limit, startToken, sort,filters. See Filters page for
        ///     more details about the different filters available.
        /// </summary>
        /// <param name="parentNodeId">The parent node id.</param>
        /// <param name="filters">The filters.</param>
        /// <param name="startToken">The start token.</param>
        /// <param name="sort">The sort.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="assetMapping">The asset mapping.</param>
        /// <param name="tempLink">
        ///     Returns a temporary url location in the tempLocation parameter that can be used to download the
        ///     media without authentication.
        /// </param>
        /// <returns></returns>
        public async Task<AmazonHttpResponse<ListChildrenResponse>> ListChildren(
            string parentNodeId,
            string filters = null,
            string startToken = null,
            string sort = null,
            int? limit = null,
            string assetMapping = null,
            bool? tempLink = null) {
            var url = await this.GetMetadataUrl($"nodes/{parentNodeId}/children")
                .ConfigureAwait(false);
            // The query string is appended after the metadata URL is resolved; null arguments are
            // passed through so the builder decides which parameters appear.
            url += this.BuildListQueryParameters(
                filters,
                startToken,
                sort,
                limit,
                assetMapping,
                tempLink);

            var request = CreateRequest(HttpMethod.Get, url);
            // The response is read through TryReadAsAmazonResponseAsync rather than by checking
            // the status here, so error statuses come back as an AmazonHttpResponse instead of an
            // exception.
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<ListChildrenResponse>()
                .ConfigureAwait(false);
        }


        /// <summary>
        ///     Search for nodes. Please take a look at Filters to create a query string to past to this method, else none will be
        ///     applied.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="startToken">The start token.</param>
        /// <param name="sort">The sort.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="assetMapping">The asset mapping.</param>
        /// <param name="tempLink">
        ///     Returns a temporary url location in the tempLocation parameter that can be used to download the
        ///     media without authentication.
        /// </param>
        /// <returns></returns>
        public async Task<AmazonHttpResponse<ListNodesResponse>> ListNodes(
            string filters = null,
            string startToken = null,
            string sort = null,
            int? limit = null,
            string assetMapping = null,
            bool? tempLink = null) {
            var url = await this.GetMetadataUrl("nodes").ConfigureAwait(false);
            // Same query building as ListChildren, but against the nodes collection, so without
            // filters the search spans all nodes rather than one folder.
            url += this.BuildListQueryParameters(
                filters,
                startToken,
                sort,
                limit,
                assetMapping,
                tempLink);

            var request = CreateRequest(HttpMethod.Get, url);
            var response = await Client.SendAsync(request).ConfigureAwait(false);

            return await response.TryReadAsAmazonResponseAsync<ListNodesResponse>()
                .ConfigureAwait(false);
        }
        
        /// <summary>
        /// Get a list of items to re-process
        /// </summary>
        /// <param name="startToken"></param>
        /// <param name="limit"></param>
        public async Task<AmazonHttpResponse<NodeIdListResponse>> GetReupdateList([NullGuard.AllowNull] string startToken, int limit)
        {
            // RequestMade is counted before any await, so every call is counted even if the URL
            // lookup or send throws; in that case neither success nor failure is recorded.
            App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RequestMade);
            var baseUrl = await this.GetMetadataUrl("upload/node").ConfigureAwait(false);
            // Only startToken and limit are passed, so this list is never filtered or sorted here,
            // and assetMapping and tempLink are left at their defaults.
            var url = baseUrl + this.BuildListQueryParameters(
                          null, 
                          startToken,
                          null,
                          limit
            );

            var request = CreateRequest(HttpMethod.Get, url);
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            var apiResponse = await response.TryReadAsAmazonResponseAsync<NodeIdListResponse>()
                .ConfigureAwait(false);
            // Data is read only on success, where its Count becomes the metric value; on failure
            // Data may be empty and is not touched.
            if (apiResponse.IsSuccessStatusCode)
                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RequestSuccess, apiResponse.Data.Count);
            else
                App.AddHealthMetric(HealthMetrics.CloudNodeUpdaterRetrieval.RequestFailure);

            // The response is returned whether or not it succeeded; callers must check
            // IsSuccessStatusCode before using Data.
            return apiResponse;
        }
        }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Serilog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Provides an abstraction over the APIs for calls that are directed to the account endpoint of CloudDrive.
    /// </summary>
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider, IDisposable
    {
        #region DeleteNode()

        /// <summary>
        /// Deletes the specified node.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="recurse">Recursively delete file or folder and its children, permanently deleting the entire folder structure.</param>
        /// <returns>The response of the delete request</returns>
        public async Task<AmazonHttpResponse> DeleteNode(string nodeId, bool recurse = false)
        {
            // nodeId goes into the path as given; an empty id would address the nodes collection
            // instead of a single node.
            var nodeLink = await GetMetadataUrl($"nodes/{nodeId}").ConfigureAwait(false);
            // Without recurse only the node itself is named in the request; with it the node and
            // all its children are deleted permanently.
            if (recurse)
            {
                nodeLink += "?recurse=true";
            }

            var request = CreateRequest(HttpMethod.Delete, nodeLink);
            var response = await this.Client.SendAsync(request).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync().ConfigureAwait(false);
        }

        #endregion DeleteNode()

        #region PatchNode()

        /// <summary>
        /// Modifies the specified node based on the specified changes to the properties.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="nodeChanges">The node changes.</param>
        /// <returns><see cref="Node"/> db with the specific id (may be empty is not found)</returns>
        public async Task<AmazonHttpResponse<Node>> PatchNode(string nodeId, INodeChange nodeChanges)
        {
            var nodeLink = await GetMetadataUrl($"nodes/{nodeId}").ConfigureAwait(false);
            // HttpMethod has no PATCH member in all frameworks, so the method is built from its
            // name.
            var request = CreateRequest(new HttpMethod("PATCH"), nodeLink);

            // Null properties are left out of the body, so only the properties set on nodeChanges
            // are sent and the others keep their stored values.
            var ignoreNullSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            HttpContent jsonContent = AddJsonObjectContent(nodeChanges, ignoreNullSettings);
            // The JSON body is labelled as the form-data part named metadata.
            jsonContent.Headers.ContentDisposition =
                new ContentDispositionHeaderValue("form-data") { Name = "metadata" };
            request.Content = jsonContent;

            var response = await this.Client.SendAsync(request).ConfigureAwait(false);
            return await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
        }

        #endregion PatchNode()

        #region MoveNode()

        /// <summary>
        /// Moves a node
        /// </summary>
        /// <param name="nodeId">Node that should be moved</param>
        /// <param name="fromParentId">Original parent from where they should move</param>
        /// <param name="toParentId">New parent where the node should be moved to</param>
        /// <param name="conflictResolutionType">How should conflict be resolved</param>
        /// <returns>Resulting node movement operation</returns>
        public async Task<AmazonHttpResponse<Node>> MoveNode(
            string nodeId,
            string fromParentId,
            string toParentId,
            CloudDriveConflictResolution conflictResolutionType)
        {
            // The move is a POST to the target parent's children list, with the node and its old
            // parent in the body.
            var nodeLink = await GetMetadataUrl($"nodes/{toParentId}/children").ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Post, nodeLink);

            // folder and file endpoints need different contracts, so this can't be generic
            object change = null;
            // Any conflict resolution other than None sends the file contract with
            // conflictResolution; None sends the folder contract, which has no such field.
            if (conflictResolutionType != CloudDriveConflictResolution.None)
            {
                change = new MoveFileNodeChanges
                {
                    fromParent = fromParentId,
                    childId = nodeId,
                    conflictResolution = conflictResolutionType.GetServiceValue()
                };
            }
            else
            {
                change = new MoveFolderNodeChanges
                {
                    fromParent = fromParentId,
                    childId = nodeId
                };
            }

            request.Content = AddJsonObjectContent(change);
            var response = await this.Client.SendAsync(request).ConfigureAwait(false);
            var nodeResponse = await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);

            // if we fail an INVALID_PARENT that points at the new parent,
            // return the current node details instead of the failed move
            if (!nodeResponse.IsSuccessStatusCode
                && nodeResponse.ErrorType == "INVALID_PARENT")
            {
                // ErrorDetails is parsed as JSON; if it is not valid JSON, JObject.Parse throws
                // rather than returning the failed response.
                var invalidParentErrorDetails
                    = JObject.Parse(nodeResponse.ErrorDetails)?.ToObject<InvalidParentErrorDetails>();
                // Only an INVALID_PARENT error naming the target parent is turned into a lookup of
                // the node's current details; any other failure is returned as is.
                if (invalidParentErrorDetails?.Info.ParentId == toParentId)
                {
                    // The caller then gets the GetNode response instead of the move error, so a
                    // success here does not mean the node was moved by this call.
                    return await GetNode(nodeId).ConfigureAwait(false);
                }
            }

            return nodeResponse;
        }

        #endregion MoveNode()

        #region GetNodeResume

        /// <summary>
        /// Retrieves the upload state of an unfinished upload for a resumable upload request with given
        /// uniqueId. The returned upload state may be 'AVAILABLE' or 'RETRY_LATER'. When the state is 'RETRY_LATER',
        /// send a new GET Node Resume request after 'retry' seconds for an accurate upload state.
        /// </summary>
        /// <param name="id">The node identifier.</param>
        /// <param name="resumeIdType">Whether id is a local id or a node id.</param>
        /// <returns>Resume response model</returns>
        public async Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume(
            string id, 
            CloudDriveIdType resumeIdType)
        {
            // The id is put into the query string as given; the parameter name is localId for
            // CloudDriveIdType.LocalId and nodeId for every other id type.
            var nodeLink =
                await GetContentUrl($"resume?{(resumeIdType == CloudDriveIdType.LocalId ? "localId" : "nodeId")}={id}")
                    .ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Get, nodeLink, new AmazonHttpRequestProperties
            {
                MethodName = "ResumableUploadGetResumeState"
            });

            var response = await this.Client.SendAsync(request).ConfigureAwait(false);
            
            // A 204 carries no body, so it is answered here without TryReadAsAmazonResponseAsync;
            // callers get a RETRY_LATER state with zero received bytes and should ask again later.
            if(response.StatusCode == HttpStatusCode.NoContent)
            {
                // Requires special handling since Amazon responded with a 204 but didn't set the appropriate headers.
                // Request ID and MD5 checks are ignored as a result for this specific scenario.
                return new AmazonHttpResponse<GetNodeResumeResponse>
                {
                    RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                    RequestMethod = response?.RequestMessage?.Method?.ToString(),
                    StatusCode = HttpStatusCode.NoContent,
                    AmazonRequestId = response?.Headers?.GetValue(UploadHeaderRequestId)
                        ?? response?.Headers?.GetValue("x-amz-request-id"),
                    Data = new GetNodeResumeResponse
                    {
                        ReceivedBytes = 0,
                        UploadState = "RETRY_LATER"
                    }
                };
            }

            return await response.TryReadAsAmazonResponseAsync<GetNodeResumeResponse>().ConfigureAwait(false);
        }
        #endregion GetNodeResume
    }
}

/*
 * Reads, sets, lists and deletes key/value properties on a cloud drive node over HTTP. Each method
 * turns a node id, owner and (except for listing) key into a relative path, resolves it to a full
 * URL through the awaited GetMetadataUrl, builds the request with CreateRequest, and sends it
 * through the shared Client. The reply is then converted by TryReadAsAmazonResponseAsync, typed to
 * the expected response model.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Autofac;
using Newtonsoft.Json;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider, IDisposable
    {
        /// <inheritdoc />
        public async Task<AmazonHttpResponse<PropertyResponse>> GetPropertyFromNode(string nodeId, string owner, string key)
        {
            var url = await GetMetadataUrl($"nodes/{nodeId}/properties/{owner}/{key}").ConfigureAwait(false);
            var req = CreateRequest(HttpMethod.Get, url);

            // ConfigureAwait(false) lets the method continue without returning to the caller's
            // synchronization context.
            var resp = await Client.SendAsync(req).ConfigureAwait(false);
            
            return await resp.TryReadAsAmazonResponseAsync<PropertyResponse>().ConfigureAwait(false);
        }
        
        /// <inheritdoc />
        public async Task<AmazonHttpResponse<PropertyResponse>> AddPropertyToNode(string nodeId, string owner, string key, string value)
        {
            var url = await GetMetadataUrl($"nodes/{nodeId}/properties/{owner}/{key}").ConfigureAwait(false);
            var req = CreateRequest(HttpMethod.Put, url);
            // The body is built from an anonymous object whose only member is value, so the stored
            // text travels under that member name.
            req.Content = AddJsonObjectContent(new { value });

            var resp = await Client.SendAsync(req).ConfigureAwait(false);
            
            return await resp.TryReadAsAmazonResponseAsync<PropertyResponse>().ConfigureAwait(false);
            
        }
        
        /// <inheritdoc />
        public async Task<AmazonHttpResponse<ListPropertiesResponse>> ListPropertyOnNode(string nodeId, string owner)
        {
            // Leaving the key off the path addresses every property under this owner rather than a
            // single one.
            var url = await GetMetadataUrl($"nodes/{nodeId}/properties/{owner}").ConfigureAwait(false);
            var req = CreateRequest(HttpMethod.Get, url);
            var resp = await Client.SendAsync(req).ConfigureAwait(false);
            
            return await resp.TryReadAsAmazonResponseAsync<ListPropertiesResponse>().ConfigureAwait(false);
        }
        
        /// <inheritdoc />
        public async Task<AmazonHttpResponse> DeletePropertyFromNode(string nodeId, string owner, string key)
        {
            var url = await GetMetadataUrl($"nodes/{nodeId}/properties/{owner}/{key}").ConfigureAwait(false);
            var req = CreateRequest(HttpMethod.Delete, url);
            var resp = await Client.SendAsync(req).ConfigureAwait(false);
            
            // The non-generic overload is used because this call reads no typed body from the
            // reply.
            return await resp.TryReadAsAmazonResponseAsync().ConfigureAwait(false);
        }
    }
}

using System;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.CloudDrive
{
	/// <summary>
	/// The CloudDrive service that can be used to query a collection of Nodes in the Cloud Drive, as well as upload new
	/// files and do other operations.
	/// </summary>
	/// <remarks>
	/// Use <see cref="CloudDriveService"/> to view a collection of nodes, upload new files and perform other operations.
	/// </remarks>
	public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider, IDisposable
	{
		/// <summary>
		/// Gets the account end points
		/// </summary>
		public async Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints()
		{
			var url = $"{_appSettings.CloudDriveDiscoveryUrl}/drive/v1/account/endpoint";

			var request = CreateRequest(HttpMethod.Get, url);
			var response = await Client.SendAsync(request).ConfigureAwait(false);
			var answer = await response.TryReadAsAmazonResponseAsync<GetEndpointsResponse>().ConfigureAwait(false);
			
			if (answer.IsSuccessStatusCode)
			{
				// A failed response is never stored or published, so subscribers and cached URLs
				// keep the last good endpoints.
				_endpoints = answer;
				// Subscribers are notified on every successful fetch, even when the endpoints
				// returned are unchanged.
				_endpointsChangingSubject.OnNext(_endpoints.Data);
				_logger.Information("Endpoints Changed");
			}

			// The timestamp moves only while a successful endpoints response is held, so a failed
			// refresh leaves the previous good endpoints in place and still counts as a fresh
			// check; if nothing good was ever stored, the time stays unset.
			if (_endpoints != null && _endpoints.IsSuccessStatusCode)
			{
				_endpointsLastChecked = TimestampHelper.UtcNow.Invoke();
			}

			return answer;
		}

		/// <summary>
		/// Gets the content URL part of the endpoints response
		/// </summary>
		/// <param name="path">The path you would like to match the content URL</param>
		/// <returns>The content URL</returns>
		public async Task<string> GetContentUrl(string path)
		{
			GetEndpointsResponse result = (await InternalGetEndpoints().ConfigureAwait(false)).Data;
			// The path is appended without a separator, so it must fit the form of contentUrl,
			// e.g. "nodes/abc" after a base ending in "/".
			return result.contentUrl + path;
		}

		/// <summary>
		/// Gets the metadata URL part of the endpoints response
		/// </summary>
		/// <param name="path">The path you would like to match the metadata URL</param>
		/// <returns>The metadata URL</returns>
		public async Task<string> GetMetadataUrl(string path)
		{
			GetEndpointsResponse result = (await InternalGetEndpoints().ConfigureAwait(false)).Data;
			return result.metadataUrl + path;
		}

		/// <summary>
		/// Gets the thumbnail URL part of the endpoints response
		/// </summary>
		/// <param name="nodeId">The node ID in which you would like to get a thumbnail for</param>
		/// <returns>The thumbnail URL</returns>
		public async Task<string> GetThumbnailUrl(string nodeId)
		{
			GetEndpointsResponse result = (await InternalGetEndpoints().ConfigureAwait(false)).Data;
			// Gives thumbnailServiceUrl + "v1/thumbnail/" + nodeId, e.g. "v1/thumbnail/abc" after
			// the base; the base must end in "/" for a valid address.
			return result.thumbnailServiceUrl + "v1" + "/thumbnail/" + nodeId;
		}

		/// <summary>
		/// Trashes a node (uses the <see href="https://developer.amazon.com/public/apis/experience/cloud-drive/content/trash">Trash API</see>).
		/// Cannot trash the root node. To trash a folder and all its contents, set the "recurse" flag to true
		/// </summary>
		/// <param name="nodeId">id of the node in which you want to trash</param>
		/// <param name="recurse">Should the trash recursively go into the folder structure 
		/// if deleting a folder</param>
		/// <returns>The node that was trashed</returns>
		public async Task<AmazonHttpResponse<Node>> TrashNode(string nodeId, bool recurse = false)
		{
			var url = await GetMetadataUrl("trash/" + nodeId).ConfigureAwait(false);
			// Without the flag only the node itself is sent; the service decides what happens to a
			// folder's contents.
			if (recurse)
			{
				url = url + "?recurse=true";
			}
			var request = CreateRequest(HttpMethod.Put, url);
			var response = await Client.SendAsync(request).ConfigureAwait(false);

			return await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
		}

		/// <summary>
		/// Restores trashed nodes (uses the <see href="https://developer.amazon.com/public/apis/experience/cloud-drive/content/trash">Trash API</see>).
		/// A successful execution of restore operation moves the node into the location that it was
		/// prior to being trashed. If the parent has been permanently deleted, or if the parent is still in 
		/// the trash, the restore operation will fail with a 409 conflict error.
		/// A restore operation returns a 200 OK if the node id is already a member of active tree 
		/// and the restore operation is a no-op. Cannot restore the root node.
		/// </summary>
		/// <param name="nodeId">id of the node in which you want to restore</param>
		/// <returns>The node that was restored</returns>
		public async Task<AmazonHttpResponse<Node>> RestoreTrashedNode(string nodeId)
		{
			// An empty id would build "trash//restore", which no longer names a node.
			Require.IsNotNullOrEmpty(nodeId, nameof(nodeId));
			
			var url = await GetMetadataUrl("trash/" + nodeId + "/restore").ConfigureAwait(false);
			var request = CreateRequest(HttpMethod.Post, url);
			var response = await Client.SendAsync(request).ConfigureAwait(false);

			// Failure statuses such as 409 come back inside the response rather than as
			// exceptions.
			return await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);
		}
	}
}

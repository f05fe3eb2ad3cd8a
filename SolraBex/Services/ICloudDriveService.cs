namespace Amazon.CloudDrive.Services {
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using CloudDrive;
    using CloudDrive.Model;
    using Helpers;

    /// <summary>
    ///     Service interface to work with the Cloud Drive API.
    /// </summary>
    public interface ICloudDriveService {
        /// <summary>
        /// Raised with the new endpoints when the service endpoints are about to change. Consumers
        /// should stop relying on cached URLs when it fires.
        /// </summary>
        IObservable<GetEndpointsResponse> EndpointsChanging { get; }

        /// <summary>
        /// Migration Only
        /// This is to be used when the user first installs the app
        /// this API will run some migration logic to move the filesystem to the new source
        /// once the user measurer engages and successfully signs in/up if this API
        /// was not called or returns a failed response then the user will be sent to the migration page
        /// </summary>
        /// <returns>whether the setup was successful or not</returns>
        Task<AmazonHttpResponse> SetupAccount();

        /// <summary>
        /// Gets the info for the customers account.
        /// </summary>
        /// <returns>An amazon response containing a <see cref="GetAccountInfoResponse"/>.</returns>
        Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo();

        /// <summary>
        /// Gets the set of available preferences for the account
        /// </summary>
        /// <returns>An amazon response containing a <see cref="GetPreferencesResponse"/>.</returns>
        Task<AmazonHttpResponse<GetPreferencesResponse>> GetPreferences();

        /// <summary>
        /// Returns a response containing the urls to use when referencing Clouddrive content with the API's.
        /// </summary>
        [System.Obsolete("GetEndpoints is intended to be called internally, there is no known reason to call it externally.")]
        Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints();
        
        /// <summary>
        /// Get the quota info for the account
        /// </summary>
        /// <returns>result of the quota operation</returns>
        Task<AmazonHttpResponse<GetQuotaResponse>> GetQuota(bool includeFamilyBenefit = true);

        /// <summary>
        /// Returns a list of subscriptions on the account.
        /// </summary>
        Task<AmazonHttpResponse<GetSubscriptionsResponse>> GetSubscriptions();

        /// <summary>
        /// Returns usage information about the account
        /// </summary>
        /// <returns>An amazon response containing a <see cref="GetUsageResponse"/>.</returns>
        Task<AmazonHttpResponse<GetUsageResponse>> GetUsage();

        /// <summary>
        /// Set the source for the account.
        /// </summary>
        /// <param name="requestObj">The request object.</param>
        /// <returns>A successful response for 202 set, and an error response for 409 when it is already set.</returns>
        Task<AmazonHttpResponse<SetupSourceResponse>> SetupSource(SetupSourceRequest requestObj);

        /// <summary>
        /// Returns an observable stream of node changes.
        /// </summary>
        /// <param name="checkpoint">The check point.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="chunkSize">Number of nodes to be returned</param>
        /// <param name="maxNodes">Max number of nodes to be returned</param>
        /// <param name="includePurged">Include purged</param>
        /// <param name="continueToEnd">Indicate to make next calls until receive all node changes</param>
        /// <returns>An observable that when subscribed to issues request to GetChanges from webservice and handles paging if the property is set.</returns>
        IObservable<AmazonHttpResponse<GetChangesResponse>> GetChanges(string checkpoint = null, int? limit = null, int? chunkSize = null, int? maxNodes = null,
                                             bool? includePurged = null, bool continueToEnd = true);

        /// <summary>
        ///     Sets metadata on node if it is a file
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="metadata">The metadata.</param>
        /// <returns>A task for updating metadata.</returns>
        Task<AmazonHttpResponse<Node>> SetFileMetadata(string nodeId, CloudDriveFileMetadata metadata);

        /// <summary>
        ///     Get a download stream of the file.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="byteFrom">The byte from.</param>
        /// <param name="byteTo">The byte to.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task for getting an network stream.</returns>
        Task<AmazonHttpResponse<ObservableStream>> DownloadFile(string nodeId, long? byteFrom = null, long? byteTo = null,
                                                                    CancellationToken cancellationToken = default);

        /// <summary>
        ///     Creates a new file in Cloud Drive.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="localId">Unique ID for the request</param>
        /// <param name="suppress">Suppression for when we want to only specify meta data</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The response to create file in account clouddrive.</returns>
        /// <exception cref="SolraBexException"/>
        /// <exception cref="System.Net.Http.HttpRequestException"/>
        Task<AmazonHttpResponse<TResult>> CreateFile<TResult>(CloudDriveFileMetadata metadata, Stream stream,
            string localId = null, SuppressFileUpload? suppress = null,
            CancellationToken cancellationToken = default)
            where TResult : Node, IUploadConflictNode, new();

        /// <summary>
        /// Uploads the raw form file to the specified location on Cloud Drive. This method is
        /// convient for creating a new file.
        /// </summary>
        /// <param name="metadata">The metadata containing details of where the file should be uploaded.</param>
        /// <param name="nodeId">The node id to overwrite</param>
        /// <param name="stream">The stream of data to be uploaded.</param>
        /// <param name="md5">The hash of contents of the file.</param>
        /// <param name="cancellationToken">Allows the operation to be cancelled.</param>
        /// <param name="enforceContentVersion">True to enforce if content version is same, for 'atomic file edits'</param>
        /// <param name="previousContentVersion">Content version of previous file for atomic updates</param>
        Task<AmazonHttpResponse<TResult>> OverwriteFile<TResult>(CloudDriveFileMetadata metadata, string nodeId, Stream stream, string md5, bool enforceContentVersion = false,
                                        int previousContentVersion = 0, CancellationToken cancellationToken = default)
            where TResult : Node, IUploadConflictNode, new();

        /// <summary>
        ///     Calls put against the resumeInfo to resume the upload
        /// </summary>
        Task<AmazonHttpResponse<TResult>> ResumeFile<TResult>(GetNodeResumeResponse resumeInfo, Stream stream, string md5,
                                                                  CancellationToken cancellationToken = default)
            where TResult : Node, IUploadConflictNode, new();

        /// <summary>
        /// Calls put against sundry to upload and stream and return the response
        /// </summary>
        Task<AmazonHttpResponse<TResult>> UploadFile<TResult>(UploadRequest metadata, Stream rawStream, string md5, CancellationToken cancellationToken = default)
            where TResult : Node, IUploadConflictNode, new();

        /// <summary>
        ///     Updates a folder in Cloud Drive.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="metadata">The metadata.</param>
        Task<AmazonHttpResponse<Node>> SetFolderMetadata(string nodeId, CloudDriveFolderMetadata metadata);

        /// <summary>
        /// Creates a new folder in Cloud Drive.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="localId">Unique ID for the request</param>
        Task<AmazonHttpResponse<Node>> CreateFolder(CloudDriveFolderMetadata metadata, string localId = null);

        /// <summary>
        ///     Adds custom metadata property for a node.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>A task to add custom metadata.</returns>
        Task<AmazonHttpResponse<PropertyResponse>> AddPropertyToNode(string nodeId, string owner, string key, string value);

        /// <summary>
        ///     Gets a custom property on node.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="key">The key.</param>
        /// <returns>A task that gets an specific node property.</returns>
        Task<AmazonHttpResponse<PropertyResponse>> GetPropertyFromNode(string nodeId, string owner, string key);

        /// <summary>
        ///     Deletes a custom property on node.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="key">The key.</param>
        /// <returns>A task that deletes a node property.</returns>
        Task<AmazonHttpResponse> DeletePropertyFromNode(string nodeId, string owner, string key);

        /// <summary>
        ///     Lists custom metadata properties.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="owner">The owner.</param>
        /// <returns>A task to list node properties.</returns>
        Task<AmazonHttpResponse<ListPropertiesResponse>> ListPropertyOnNode(string nodeId, string owner);

        /// <summary>
        ///     Returns a partial set of children of the given parentNodeId.
        /// </summary>
        /// <param name="parentNodeId">The parent node id.</param>
        /// <param name="filters">The filters.</param>
        /// <param name="startToken">The start token.</param>
        /// <param name="sort">The sort.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="assetMapping">The asset mapping.</param>
        /// <param name="tempLink">if set to <c>true</c> populates temp link.</param>
        /// <returns>A task that lists child nodes.</returns>
        Task<AmazonHttpResponse<ListChildrenResponse>> ListChildren(string parentNodeId, string filters = null,
                                                                        string startToken = null, string sort = null,
                                                                        int? limit = null, string assetMapping = null, bool? tempLink = null);

        /// <summary>
        ///     Returns a partial set of children of the given parentNodeId.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="startToken">The start token.</param>
        /// <param name="sort">The sort.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="assetMapping">The asset mapping.</param>
        /// <param name="tempLink">if set to <c>true</c>, populates temp link.</param>
        /// <returns>A task that lists nodes.</returns>
        Task<AmazonHttpResponse<ListNodesResponse>> ListNodes(string filters = null,
            string startToken = null, string sort = null,
            int? limit = null, string assetMapping = null, bool? tempLink = null);

        /// <summary>
        ///     Returns a list of remembered node ids that need to be re-eavluated in the next full sync.
        /// </summary>
        /// <param name="startToken">The start token.</param>
        /// <param name="limit">The limit.</param>
        /// <returns>A task that gets the remembered node id's</returns>
        Task<AmazonHttpResponse<NodeIdListResponse>> GetReupdateList(string startToken = null, int limit = 200);

        /// <summary>
        ///     Downloads a thumbnail image.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="ownerId">The owner id.</param>
        /// <param name="viewBox">The view box.</param>
        /// <param name="fit">The fit.</param>
        /// <param name="cropOffset">The crop offset.</param>
        /// <param name="cropSize">Size of the crop.</param>
        /// <param name="quality">The quality.</param>
        /// <returns>Task that downloads a thumbnail.</returns>
        Task<AmazonHttpResponse<ObservableStream>> DownloadThumbnail(string nodeId, string ownerId = null, string viewBox = null, string fit = null,
                                          string cropOffset = null, string cropSize = null, int? quality = null);

        /// <summary>
        ///     Returns the node for the given localId.
        /// </summary>
        /// <param name="localId">The local id.</param>
        /// <returns>A task that bookkeeps node id.</returns>
        Task<AmazonHttpResponse<GetNodeIdForLocalIdResponse>> GetNodeIdForLocalId(string localId);

        /// <summary>
        ///     Returns the node for the given id.
        /// </summary>
        /// <param name="nodeId">The id.</param>
        /// <returns>A task that gets a node.</returns>
        Task<AmazonHttpResponse<Node>> GetNode(string nodeId);

        /// <summary>
        ///     Returns the upload resume information needed to continue an existing upload.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="resumeIdType">Type of the resume id.</param>
        /// <returns>A task for getting resume information.</returns>
        Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume(string id, CloudDriveIdType resumeIdType);

        /// <summary>
        ///     Deletes the node with the specified id.
        ///     If the node is a folder, also delete its contents.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="recurse">To delete child nodes if set to true.</param>
        /// <returns>A task to get delete node with specific id.</returns>
        Task<AmazonHttpResponse> DeleteNode(string nodeId, bool recurse = true);

        /// <summary>
        ///     Patch a node with the specified node changes.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="nodeChanges">node changes to be send to server received as JSON patch delta</param>
        Task<AmazonHttpResponse<Node>> PatchNode(string nodeId, INodeChange nodeChanges);

        /// <summary>
        ///     Moves the node from one parent to another, and optionally change the name at the same time.
        /// </summary>
        /// <param name="fromParentId">Id of node's existing parent</param>
        /// <param name="toParentId">Id of node's destination parent</param>
        /// <param name="nodeId">The id of the node to move.</param>
        /// <param name="conflictResolution">How to handle name conflicts rename, renameexisting, none (fail)</param>
        Task<AmazonHttpResponse<Node>> MoveNode(string fromParentId, string toParentId, string nodeId, CloudDriveConflictResolution conflictResolution);

        /// <summary>
        ///     Trash the node with the specified id.
        ///     If the node is a folder, also trash its contents.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="recurse">Remove child nodes if set to true.</param>
        /// <returns>A task to get trash node with specific id.</returns>
        Task<AmazonHttpResponse<Node>> TrashNode(string nodeId, bool recurse = true);

        /// <summary>
        ///     Restores a given node to its parent.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <returns>A task to restore trahsed node.</returns>
        Task<AmazonHttpResponse<Node>> RestoreTrashedNode(string nodeId);

        /// <summary>
        ///     Returns a group by statistics and examples given the type of category defined.
        /// </summary>
        Task<AmazonHttpResponse<AggregationResponse>> GetAggregation(AggregationCategory category, AggregationContext aggregationContext, uint? limit = null,
            AggregationGroupBy groupBy = AggregationGroupBy.None);

        /// <summary>
        ///  Gets a search capable key to use for basic searches using the search call
        /// </summary>
        /// <param name="searchContext">The types of searches to include in the search to scope the search</param>
        /// <param name="filter">The filters to apply to the searches, e.g. {"isShared":true}</param>
        /// <param name="sortOrder">the sort order</param>
        /// <param name="limit">The ultimate max number to return</param>
        Task<AmazonHttpResponse<SearchKeyResponse>> GetSearchKey(SearchContext searchContext, string filter = null, SortOrder sortOrder = SortOrder.Descending, uint? limit = null);
    }
}

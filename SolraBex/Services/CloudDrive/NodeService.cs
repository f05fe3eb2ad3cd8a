using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Akavache;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;
using Serilog.Events;
using Require = System.Require;
using Timer = System.Timers.Timer;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public class NodeService : INodeService, IDisposable
    {
        private const string PhotosOnlyFilter = "kind:FILE AND contentProperties.contentType:image*";
        private const int BailoutLibrarySize = 157255;
        private static readonly TimeSpan CacheTimeOut = TimeSpan.FromSeconds(30);
        private readonly ICloudDriveService _cloudDriveService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IThumbnailService _thumbnailService;
        private readonly IDisposable _nodesChangedSubscription;
        private readonly IDisposable _getChangesCompletedSubscription;
        private readonly IDisposable _changesFoundSubscription;
        
        private readonly IAppSettings _appSettings;
        private readonly InMemoryBlobCache _cache;
        private const int MaxCachedNodeSizes = 1000;
        private readonly ICache<string, CloudDriveDatabase.FolderStats> _nodeSizeCache;
        private readonly ISubject<CloudDriveDatabase.FolderStats> _rootNodeStats;
        private bool _firstGetChangesCompleted;

        /// <summary>
        /// This is true only while the first changes sync has not completed on a cold boot. Until
        /// then the local database may be stale or empty, so child lookups go straight to the
        /// network.
        /// </summary>
        private bool ForceLoadFromNetwork => !_firstGetChangesCompleted && 
            (BootPerformanceTasks.ColdBoot ?? false);

        public NodeService([NotNull] ICloudDriveService cloudDriveService, [NotNull] ICloudDriveDatabase cloudDriveDatabase, [NotNull] ICloudDriveChangesService changesService,
            [NotNull] IThumbnailService thumbnailService, [NotNull] IAppSettings appSettings)
        {
            if (cloudDriveService == null) throw new ArgumentNullException(nameof(cloudDriveService));
            if (cloudDriveDatabase == null) throw new ArgumentNullException(nameof(cloudDriveDatabase));
            if (changesService == null) throw new ArgumentNullException(nameof(changesService));
            if (thumbnailService == null) throw new ArgumentNullException(nameof(thumbnailService));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            _cloudDriveService = cloudDriveService;
            _cloudDriveDatabase = cloudDriveDatabase;
            _thumbnailService = thumbnailService;
            _cache = new InMemoryBlobCache();
            _nodeSizeCache = new LRUCache<string, CloudDriveDatabase.FolderStats>(MaxCachedNodeSizes);
            _rootNodeStats = new ReplaySubject<CloudDriveDatabase.FolderStats>(1);
            _appSettings = appSettings;
            // Nodes changed in the database are evicted from the memory cache. This stops the
            // cache from serving them for up to CacheTimeOut after an update.
            _nodesChangedSubscription = cloudDriveDatabase.NodeChanged.Subscribe(InvalidateNodeCache);
            _getChangesCompletedSubscription = changesService.Completed.Subscribe(completed =>
            {
                _firstGetChangesCompleted = completed;
            });
            // Any batch of remote changes can alter folder sizes, so all cached sizes are dropped.
            // Empty batches are filtered out so they do not clear the cache.
            _changesFoundSubscription = changesService.ChangesFound.Where(count => count > 0).Subscribe(_ =>
            {
                _nodeSizeCache.Clear();
            });
        }

        /// <summary>
        /// This is async void, so exceptions from the invalidation are not observed by any caller.
        /// An empty change list is ignored before the cache is touched.
        /// </summary>
        private async void InvalidateNodeCache(IList<Node> nodes)
        {
            var ids = nodes.Select(x => x.NodeId).ToList();
            if (ids.Count == 0) return;

            await _cache.InvalidateObjects(ids);
        }

        /// <summary>
        /// GetNodeBranch takes a node id and returns the NodeBranch for it in the file system. The NodeBranch class
        /// contains the node, along with it's parents and children.
        /// 
        /// A NodeBranch is useful for navigating the file system and calculating file sizes.
        /// </summary>
        /// <param name="nodeId">The NodeId for the node to retrieve.</param>
        /// <returns>A NodeBranch containing the node, its parents, and its children.</returns>
        public async Task<NodeBranch> GetNodeBranch([NotNull] string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));

            // Get the node and it's parents.
            Node node = await GetNode(nodeId).ConfigureAwait(false);
            PathNodeList parents = await GetParents(node).ConfigureAwait(false);
            // The parents are copied into new PathNode instances. The background size tasks then
            // write to objects that belong only to this branch.
            var parentsList = new PathNodeList(parents.Select(p => new PathNode(p.Node, p.Depth)).ToList());
            
            // Calculate the folder sizes.
            foreach (PathNode parent in parentsList)
            {
                // Sizing runs fire-and-forget. The branch is returned straight away, and Size and
                // Count fill in later on the same PathNode objects.
                Task.Run(() => CalculatePathNodeSize(parent)).InBackground();
            }
            
            // The depth of the current node is one past the number of parents. For example, with
            // root and one folder above it, the count is 2 and the depth is 3.
            var current = new PathNode(node, parentsList.Count + 1);
            Task.Run(() => CalculatePathNodeSize(current)).InBackground();
            
            
            // Get the current nodes children.
            List<Node> children = await GetChildren(nodeId, NodeKind.Folder).ConfigureAwait(false);
            var childrenWithPath = children.Select(c => new PathNode(c, current.Depth + 1));
            
            var nodePath = new NodeBranch
            {
                Parents = parentsList,
                Current = current,
                Children = childrenWithPath.OrderBy(x => x.Name).ToList()
            };
            
            nodePath.Children.ForEach(child =>
            {
                Task.Run(() => CalculatePathNodeSize(child)).InBackground();
            });

            return nodePath;
        }
        
        private async Task<bool> ShouldBailOutOfFolderStats([NotNull] PathNode pathNode)
        {
            if (pathNode.IsRoot)
            {
                return false;
            }

            // Wait at most thirty seconds, just incase we never get root stats and break folder sizing.
            try
            {
                // A non-root node waits for the first root stats that CalculatePathNodeSize
                // publishes. Because the subject replays one value, a late caller still gets the
                // last root stats instead of waiting.
                var rootNodeStats = await _rootNodeStats.Take(1).Timeout(TimeSpan.FromSeconds(30));
                // Sizing is skipped when the latest stats belong to a different root, or when the
                // whole library holds more than BailoutLibrarySize items. In both cases per-folder
                // queries are not worth running.
                return rootNodeStats.NodeId != _cloudDriveDatabase.RootNode.NodeId || rootNodeStats.Count > BailoutLibrarySize;
            }
            catch (TimeoutException)
            {
                // If no root stats arrive within thirty seconds, sizing is skipped. This keeps a
                // missing root calculation from hanging every folder's size forever.
                return true;
            }
        }

        public async Task CalculatePathNodeSize([NotNull] PathNode pathNode)
        {
            if (pathNode == null) throw new ArgumentNullException(nameof(pathNode));
            
            var node = pathNode.Node;
            
            if (node != null)
            {
                if (!_nodeSizeCache.TryGet(node.NodeId, out var folderStats))
                {
                    if (await ShouldBailOutOfFolderStats(pathNode).ConfigureAwait(false))
                    {
                        // The node keeps its previous Size and Count. StatsBailed tells the UI
                        // that no figures were computed.
                        pathNode.StatsBailed = true;
                        return;
                    }

                    folderStats = await Task.Run(() => _cloudDriveDatabase.GetFolderStats(node)).ConfigureAwait(false);
                    
                    // These values are estimated by the database query, so break them out in reporting to ensure outliers don't impact measurements
                    _nodeSizeCache.Put(node.NodeId, folderStats);
                    
                    int outlierBoundary = _appSettings.CloudPickerNodeSizingTimeoutInMilliseconds;
                    // A query time above the configured picker timeout is reported under a
                    // separate pivot, so that slow estimates do not skew the normal timing
                    // numbers.
                    bool outlier = folderStats.QueryRunTimeInMilliseconds > outlierBoundary;
                    App.AddHealthMetricWithPivot(HealthMetrics.DownloadPicker.FolderStatsQueryTime, outlier ? Pivots.DownloadPicker.Timeout : Pivots.DownloadPicker.Success, folderStats.QueryRunTimeInMilliseconds);
                }

                // These either get updated via the cache or the old values are kept, none will ever be null.
                pathNode.Size = folderStats.Size;
                pathNode.Count = folderStats.Count;
                
                // Root stats are published on every pass, including cache hits. This feeds the
                // bail-out check for the non-root nodes that are waiting on it.
                if (node.IsRoot)
                {
                    _rootNodeStats.OnNext(folderStats);
                }
            }
        }
        
        /// <summary>
        /// Returns a NodeBranch representing the root of the file system.
        /// </summary>
        /// <returns>A NodeBranch representing the root of the file system.</returns>
        public async Task<NodeBranch> GetRootBranch()
        {
            Node rootNode = await GetRootNode().ConfigureAwait(false);
            // A null or empty id means GetRootNode could not reach the service and returned a
            // placeholder root. In that case there are no children to load.
            if (string.IsNullOrEmpty(rootNode.NodeId))
            {
                return new NodeBranch
                {
                    Current = new PathNode(rootNode, 0),
                    Children = new List<PathNode>()
                };
            }

            return await GetNodeBranch(rootNode.NodeId).ConfigureAwait(false);
        }

        public async Task<Node> GetRootNode()
        {
            if (_cloudDriveDatabase.HasRootNode)
            {
                return _cloudDriveDatabase.RootNode;
            }
            
            // Don't use filters here. They do not work when isRoot is set.
            var rootNodeResponse = await _cloudDriveService.ListNodes("isRoot:true").ConfigureAwait(false);

            if (rootNodeResponse.IsSuccessStatusCode)
            {
                // When the call succeeds with an empty list, this is null, and null is what gets
                // saved and returned.
                Node node = rootNodeResponse.Data.Data.FirstOrDefault();
                _cloudDriveDatabase.SaveNode(node);
                return node;
            }

            // We didn't get it. Fake it!
            return new Node {Name = string.Empty, NodeId = null, Kind = NodeKind.Folder, IsRoot = true};
        }

        /// <summary>
        /// Attempts to find a node on the CloudDrive with the given name, parent node, and kind.
        /// </summary>
        /// <param name="name">The name of the node we are looking for, it can not be null.</param>
        /// <param name="parentNode">The parent node of the node we are looking for, it can not be null.</param>
        /// <param name="nodeKind">The kind of node, i.e. FOLDER, FILE. It can not be null.</param>
        /// <returns>A Node instance of the node requested if it exists, otherwise we return null.</returns>
        [CanBeNull]
        public async Task<Node> GetNodeByNameAndParentIfExists([NotNull] string name, [NotNull] Node parentNode, [NotNull] string nodeKind)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (parentNode == null) throw new ArgumentNullException(nameof(parentNode));
            if (nodeKind == null) throw new ArgumentNullException(nameof(nodeKind));
            
            // The cache is searched by predicate. Only nodes inserted within CacheTimeOut can
            // match; otherwise the lookup falls back to the database.
            Node node = await _cache.GetObject<Node>(n => n.Parents.Contains(parentNode.NodeId) && n.Name == name && n.Kind == nodeKind);
            if (node != null)
            {
                return node;
            }
            
            node = _cloudDriveDatabase.GetNodeByNameAndParentIfExists(name, parentNode.NodeId, nodeKind);
            if (node != null)
            {
                await _cache.InsertObject(node.NodeId, node, CacheTimeOut);
            }
            
            return node;
        }

        /// <summary>
        /// Attempts to get a Node with the corresponding NodeId, blocking until it is retrieved.
        /// </summary>
        /// <param name="nodeId">The Id of the Node we are looking for, it can not be null.</param>
        /// <param name="node">The Node if it was retrieved, otherwise null.</param>
        /// <returns>True if the Node was retrieved, otherwise false.</returns>
        public bool TryGetNode([NotNull] string nodeId, [CanBeNull] out Node node)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));

            // Blocking on Result can deadlock when it is called from a thread with a
            // synchronization context. Any failure, including not-found, is reported as false.
            node = null;
            try
            {
                node = GetNode(nodeId).Result;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Attempts to get a Node with the corresponding NodeId. If the node is not cached it first attempts to get
        /// it from the database. If the database does not have it, then it will try the network.
        ///
        /// If it is not able retrieve the Node it will throw an exception.
        /// </summary>
        /// <param name="nodeId">The Id of the Node we are looking for, it can not be null.</param>
        /// <param name="source">Where the data should be retrieved from, defaults to NetworkIfNotInDatabase.</param>
        /// <returns></returns>
        public async Task<Node> GetNode([NotNull] string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));
            
            Require.IsNotNullOrWhiteSpace(nodeId, nameof(nodeId));
            
            Node node;
            // The Network source skips both the cache and the database. The network result still
            // refreshes both of them.
            if (source != NodeSource.Network)
            {
                node = await _cache.TryGetObject<Node>(nodeId);
                if (node != null)
                {
                    return node;
                }
            }

            if (source == NodeSource.Database || 
                source == NodeSource.NetworkIfNotInDatabase)
            {
                node = _cloudDriveDatabase.GetNodeByNodeId(nodeId);
                if (node != null)
                {
                    await _cache.InsertObject(nodeId, node, CacheTimeOut);
                    return node;
                }
            }

            AmazonHttpResponse<Node> getNodeSuccess = await _cloudDriveService.GetNode(nodeId).ConfigureAwait(false);
            if (getNodeSuccess.IsSuccessStatusCode)
            {
                node = (Node) getNodeSuccess;

                _cloudDriveDatabase.SaveNode(node);
                
                await _cache.InsertObject(nodeId, node, CacheTimeOut);

                return node;
            }

            // Only a 404 becomes NodeNotFoundException, which callers catch as "missing". Other
            // HTTP failures pass through as general exceptions.
            if (getNodeSuccess.StatusCode == HttpStatusCode.NotFound)
            {
                throw new NodeNotFoundException($@"Could not find node for {nodeId}.", getNodeSuccess.ToException());
            }

            throw getNodeSuccess.ToException();
        }

        /// <summary>
        /// Given the NodeId of a child node, will return all of the parents of that child node represented as a PathNodeList.
        /// </summary>
        /// <param name="childNode">The Id of the node we wish to get the parents of, or the id of a root node.</param>
        /// <param name="source">Where the data should be retrieved from, defaults to NetworkIfNotInDatabase.</param>
        /// <returns>A PathNodeList containing all the parents of the child node.</returns>
        public async Task<PathNodeList> GetParents([NotNull] Node childNode, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            if (childNode == null) throw new ArgumentNullException(nameof(childNode));
            var nodes = new List<Node>();
            // A root child returns null here, so the root has an empty parent list.
            Node current = await GetParent(childNode.NodeId, NodeKind.Folder, source: source).ConfigureAwait(false);
            if (current == null)
            {
                return new PathNodeList();
            }
            
            // The walk climbs one folder parent at a time until it reaches the root. If a parent
            // cannot be found, the walk stops and keeps the partial chain.
            while (current != null && !current.IsRoot)
            {
                try
                {
                    nodes.Add(current);
                    
                    current = await GetParent(current.NodeId, NodeKind.Folder, source: source).ConfigureAwait(false);
                }
                catch (NodeNotFoundException)
                {
                    break;
                }
            }

            // The last node reached is appended, usually the root. The list is then reversed so it
            // runs from the root down to the direct parent.
            nodes.Add(current);

            nodes.Reverse();

            return new PathNodeList(nodes);
        }

        /// <summary>
        /// Given a Node, will return a bool indicating if the node does not have the Root node as one of it's parents.
        /// </summary>
        /// <param name="node">The node to check, it can not be null.</param>
        /// <returns>A boolean indicating if the node does not have the Root node as one of it's parents. True, orphan, false otherwise.</returns>
        public async Task<bool> IsOrphanNode([NotNull] Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            
            try
            {
                PathNodeList parents = await GetParents(node).ConfigureAwait(false);
                // The node is an orphan when the parent walk never reached the root. For example,
                // the chain stopped at a missing parent.
                return !parents.Any(x => x.IsRoot);
            }
            catch (NodeNotFoundException)
            {
                return true;
            }
        }
        
        /// <summary>
        /// Given a Node, will return a bool indicating if the node is available but the Node is not an immediate child
        /// of the Root node but is nested within a folder that is in the trash.
        /// </summary>
        /// <param name="node">The node to check, it can not be null.</param>
        /// <returns>A boolean indicating if the node is AVAILABLE but is within a folder that is in the trash.</returns>
        public async Task<bool> IsAvailableNodeInTrash([NotNull] Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            
            try
            {
                PathNodeList parents = await GetParents(node).ConfigureAwait(false);
                // This is true only when the node itself is available but some ancestor is not.
                return node.Status == NodeStatus.Available && parents.Any(x => x.Node.Status != NodeStatus.Available);
            }
            catch (NodeNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// A helper method to determine if the a node has been deleted.
        ///
        /// NOTE: For root node and invalid node if will always return false because no exception is thrown.
        /// </summary>
        /// <param name="node">The node we are checking. Can not be null.</param>
        /// <param name="source">Where the data should be retrieved from, defaults to NetworkIfNotInDatabase.</param>
        /// <returns>True if the node is not available, otherwise false.</returns>
        public async Task<bool> IsNodeDeleted([CanBeNull] Node node, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            if (node == null)
            {
                return false;
            }
            
            // The node's own status is checked first, which avoids a parent walk for nodes that
            // are plainly deleted.
            if (node.Status == NodeStatus.Trash || node.Status == NodeStatus.Purged)
            {
                return true;
            }

            try
            {
                var parentPath = await GetParents(node, source).ConfigureAwait(false);
                return parentPath.Any(x => x.Node?.Status == NodeStatus.Trash || x.Node?.Status == NodeStatus.Purged);
            }
            catch (NodeNotFoundException)
            {
                // A missing ancestor is treated as not deleted, not as deleted.
                return false;
            }
        }
        
        /// <summary>
        /// A helper method to determine if the a node has been deleted.
        ///
        /// NOTE: For root node and invalid node if will always return false because no exception is thrown.
        /// </summary>
        /// <param name="nodeId">The nodeId for the node we are checking. Can be empty or null.</param>
        /// <param name="source">Where the data should be retrieved from, defaults to NetworkIfNotInDatabase.</param>
        /// <returns>True if the node is not available, otherwise false.</returns>
        public async Task<bool> IsNodeDeleted([CanBeNull] string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return false;
            }

            try
            {
                Node node = await GetNode(nodeId, source).ConfigureAwait(false);

                return await IsNodeDeleted(node, source).ConfigureAwait(false);
            }
            catch (NodeNotFoundException)
            {
                return false;
            }
        }

        public async Task<bool> IsNodeUnavailable([NotNull] string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));

            try
            {
                Node node = await GetNode(nodeId, source).ConfigureAwait(false);
                // Either the node itself is not available, or one of its ancestors is trashed or
                // purged. A node that cannot be found counts as unavailable.
                return node.Status != NodeStatus.Available || await IsNodeDeleted(node, source);
            }
            catch (NodeNotFoundException)
            {
                return true;
            }
        }
        
        /// <summary>
        /// Given the NodeId of a child node, will return the parent of that child node. If the current node given is
        /// a root node, null is returned.
        ///
        /// The root node itself is excluded from the parents. Therefore giving it to this method will return null. To
        /// get the parents of a node, including the root node, use GetParents.
        /// </summary>
        /// <param name="childNodeId">The Id of the node we are checking. It can not be null.</param>
        /// <param name="nodeKind">Restrict parent to be a certain node kind.</param>
        /// <param name="status">Restrict parent to be a certain state.</param>
        /// <param name="source">Where the data should be retrieved from, defaults to NetworkIfNotInDatabase.</param>
        /// <returns>The parent Node of the child node, or null of the node is a root node.</returns>
        [ItemCanBeNull]
        public async Task<Node> GetParent([NotNull] string childNodeId, [NotNull] string nodeKind = NodeKind.Folder, [CanBeNull] string status = null, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            if (childNodeId == null) throw new ArgumentNullException(nameof(childNodeId));
            if (nodeKind == null) throw new ArgumentNullException(nameof(nodeKind));
            
            var child = await GetNode(childNodeId, source).ConfigureAwait(false);
            // Root has no parent. Returning null here is what ends the walk in GetParents.
            if (child.IsRoot)
            {
                return null;
            }
            // Every listed parent is tried in order, and the ones that cannot be found are
            // skipped. A root parent wins immediately, whatever its kind or status.
            var parents = new Queue<string>(child.Parents);
            while (parents.Count > 0)
            {
                try
                {
                    string nextParent = parents.Dequeue();
                    var node = await GetNode(nextParent, source).ConfigureAwait(false);
                    if (node.IsRoot)
                    {
                        // If we ever hit the root from one of the parents, then that parent is the one we want.
                        // It doesn't even need a kind or status.
                        return node;
                    }

                    if (nodeKind == null && status == null)
                    {
                        // We don't care about node types or state. Return the first parent.
                        return node;
                    }
                    
                    if (nodeKind == null || node.Kind == nodeKind)
                    {
                        if (status == null || node.Status == status)
                        {
                            return node;
                        }
                    }
                }
                catch (NodeNotFoundException)
                {
                    // Skip this one.
                }
            }

            // This is reached when no parent matched or every parent was missing. GetParents
            // catches it and returns the partial chain.
            throw new NodeNotFoundException($@"Could not find a parent node for {childNodeId} that had a kind of {nodeKind ?? "null"} and a status of {status ?? "null"}.");
        }

        ///  <summary>
        ///  Given a NodeId, will return a list of the children of that node. If the nodes has no children (or it is not a folder) it will return an empty List.
        /// </summary>
        /// <param name="nodeId">The Id of the Node we are looking for, it can not be null.</param>
        /// <param name="nodeKind">The kind of child node we want, defaults to null.</param>
        /// <param name="status">The status of the child node(s), defaults to available.</param>
        /// <param name="source">Where the data should be retrieved from, defaults to NetworkIfNotInDatabase.</param>
        /// <returns>A list of Node objects, the children of the Node. If it has no children or is a file, the List will be empty.</returns>
        ///  <exception cref="Exception">
        ///  Will throw an exception if it is unable to retrieve the nodes or they don't exist.
        ///  </exception>
        public async Task<List<Node>> GetChildren([NotNull] string nodeId, [CanBeNull]string nodeKind = null, [NotNull] string status = NodeStatus.Available, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));
            if (status == null) throw new ArgumentNullException(nameof(status));
            
            var children = new List<Node>();
            
            // This overrides whatever source the caller asked for. During a cold boot before the
            // first sync, the database is bypassed even when Database was requested.
            source = ForceLoadFromNetwork ? NodeSource.Network : source;

            if (source != NodeSource.Network)
            {
                children = _cloudDriveDatabase.GetChildNodes(nodeId, nodeKind, status, null);
            }
            
            if (source == NodeSource.Network || 
              (source == NodeSource.NetworkIfNotInDatabase && (children?.Count ?? 0) <= 0))
            {
                string nextToken = null;
                // Database results are thrown away so that network pages are not appended to them.
                // Every page is also saved to the database as it arrives.
                children = new List<Node>();
            
                do
                {
                    // Create FQ properties from nodeKind and status. 
                    var filters = nodeKind == null ? null : $"{FilterKey.Kind}:{nodeKind}";
                    filters = status == null ? filters : filters == null ? $"{FilterKey.Status}:{status}" : $"{filters} AND {FilterKey.Status}:{status}";
                    var response = await _cloudDriveService.ListChildren(nodeId, filters, nextToken).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
                    ListChildrenResponse listChildrenResponse = response.Data;
                    nextToken = listChildrenResponse.NextToken;
                    _cloudDriveDatabase.SaveNode(listChildrenResponse.Data);
                    children.AddRange(listChildrenResponse.Data);
                }
                while (!string.IsNullOrWhiteSpace(nextToken));
            
                App.AddHealthMetric(nameof(HealthMetrics.CloudDriveService.ListChildren), new Dictionary<string, long>
                {
                    {ForceLoadFromNetwork.ToString(), 1}
                });
            }

            return children;
        }
        
        /// <summary>
        /// Get children without padding the database with the children, this can return a folder with the count. If
        /// we already have their children, we return ChildProperty.ChildCount. Otherwise we do a super low impact
        /// ListNodes call and return the count.
        /// </summary>
        /// <param name="nodeId">The node to get the count for.</param>
        /// <param name="nodeKind">Restrict them to specific node types.</param>
        /// <returns></returns>
        public async Task<int> GetDirectChildCount(
            [NotNull] string nodeId,
            [CanBeNull] string nodeKind = null,
            [NotNull] string status = NodeStatus.Available,
            NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));
            if (status == null) throw new ArgumentNullException(nameof(status));
            
            var children = 0;
            
            source = ForceLoadFromNetwork ? NodeSource.Network : source;

            if (source != NodeSource.Network)
            {
                children = _cloudDriveDatabase.GetDirectChildNodeCount(nodeId, nodeKind, status);
            }
            
            // A database count of zero falls through to the network, in the same way GetChildren
            // treats an empty list.
            if (source == NodeSource.Network || 
                (source == NodeSource.NetworkIfNotInDatabase && children < 1)
            )
            {
                // Create FQ properties from nodeKind and status. 
                var filters = nodeKind == null ? null : $"{FilterKey.Kind}:{nodeKind}";
                filters = status == null ? filters : filters == null ? $"{FilterKey.Status}:{status}" : $"{filters} AND {FilterKey.Status}:{status}";
                // With limit 1 the count is at most one. So on the network path this tells you
                // whether the folder has a child, not how many.
                var response = await _cloudDriveService.ListChildren(nodeId, filters, limit: 1).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
                ListChildrenResponse listChildrenResponse = response.Data;

                children = listChildrenResponse.Data.Count;
                App.AddHealthMetric(
                    nameof(HealthMetrics.CloudDriveService.ListChildren),
                    new Dictionary<string, long>
                    {
                        {ForceLoadFromNetwork.ToString(), 1}
                    });
            }

            return children;
        }

        /// <summary>
        /// Get the most recently added photo nodes, in descending order.
        /// </summary>
        /// <param name="limit">Number to get</param>
        /// <param name="source">Where to fetch the data from (defaults to database).</param>
        /// <returns>A enumerable of the nodes.</returns>
        public async Task<IEnumerable<Node>> GetMostRecentPhotoNodes(int limit, NodeSource source = NodeSource.Database)
        {
            if (source == NodeSource.Network)
            {
                // The order argument is a JSON array string, newest first by creation date. The
                // network result is saved, so later database reads see it.
                var response = await _cloudDriveService.ListNodes(PhotosOnlyFilter, null, "[\"createdDate DESC\"]", limit).ConfigureAwait(false);
                var nodes = response?.Data?.Data;

                // A failed or empty response yields an empty sequence rather than an exception.
                if (nodes == null)
                {
                    return Enumerable.Empty<Node>();
                }

                _cloudDriveDatabase.SaveNode(nodes);
                
                return nodes;
            }

            return _cloudDriveDatabase.GetMostRecentPhotoNodes(limit);
        }

        public void Dispose()
        {
            _cache?.Dispose();
            _nodesChangedSubscription?.Dispose();
            _getChangesCompletedSubscription?.Dispose();
            _changesFoundSubscription.Dispose();
        }

        public async Task<IEnumerable<AlbumMetadata>> GetAllAlbumMetadata()
        {
            var albums = new List<AlbumMetadata>();
            var albumNodes = _cloudDriveDatabase.ListNodes(NodeKind.VisualCollection, NodeStatus.Available);

            foreach (var node in albumNodes)
            {
                var covers = _thumbnailService.GetAlbumCovers(node.NodeId);
                // Each album may make its own network call here, one after another. The network
                // count is capped at one, as noted in GetDirectChildCount.
                var itemCount = await GetDirectChildCount(node.NodeId).ConfigureAwait(false);

                albums.Add(new AlbumMetadata(node.NodeId, node.Name, itemCount, covers, node.CreatedDate));
            }

            return albums;
        }
    }
}

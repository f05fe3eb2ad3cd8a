/*
 * Translates between local paths under the sync folder and cloud drive nodes and paths.
 * GetParentNode goes from local to cloud: it looks up the node id of a local path's parent
 * directory in the sync metadata, falls back to the sync database, and then loads that node
 * through the node service. The async GetLocalPath and GetCloudPath overloads go from cloud to
 * local: they fetch a node's parent chain and pass it to the synchronous overloads, which join the
 * parents' relative path with the node's name. Root nodes skip the parent fetch and map straight
 * to the base path or the separator.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <inheritdoc/>
    public class SyncPathMapper : ISyncPathMapper
    {
        /// <summary>
        /// Supplies BasePath and decides whether a path is the sync folder itself or lies inside
        /// it.
        /// </summary>
        [NotNull]
        private readonly IAppSyncFolder _syncFolder;

        /// <summary>
        /// Loads nodes by id and fetches parent chains for the async overloads.
        /// </summary>
        [NotNull]
        private readonly INodeService _nodeService;

        /// <summary>
        /// First place GetParentNode looks for the node id of a local parent path.
        /// </summary>
        [NotNull]
        private readonly IFilesSyncMetadata _metadata;

        /// <summary>
        /// Second place GetParentNode looks, used only when the metadata has no record for the
        /// parent path.
        /// </summary>
        [NotNull]
        private readonly IFilesSyncDatabase _syncDatabase;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncPathMapper"/> class.
        /// </summary>
        /// <param name="syncFolder">The sync folder.</param>
        /// <param name="nodeService">The node service.</param>
        /// <param name="metadata">The metadata.</param>
        public SyncPathMapper([NotNull] IAppSyncFolder syncFolder, [NotNull] INodeService nodeService, [NotNull] IFilesSyncMetadata metadata, [NotNull] IFilesSyncDatabase syncDatabase)
        {
            // Each dependency is rejected when null, so later members use the fields without
            // checking them.
            if (syncFolder == null)
                throw new ArgumentNullException("syncFolder", "[NullGuard] syncFolder is null.");

            if (nodeService == null)
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");

            if (metadata == null)
                throw new ArgumentNullException("metadata", "[NullGuard] metadata is null.");

            if (syncDatabase == null)
                throw new ArgumentNullException("syncDatabase", "[NullGuard] syncDatabase is null.");

            _syncFolder = syncFolder;
            _nodeService = nodeService;
            _metadata = metadata;
            _syncDatabase = syncDatabase;
        }

        /// <summary>
        /// Get sync base local path.
        /// </summary>
        public string BasePath
        {
            // Read from the sync folder on each access rather than stored here.
            get { return _syncFolder.Path; }
        }

        /// <summary>
        /// Map a local path to parent cloud node.
        /// The path must under the <see cref="BasePath"/>.
        /// </summary>
        /// <param name="path">The local path.</param>
        /// <returns> Return the parent node. </returns>
        [ItemCanBeNull]
        public async Task<Node> GetParentNode(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path", "[NullGuard] path is null.");

            //// base path is same as sync folder path
            if (_syncFolder.IsSyncFolder(path))
            {
                // The sync folder itself has no parent node to return, so callers get null here
                // rather than an exception, as the ItemCanBeNull annotation allows.
                return null;
            }

            if (!_syncFolder.IsInSyncFolder(path))
            {
                // Paths outside the sync folder are rejected, not resolved against an unrelated
                // parent.
                throw new NotSupportedException(string.Format("the '{0}' must be in the sync folder of '{1}'.", path, _syncFolder.Path));
            }

            var parentPath = PathEx.GetParentPath(path);
            var metadataRecord = _metadata.Get(parentPath); //// use local parent path to get node id.

            string nodeId = null;
            // If neither the metadata nor the database knows the parent path, the parent has not
            // been synced, and the caller gets ParentPathNotSyncedException.
            if (metadataRecord == null)
            {
                var nodeRecord = _syncDatabase.GetFileByLocalPath(parentPath); //// fail over
                if (nodeRecord == null)
                {
                    throw new ParentPathNotSyncedException(parentPath);
                }

                nodeId = nodeRecord.NodeId;
            }
            else
            {
                nodeId = metadataRecord.NodeId;
            }

            // A record can exist but hold no node id; that case throws the same exception as a
            // missing record.
            if (nodeId == null)
            {
                throw new ParentPathNotSyncedException(parentPath);
            }

            // The parent node is loaded with the NetworkIfNotInDatabase source rather than from
            // the local store alone.
            return await _nodeService.GetNode(nodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public string GetLocalPath([NotNull] Node node, [NotNull] PathNodeList parents)
        {
            if (node == null)
                throw new ArgumentNullException("node", "[NullGuard] node is null.");

            if (parents == null)
                throw new ArgumentNullException("parents", "[NullGuard] parents is null.");

            // The root node maps directly to the sync folder, with no relative part or name
            // appended.
            if (node.IsRoot)
            {
                return BasePath ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetLocalPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.PathNodeList)' is null.");
            }

            // Parent names go through PathEx.GetLocalName, so every segment uses its local form;
            // GetCloudPath passes no converter and uses node.Name instead.
            var relativePath = parents.GetRelativePath(PathEx.DirectorySeparatorString, PathEx.GetLocalName);

            if (relativePath == PathEx.DirectorySeparatorString) //// exclude separator itself
            {
                relativePath = string.Empty;
            }

            // Join puts exactly one separator before the name. With relativePath cleared to empty,
            // separator S and a node named a.txt, the result is S + "a.txt", and it is appended to
            // BasePath without another separator.
            var localName = string.Join(PathEx.DirectorySeparatorString, new string[] { relativePath, NodeHelper.GetLocalName(node) });

            return BasePath + localName ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetLocalPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.PathNodeList)' is null.");
        }

        /// <summary>
        /// Map a cloud node to local path.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>Return the local path.</returns>
        public async Task<string> GetLocalPath([NotNull] Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node", "[NullGuard] node is null.");

            if (node.IsRoot)
            {
                return BasePath ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetLocalPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node)' is null.");
            }

            // Parents are fetched only for nodes that are not the root, and the synchronous
            // overload then builds the path from them.
            var parents = await _nodeService.GetParents(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            return GetLocalPath(node, parents) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetLocalPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node)' is null.");
        }

        /// <inheritdoc/>
        public string GetCloudPath([NotNull] Node node, [NotNull] PathNodeList parents, [NotNull] string separator = "/")
        {
            if (node == null)
                throw new ArgumentNullException("node", "[NullGuard] node is null.");

            if (parents == null)
                throw new ArgumentNullException("parents", "[NullGuard] parents is null.");

            if (separator == null)
                throw new ArgumentNullException("separator", "[NullGuard] separator is null.");

            if (node.IsRoot)
            {
                // The cloud root is the separator alone, for example "/" with the default.
                return separator ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetCloudPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.PathNodeList,System.String)' is null.");
            }

            string relativePath = parents.GetRelativePath(separator, null);

            // With separator "/", a relative path of "/" is cleared here, so Join gives "" + "/" +
            // "a.txt" = "/a.txt". Without clearing, the result would be "//a.txt". If the parents
            // produce "/docs", the result is "/docs/a.txt".
            if (relativePath == separator) //// exclude separator itself
            {
                relativePath = string.Empty;
            }

            var cloudName = string.Join(separator, new string[] { relativePath, node.Name });
            return cloudName ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetCloudPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.PathNodeList,System.String)' is null.");
        }

        /// <summary>
        /// Map a cloud node to its cloud path.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="separator">value separating each pieces of the path, defaul "/".</param>
        /// <returns> Return the cloud path. </returns>
        public async Task<string> GetCloudPath([NotNull] Node node, [NotNull] string separator = "/")
        {
            if (node == null)
                throw new ArgumentNullException("node", "[NullGuard] node is null.");

            if (separator == null)
                throw new ArgumentNullException("separator", "[NullGuard] separator is null.");

            if (node.IsRoot)
            {
                return separator ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetCloudPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,System.String)' is null.");
            }

            // Follows the same flow as the async GetLocalPath: it resolves the parents and then
            // delegates, passing the caller's separator through.
            var parents = await _nodeService.GetParents(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            return GetCloudPath(node, parents, separator) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetCloudPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,System.String)' is null.");
        }
    }
}

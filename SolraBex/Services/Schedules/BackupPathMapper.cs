/*
 * Translates between local folders, cloud path segments and cloud folder nodes for backups.
 * Segments are folder names running downward from just below the cloud root. One method reads the
 * segments off an existing node and its parents. Another proposes segments for a local path under
 * a Backup and machine-name prefix. A third walks a segment list from the root or from a given
 * node, reusing or creating a folder at each step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.Schedules
{
    public class BackupPathMapper : IBackupPathMapper
    {
        /// <summary>
        /// Node lookups and folder creation go through these services, while the file system and
        /// environment supply the user path, drive details and machine name.
        /// </summary>
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;
        private readonly IEnvironment _environment;
        private readonly ICloudDriveStorageService _storageService;
        private readonly ILogger _logger;

        public BackupPathMapper(
            [NotNull] INodeService nodeService,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IEnvironment environment,
            [NotNull] ICloudDriveStorageService storageService,
            [NotNull] ILogger logger)
        {
            // Every dependency is required; the first null one found throws ArgumentNullException.
            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService), $@"[NullGuard] {nameof(nodeService)} is null.");
            }

            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem), $@"[NullGuard] {nameof(fileSystem)} is null.");
            }

            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment), $@"[NullGuard] {nameof(environment)} is null.");
            }

            if (storageService == null)
            {
                throw new ArgumentNullException(nameof(storageService), $@"[NullGuard] {nameof(storageService)} is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), $@"[NullGuard] {nameof(logger)} is null.");
            }

            _nodeService = nodeService;
            _fileSystem = fileSystem;
            _environment = environment;
            _storageService = storageService;
            _logger = logger;
        }

        /// <inheritdoc />
        [CanBeNull]
        public async Task<IEnumerable<string>> GetCloudPathSegmentsFromNodeId([CanBeNull] string nodeId)
        {
            // A null or empty id returns null without any node lookup, the same result as a lookup
            // failure below.
            if (string.IsNullOrEmpty(nodeId))
            {
                return null;
            }

            Node node;
            PathNodeList parents;
            // Only NodeNotFoundException and AmazonHttpResponseException are caught; any other
            // exception from the node service reaches the caller.
            try
            {
                node = await _nodeService.GetNode(nodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                parents = await _nodeService.GetParents(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is NodeNotFoundException || ex is AmazonHttpResponseException)
            {
                _logger.Error(ex, @"Failed to get current node and/or parents for nodeId = '" + nodeId + @"'");
                return null;
            }

            // A root node gives an empty sequence, which differs from the null returned on
            // failure.
            return GetCloudPathSegments(parents, node);
        }

        /// <inheritdoc />
        public IEnumerable<string> GetSuggestedCloudPathSegmentsForLocalPath(string localPath)
        {
            if (localPath == null)
            {
                throw new ArgumentNullException(nameof(localPath), $@"[NullGuard] {nameof(localPath)} is null.");
            }

            // The suggestion is built from the parent of localPath, so the selected folder's own
            // name is not among the segments.
            var parentLocalPath = localPath.GetParentPathLong();
            var cloudPathSegments = new List<string> { "Backup", _environment.MachineName };
            // A volume label is added only for the user path itself or for a path outside it; a
            // missing or empty label is left out.
            if (localPath == _fileSystem.UserPath || !localPath.IsPathChildOf(_fileSystem.UserPath))
            {
                var driveDetails = _fileSystem.GetDriveDetails(localPath);
                if (!string.IsNullOrEmpty(driveDetails?.VolumeLabel))
                {
                    cloudPathSegments.Add(driveDetails.VolumeLabel);
                }
            }

            // For example, with user path C:\Users\a and localPath C:\Users\a\Docs\Work, the
            // parent C:\Users\a\Docs yields Backup, the machine name and Docs.
            BuildCloudPathSegments(parentLocalPath, cloudPathSegments);

            return cloudPathSegments ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<System.String> Amazon.CloudDrive.Services.Schedules.BackupPathMapper::GetSuggestedCloudPathSegmentsForLocalPath(System.String)' is null.");
        }

        /// <inheritdoc />
        [CanBeNull]
        public async Task<Node> GetOrCreateBackupDestination([NotNull] IEnumerable<string> cloudPathSegments, string fromNodeId = null, bool throwOnFailure = false)
        {
            if (cloudPathSegments == null)
            {
                throw new ArgumentNullException(nameof(cloudPathSegments), $@"[NullGuard] {nameof(cloudPathSegments)} is null.");
            }

            // The start node is looked up outside the try block, so a failure there propagates
            // even when throwOnFailure is false.
            var parentNode = string.IsNullOrEmpty(fromNodeId) ? await _nodeService.GetRootNode().ConfigureAwait(false) : await _nodeService.GetNode(fromNodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

            // An empty segment list returns the start node unchanged.
            foreach (var segment in cloudPathSegments)
            {
                try
                {
                    // An existing folder with this exact name under the current parent is reused;
                    // otherwise a new one is created, and it becomes the parent for the next
                    // segment.
                    var existing = await _nodeService.GetNodeByNameAndParentIfExists(segment, parentNode, "FOLDER").ConfigureAwait(false);
                    if (existing == null)
                    {
                        existing = await _storageService.CreateFolder(segment, parentNode.NodeId, null, null, false, null, true).ConfigureAwait(false);
                    }

                    parentNode = existing;
                }
                catch (AmazonHttpResponseException ex)
                {
                    // Folders created for earlier segments stay in place when a later segment
                    // fails.
                    _logger.Error(ex, $"Failed to get or create a node for segment '{segment}' under parent node {parentNode?.Name} | {parentNode?.NodeId}");
                    // With throwOnFailure set, the original exception is rethrown; otherwise the
                    // caller gets null instead of a partial path.
                    if (throwOnFailure)
                    {
                        throw;
                    }

                    return null;
                }
            }

            return parentNode;
        }

        /// <summary>
        /// Gets cloud path segments from parents and current.
        /// </summary>
        /// <param name="parents">The parents.</param>
        /// <param name="current">The current.</param>
        /// <returns>The path segments.</returns>
        private static IEnumerable<string> GetCloudPathSegments(PathNodeList parents, Node current)
        {
            var segments = new List<string>();
            // A root node has no path below the root, so it maps to no segments.
            if (current.IsRoot)
            {
                return segments;
            }

            // Root entries are dropped from the parents and the remaining names are kept in the
            // list's order, then the node's own name is appended last.
            segments.AddRange(parents.Where(x => !x.IsRoot).Select(x => x.Name));
            segments.Add(current.Name);

            return segments;
        }

        /// <summary>
        /// Recursively walks up the parent chain.
        /// </summary>
        /// <param name="currentPath">The initial path.</param>
        /// <param name="cloudPathSegments">The cloud path segments.</param>
        private void BuildCloudPathSegments(string currentPath, ICollection<string> cloudPathSegments)
        {
            // Recursion stops at an empty path, a drive root or the user path, none of which adds
            // a segment. Names are added while unwinding, so the outermost folder comes first.
            // Called with D:\Photos\2020, it recurses through D:\Photos to D:\, stops there, then
            // adds Photos and 2020.
            if (string.IsNullOrEmpty(currentPath) || currentPath == Path.GetPathRoot(currentPath) || currentPath == _fileSystem.UserPath)
            {
                return;
            }

            BuildCloudPathSegments(currentPath.GetParentPathLong(), cloudPathSegments);
            cloudPathSegments.Add(currentPath.GetFileName());
        }
    }
}

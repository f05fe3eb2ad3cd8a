using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Reads remote nodes and their relationships. Most calls take a NodeSource choosing between
    /// the local database and the network.
    /// </summary>
    public interface INodeService
    {
        Task<NodeBranch> GetNodeBranch(string nodeId);

        Task<NodeBranch> GetRootBranch();

        /// <summary>
        /// The default checks the database first and goes to the network only on a miss.
        /// </summary>
        Task<Node> GetNode(string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase);

        /// <summary>
        /// Returns null-or-node semantics by name, as the IfExists suffix states; nodeKind
        /// separates a file from a folder of the same name.
        /// </summary>
        Task<Node> GetNodeByNameAndParentIfExists(string name, Node parentNode, string nodeKind);

        /// <summary>
        /// Synchronous, so it cannot reach the network; node may be null when the call returns
        /// false.
        /// </summary>
        bool TryGetNode(string nodeId, [CanBeNull] out Node node);

        Task<Node> GetRootNode();

        Task<PathNodeList> GetParents(Node childNode, NodeSource source = NodeSource.NetworkIfNotInDatabase);

        /// <summary>
        /// Defaults to the parent folder; status set to null applies no status filter.
        /// </summary>
        Task<Node> GetParent(string childNodeId, string nodeKind = NodeKind.Folder, string status = null, NodeSource source = NodeSource.NetworkIfNotInDatabase);

        /// <summary>
        /// By default only AVAILABLE children of any kind are returned, so trashed or pending
        /// children are left out.
        /// </summary>
        Task<List<Node>> GetChildren(string nodeId, string nodeKind = null, string status = NodeStatus.Available, NodeSource source = NodeSource.NetworkIfNotInDatabase);

        Task CalculatePathNodeSize(PathNode pathNode);

        /// <summary>
        /// Uses the same default filters as GetChildren, so the two stay consistent.
        /// </summary>
        Task<int> GetDirectChildCount(string nodeId, string nodeKind = null, string status = NodeStatus.Available, NodeSource source = NodeSource.NetworkIfNotInDatabase);

        Task<bool> IsOrphanNode(Node node);

        /// <summary>
        /// Two overloads: one takes a node the caller already holds, the other a node id.
        /// </summary>
        Task<bool> IsNodeDeleted(Node node, NodeSource source = NodeSource.NetworkIfNotInDatabase);

        Task<bool> IsNodeDeleted(string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase);

        /// <summary>
        /// Unavailable is a separate check from deleted, so it can cover statuses other than trash
        /// or purged.
        /// </summary>
        Task<bool> IsNodeUnavailable(string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase);

        /// <summary>
        /// For a node still marked available whose location puts it in the trash.
        /// </summary>
        Task<bool> IsAvailableNodeInTrash(Node node);

        Task<IEnumerable<AlbumMetadata>> GetAllAlbumMetadata();

        /// <summary>
        /// This call is used by any over-all server side new photos feed and not by the PDS desktop instance.
        /// Deprecated: since PDS desktop now updates the database by receiving the delta using the system-notifications endpoint it
        /// can update the database instead of making network calls to get the data.
        /// </summary>
        /// <param name="limit">Number of results.</param>
        /// <param name="source">The source of the data (network or database)</param>
        /// <returns>Returns a collection of nodes.</returns>
        Task<IEnumerable<Node>> GetMostRecentPhotoNodes(int limit, NodeSource source = NodeSource.Database);
    }
}

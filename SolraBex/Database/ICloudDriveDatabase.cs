using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Database
{
  /// <summary>
  /// Node metadata store for the cloud drive tree, plus the change-sync checkpoint state used to
  /// resume incremental fetches.
  /// </summary>
  public interface ICloudDriveDatabase
  {
    DateTimeOffset? LastSessionPingReported { get; set; }
    DateTimeOffset? LastGetChangesCompleted { get; set; }
    /// <summary>
    /// Opaque checkpoint from the last get-changes page; passing it back resumes the change feed
    /// instead of starting over.
    /// </summary>
    string GetChangesCheckpoint { get; set; }
    /// <summary>
    /// Duration of the initial full change fetch; stays null until a cold boot has run.
    /// </summary>
    TimeSpan? GetChangesColdBootTime { get; set; }

    /// <summary>
    /// Checks whether a particular node exists in the DB, optionally checking that its associated with a particular parent id at any level
    /// </summary>
    /// <param name="nodeId">The node id of the node to check for existence.</param>
    /// <param name="parentNodeIds">Optional parent node ids to further check the existence of the node id (<see cref="nodeId"/>) against.</param>
    /// <returns>True if the node exists in the database. If optional <see cref="parentNodeIds"/> are provided, the relationship is checked. </returns>
    bool ContainsNode(string nodeId, params string[] parentNodeIds);

    /// <summary>
    /// Return the <see cref="Node"/> with node id <see cref="nodeId"/>.
    /// </summary>
    /// <param name="nodeId">The id of the node requested</param>
    /// <returns>Instance of the requested node or null if the node does not exist in the database.</returns>
    [CanBeNull]
    Node GetNodeByNodeId(string nodeId);

    /// <summary>
    /// Saves a <see cref="Node"/> instance's metadata to the database.
    /// </summary>
    /// <param name="node">The node to save</param>
    /// <returns>True if save was successful</returns>
    bool SaveNode(Node node);
    /// <summary>
    /// Bulk overload of SaveNode; the shown code does not say whether it is transactional like
    /// SaveNodeChanges.
    /// </summary>
    bool SaveNode(IList<Node> nodes);

    /// <summary>
    /// Save a group of node changes fetched from a get_changed_nodes request. This is a transactional save, meaning
    /// Either all nodes are saved or none are.
    /// </summary>
    /// <param name="changes">List of JObjects that represents new or updates to nodes.</param>
    /// <returns>True if save was successful</returns>
    bool SaveNodeChanges(IList<JObject> changes, bool coldBoot);

    /// <summary>
    /// Return the instance of the root node.
    /// </summary>
    Node RootNode { get; }
    /// <summary>
    /// Check this before reading RootNode when the tree may not have been synced yet.
    /// </summary>
    bool HasRootNode { get; }

    /// <summary>
    /// Lists all the children of a specific folder <see cref="nodeId"/>.
    /// </summary>
    /// <param name="nodeId">The parent folder id used for selecting the child nodes. use root for the root folder</param>
    /// <param name="kind">Either FOLDER or FILE</param>
    /// <param name="status">Defaults to AVAILABLE. To get all nodes with any status pass null</param>
    /// <param name="skip">Skip this many records during result build</param>
    /// <param name="take">Return this many results after skipping as many as specified</param>
    List<Node> GetChildNodes(string nodeId, string kind = null, string status = "AVAILABLE", int? skip = null, int? take = null);

    /// <summary>
    /// Get count only of child nodes of <see cref="nodeId"/>
    /// </summary>
    /// <param name="nodeId">Node id to get child node count for</param>
    /// <param name="kind">Build count only containing this node type</param>
    /// <param name="status">Build count only containing this node status</param>
    int GetDirectChildNodeCount(string nodeId, string kind = null, string status = "AVAILABLE");

    /// <summary>
    /// List all nodes in the database
    /// </summary>
    /// <param name="kind">Either FOLDER or FILE</param>
    /// <param name="status">Defaults to AVAILABLE. To get all nodes with any status pass null</param>
    /// <param name="skip">Skip this many records during result build</param>
    /// <param name="take">Return this many results after skipping as many as specified</param>
    List<Node> ListNodes(string kind = null, string status = "AVAILABLE", int? skip = null, int? take = null);


    /// <summary>
    /// Returns null when the node has no parent or is not in the database.
    /// </summary>
    [CanBeNull]
    Node GetParentFolder(string nodeId);

    /// <summary>
    /// Resolves a slash path to its chain of nodes, starting from fromNodeId or from the root when
    /// it is null.
    /// </summary>
    PathNodeList GetPathNodes(string path, string fromNodeId = null);

    [CanBeNull]
    Node GetNodeByNameAndParentIfExists(string name, string parentNodeId, string nodeKind);

    /// <summary>
    /// Content-hash lookup used for deduplication; more than one node may share an MD5.
    /// </summary>
    bool NodeExistsWithMd5(string md5);

    Node GetNodeByMd5(string md5);

    /// <summary>
    /// Emits batches of nodes after they are saved, so subscribers get one notification per batch
    /// rather than per node.
    /// </summary>
    IObservable<IList<Node>> NodeChanged { get; }

    IEnumerable<CloudDrive.NodeCoverRecord> GetCovers(string albumNodeId);

    IEnumerable<string> GetNodesWithNoCovers();

    /// <summary>
    /// Returns the most recent photos.
    /// </summary>
    IEnumerable<Node> GetMostRecentPhotoNodes(int limit);

    [CanBeNull]
    CloudDrive.NodeImageRecord GetImageRecord(string nodeId);

    bool HasVideoNodes();

    int GetNodesCount(string kind = null, string status = null);

    CloudDrive.CloudStatsValue GetStats();

    /// <summary>
    /// Null means no date statistics are available.
    /// </summary>
    [CanBeNull]
    List<Infrastructure.Stats.Aggregation.AggregationStatValue> GetDateStats();
    /// <summary>
    /// The parameter is a Node even though it is named nodeId.
    /// </summary>
    CloudDrive.CloudDriveDatabase.FolderStats GetFolderStats(Node nodeId);
  }
}

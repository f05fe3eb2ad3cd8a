/*
 * Maps one link from a node to a parent node to a row of the SQLite node_parents table.
 */
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive
{
    [Table("node_parents")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class NodeParentRecord
    {
        /// <summary>
        /// The key joins NodeId and ParentNodeId, e.g. "a1" and "p2" give "a1p2"; assigned values
        /// are ignored.
        /// </summary>
        [PrimaryKey, Column("composite_id")]
        public string Id { get => NodeId + ParentNodeId; set { } }

        /// <summary>
        /// Both ids are indexed, so lookups work from either side.
        /// </summary>
        [Indexed(Name = "node_parents_node_id"), Column("node_id")]
        public string NodeId { get; set; }

        [Indexed(Name = "node_parents_node_parent_id"), Column("node_parent_id")]
        public string ParentNodeId { get; set; }
    }
}

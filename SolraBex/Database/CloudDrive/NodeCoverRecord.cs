/*
 * Maps a link between a node and a cover node, with an optional owner id, to a row of the SQLite
 * node_covers table.
 */
using SQLite;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database.CloudDrive
{
    [Table("node_covers")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class NodeCoverRecord
    {
        /// <summary>
        /// The key is NodeId followed by CoverNodeId, e.g. "n1" and "c9" give "n1c9"; the setter
        /// discards values, so the key always comes from those two properties.
        /// </summary>
        [PrimaryKey, Column("composite_id")]
        public string Id { get => NodeId + CoverNodeId; set { } }

        [Column("node_id")]
        public string NodeId { get; set; }

        [Column("cover_node_id")]
        public string CoverNodeId { get; set; }

        [CanBeNull, Column("owner_id")]
        public string OwnerId { get; set; }
    }
}

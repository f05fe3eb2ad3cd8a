/*
 * Maps one label attached to a node to a row of the SQLite node_labels table.
 */
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive
{
    [Table("node_labels")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class NodeLabelRecord
    {
        /// <summary>
        /// The key joins NodeId and Label, so a node holds each label once; the empty setter keeps
        /// it derived.
        /// </summary>
        [PrimaryKey, Column("composite_id")]
        public string Id { get => NodeId + Label; set { } }

        [Indexed(Name = "node_labels_node_id"), Column("node_id")]
        public string NodeId { get; set; }

        [Column("label")]
        public string Label { get; set; }
    }
}

using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    /// <summary>A folder left out of sync; Path is the local folder path with a trailing separator.</summary>
    [Table("excluded_folders")]
    public class ExcludedFolderRecord
    {
        [Column("path"), PrimaryKey]
        public string Path { get; set; }

        [Column("node_id"), Indexed]
        public string NodeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("reason")]
        public ExcludedFolderReason Reason { get; set; }

        public override string ToString() => $"{Path} ({NodeId}, {Reason})";
    }
}

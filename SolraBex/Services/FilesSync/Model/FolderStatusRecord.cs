using System.Collections.Generic;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    /// <summary>A row of the bubbled folder status query: how many files below a folder have a status.</summary>
    public class FolderStatusRecord
    {
        /// <summary>Orders statuses by how much they matter for a folder: synced, ignored, errored, then in progress.</summary>
        public static readonly IComparer<FolderStatusRecord> Comparer =
            Comparer<FolderStatusRecord>.Create((a, b) => Rank(a?.Status).CompareTo(Rank(b?.Status)));

        [Column("folder_path")]
        public string FolderPath { get; set; }

        [Column("file_count")]
        public int FileCount { get; set; }

        [Column("status")]
        public SyncStatus Status { get; set; }

        private static int Rank(SyncStatus? status)
        {
            switch (status)
            {
                case null:
                case SyncStatus.None:
                case SyncStatus.Synced:
                    return 0;
                case SyncStatus.Ignored:
                    return 1;
                case SyncStatus.Errored:
                    return 2;
                default:
                    return 3;
            }
        }

        public override string ToString() => $"{FolderPath}: {FileCount} {Status}";
    }
}

/*
 * Holds photo and video counts and byte totals, with each property mapped by a SQLite Column
 * attribute to a named table column.
 */
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive
{
    public struct CloudStatsValue
    {
        [Column("photosCount")]
        public int PhotosCount { get; set; }

        [Column("photosBytes")]
        public long PhotosBytes { get; set; }

        [Column("videosCount")]
        public int VideosCount { get; set; }

        [Column("videosBytes")]
        public long VideosBytes { get; set; }
    }
}

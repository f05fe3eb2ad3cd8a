/*
 * Maps one row of the SQLite "downloads" table to an object through sqlite-net attributes, and
 * exposes it to the transfer code as an ITransferRecord. The column properties are read and
 * written by the ORM. TargetType, SortDate, FriendlyName, ScheduleId and ParentId hold no state of
 * their own: each is computed from those columns or returns a fixed value. The constructor seeds
 * what a newly queued download needs, so a new row starts in Waiting with zero retries and no
 * error.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualDownload
{
    [Table( "downloads" )]
    public class DownloadRecord : ITransferRecord
    {
        [Column( "id" ), AutoIncrement, PrimaryKey]
        public long Id { get; set; }

        [Column( "node_id" )]
        public string NodeId { get; set; }

        [Column( "node_kind" )]
        public string NodeKind { get; set; }

        /// <summary>
        /// Computed from NodeKind on every read rather than stored separately, so changing NodeKind
        /// changes the result at once.
        /// </summary>
        public TargetType TargetType
        {
            get
            {
                // Matching is exact and case-sensitive, so a null NodeKind, or a value such as
                // "file", falls through to Unknown.
                if( NodeKind == "FILE" )
                {
                    return TargetType.File;
                }

                if( NodeKind == "FOLDER" )
                {
                    return TargetType.Folder;
                }

                if( NodeKind == "VISUAL_COLLECTION" )
                {
                    return TargetType.Album;
                }

                return TargetType.Unknown;
            }
        }

        /// <summary>
        /// sqlite-net creates the named index IX_path when it creates the table, and creates
        /// IX_status the same way on the status column below.
        /// </summary>
        [Column( "path" ), Indexed( Name = "IX_path" )]
        public string Path { get; set; }

        [Column( "size" )]
        public long Size { get; set; }

        [Column( "md5" )]
        public string Md5 { get; set; }

        [Column( "created_date" )]
        public DateTimeOffset CreatedDate { get; set; }

        [Column( "modified_date" )]
        public DateTimeOffset ModifiedDate { get; set; }

        [Column( "status" ), Indexed( Name = "IX_status" )]
        public TransferStatus Status { get; set; }

        [Column( "status_changed" )]
        public DateTimeOffset StatusChanged { get; set; }

        [Column( "added" )]
        public DateTimeOffset Added { get; set; }

        [Column( "retries" )]
        public int Retries { get; set; }

        [Column( "next_retry" )]
        public DateTimeOffset? NextRetry { get; set; }

        [Column( "retry_reason" )]
        public RetryReason RetryReason { get; set; }

        [Column( "error_code" )]
        public TransferError ErrorCode { get; set; }

        /// <summary>
        /// sqlite-net builds loaded rows through this constructor and then assigns the stored
        /// columns, so these defaults last only on records created in code. StatusChanged takes
        /// DateTimeOffset.Now, while Added comes from TimestampHelper.
        /// </summary>
        public DownloadRecord()
        {
            Retries = 0;
            Status = TransferStatus.Waiting;
            StatusChanged = DateTimeOffset.Now;
            ErrorCode = TransferError.None;
            Size = 0;
            Added = TimestampHelper.UtcNow();
        }

        public override string ToString()
        {
            return $"{Status} - {Path} - {NodeId}"
                ?? throw new InvalidOperationException( "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualDownload.DownloadRecord::ToString()' is null." );
        }

        /// <summary>
        /// Records sort by when they were added, not by when their status last changed.
        /// </summary>
        DateTimeOffset IRecord.SortDate => Added;

        /// <summary>
        /// FriendlyName is only the last segment of Path, so two downloads into different folders
        /// can share a name.
        /// </summary>
        string IRecord.FriendlyName => PathEx.GetFileName( Path );

        /// <summary>
        /// Downloads carry no schedule or parent, so both members always return null.
        /// </summary>
        public string ScheduleId => null;

        public string ParentId => null;
    }
}

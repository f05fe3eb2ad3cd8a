/*
 * Maps one row of the files table with sqlite-net attributes and exposes it as an IRecord and as
 * an IFileSystemObject. The record views prefer the local path and fall back to the display path
 * for cloud-only rows. Equality compares, by reflection, every writable public property not marked
 * Ignore except LastSynced, while the hash uses only Id. SetPath keeps LocalPath, LocalParentPath
 * and LocalName in step.
 */
using System;
using System.Linq;
using System.Reflection;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem.Model;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    /// <summary>
    /// A row of the files table in sync.db: one local path and/or cloud node and its sync state.
    /// Two records are equal when all their stored columns but LastSynced are equal: an operation stamps
    /// LastSynced on its record as it resolves, before it deletes the record only if that is still the stored one.
    /// </summary>
    [Table(Files)]
    public class FilesSyncRecord : ISyncRecord, IFileSystemObject
    {
        public const string Files = "files";

        /// <summary>
        /// This list is built once for the type. Any new writable column property is compared
        /// automatically unless it carries IgnoreAttribute or is LastSynced.
        /// </summary>
        private static readonly PropertyInfo[] Columns = typeof(FilesSyncRecord).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanWrite && p.GetCustomAttribute<IgnoreAttribute>() == null && p.Name != nameof(LastSynced)).ToArray();

        public FilesSyncRecord()
        {
            // Both timestamps start at the same construction time.
            StatusChanged = Changed = DateTimeOffset.Now;
        }

        /// <summary>
        /// Only the path, type, size and dates come from the file system object, so status, cloud
        /// state and retry fields keep their defaults.
        /// </summary>
        public FilesSyncRecord(LocalFileSystemObject fso) : this()
        {
            SetPath(fso.Path);
            TargetType = fso.TargetType;
            Size = fso.Size;
            CreatedDate = fso.CreatedDate;
            ModifiedDate = fso.ModifiedDate;
        }

        [Column("id"), PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Unique indexes forbid two rows sharing a node id, uuid or local path. In SQLite, NULLs
        /// in a unique index don't collide, so many rows may still lack a node id or local path.
        /// </summary>
        [Column("node_id"), Indexed(Name = "IX_node_id", Unique = true)]
        public string NodeId { get; set; }

        [Column("uuid"), Indexed(Name = "IX_uuid", Unique = true)]
        public string Uuid { get; set; }

        [Column("local_path"), Indexed(Name = "IX_file_path", Unique = true)]
        public string LocalPath { get; set; }

        [Column("local_parent_path")]
        public string LocalParentPath { get; set; }

        [Column("local_name")]
        public string LocalName { get; set; }

        /// <summary>The cloud path shown while the record has no local path.</summary>
        [Column("display_path")]
        public string DisplayPath { get; set; }

        [Column("root")]
        public bool IsRoot { get; set; }

        [Column("target_type"), Indexed(Name = "IX_target_type")]
        public TargetType TargetType { get; set; }

        [Column("status")]
        public SyncStatus Status { get; set; }

        /// <summary>The status shown for the item; for folders it is bubbled up from their contents.</summary>
        [Column("reported_status")]
        public SyncStatus ReportedStatus { get; set; }

        [Column("cloud_status")]
        public CloudStatus CloudStatus { get; set; }

        [Column("transfer_type")]
        public SyncTransferType TransferType { get; set; }

        [Column("status_changed")]
        public DateTimeOffset StatusChanged { get; set; }

        [Column("changed")]
        public DateTimeOffset Changed { get; set; }

        /// <summary>
        /// LastSynced is left out of equality, so stamping it doesn't make a record unequal to its
        /// stored row.
        /// </summary>
        [Column("last_synced")]
        public DateTimeOffset? LastSynced { get; set; }

        [Column("error_code")]
        public TransferError ErrorCode { get; set; }

        [Column("retry_reason")]
        public RetryReason RetryReason { get; set; }

        [Column("retries")]
        public int Retries { get; set; }

        [Column("next_retry")]
        public DateTimeOffset? NextRetry { get; set; }

        [Column("retry_timer_start")]
        public DateTimeOffset? RetryTimerStart { get; set; }

        [Column("completion_started")]
        public DateTimeOffset? CompletionStarted { get; set; }

        /// <summary>The client-side id of an upload in progress.</summary>
        [Column("local_id")]
        public string LocalId { get; set; }

        [Column("local_id_created")]
        public DateTimeOffset? LocalIdCreated { get; set; }

        [Column("size")]
        public long Size { get; set; }

        [Column("md5")]
        public string Md5 { get; set; }

        [Column("crc")]
        public string Crc { get; set; }

        [Column("created_date")]
        public DateTimeOffset CreatedDate { get; set; }

        [Column("modified_date")]
        public DateTimeOffset ModifiedDate { get; set; }

        /// <summary>Sets LocalPath (without trailing separator) and the parent path and name taken from it.</summary>
        public void SetPath(string path)
        {
            // A null path clears all three path columns, which leaves a cloud-only record.
            if (path == null)
            {
                LocalPath = LocalParentPath = LocalName = null;
                return;
            }

            // Parent and name are derived from the normalized form, so "a/b/" and "a/b" both give
            // parent "a" and name "b", assuming the PathEx helpers split on the separator.
            LocalPath = PathEx.NormalizePathWithoutTrailingSlash(path);
            LocalParentPath = PathEx.GetParentPath(LocalPath);
            LocalName = PathEx.GetFileName(LocalPath);
        }

        string IRecord.ParentId => null;
        string IRecord.ScheduleId => null;
        /// <summary>
        /// Cloud-only records take their name from the last part of DisplayPath.
        /// </summary>
        string IRecord.FriendlyName => LocalName ?? (DisplayPath == null ? null : PathEx.GetFileName(DisplayPath));
        string IRecord.Path => LocalPath ?? DisplayPath;
        DateTimeOffset IRecord.SortDate => StatusChanged;
        /// <summary>
        /// The transfer status depends on the retry count as well as on Status.
        /// </summary>
        TransferStatus IRecord.Status => Status.ToTransferStatus(Retries);

        string IFileSystemObject.Path => LocalPath;
        string IFileSystemObject.ParentPath => LocalParentPath;
        string IFileSystemObject.Name => LocalName;
        /// <summary>
        /// This prefers DisplayPath, whereas IRecord.Path prefers LocalPath.
        /// </summary>
        string IFileSystemObject.GetCloudPath() => DisplayPath ?? LocalPath;

        public override bool Equals([JetBrains.Annotations.CanBeNull] object obj)
        {
            // Values are compared through object.Equals on boxed values, so DateTimeOffset and
            // enum columns compare by value, and two nulls are equal.
            return obj is FilesSyncRecord other && (ReferenceEquals(this, other) || Columns.All(p => Equals(p.GetValue(this), p.GetValue(other))));
        }

        public override int GetHashCode()
        {
            // Id is among the compared columns, so equal records share a hash. An AutoIncrement Id
            // is assigned on insert, which changes the hash.
            return Id.GetHashCode();
        }

        public static bool operator ==([JetBrains.Annotations.CanBeNull] FilesSyncRecord a, [JetBrains.Annotations.CanBeNull] FilesSyncRecord b)
        {
            // When a is null the result is true only if b is null too; otherwise Equals decides.
            return a?.Equals(b) ?? ReferenceEquals(b, null);
        }

        public static bool operator !=([JetBrains.Annotations.CanBeNull] FilesSyncRecord a, [JetBrains.Annotations.CanBeNull] FilesSyncRecord b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return $"{TargetType} \"{LocalPath ?? DisplayPath}\" (id: {Id}, node: {NodeId}, status: {Status}, cloud: {CloudStatus}, transfer: {TransferType})";
        }
    }
}

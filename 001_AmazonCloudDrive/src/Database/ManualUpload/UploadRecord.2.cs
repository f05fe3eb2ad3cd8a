using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    /// <summary>
    /// Rows are built and columns discovered through UploadRecordMapper rather than sqlite-net's
    /// default reflection, so every public writable property without [Ignore] becomes a column.
    /// </summary>
    [TableMapper( typeof( UploadRecordMapper ) )]
    [Table( "uploads" )]
    public class UploadRecord : ITransferRecord, IEquatable<UploadRecord>
    {
        [AutoIncrement, Column( "id" ), PrimaryKey]
        public long Id { get; set; }

        [Column( "node_id" )]
        public string NodeId { get; set; }

        [Indexed( Name = "IX_upload_type", Order = 1, Unique = false ), Column( "type" )]
        public TargetType TargetType { get; set; }

        /// <summary>
        /// Path takes part in two indexes: a plain lookup index and the unique UIX_upload_record
        /// key together with DestinationNodeId and ScheduleId.
        /// </summary>
        [Indexed( Name = "IX_uploads_path" )]
        [Indexed( Name = "UIX_upload_record", Order = 1, Unique = true ), Column( "path" )]
        public string Path { get; set; }

        [Column( "edited_path" )]
        public string EditedPath { get; set; }

        [Column( "upload_root" )]
        public string UploadRootPath { get; set; }

        [Column( "upload_type" )]
        public UploadType UploadType { get; set; }

        [Column( "photo_library_path" )]
        public string PhotoLibraryPath { get; set; }

        [Column( "created_date" )]
        public DateTimeOffset CreatedDate { get; set; }

        [Column( "modified_date" )]
        public DateTimeOffset ModifiedDate { get; set; }

        [Column( "added" )]
        public DateTimeOffset Added { get; set; }

        [Column( "size" )]
        public long Size { get; set; }

        [Indexed( Name = "IX_uploads_status", Unique = false ), Column( "status" )]
        public TransferStatus Status { get; set; }

        [Column( "status_changed" )]
        public DateTimeOffset StatusChanged { get; set; }

        [Column( "retries" )]
        public int Retries { get; set; }

        [Column( "next_retry" )]
        public DateTimeOffset? NextRetry { get; set; }

        [Column( "retry_reason" )]
        public RetryReason RetryReason { get; set; }

        [Column( "retry_timer_start" )]
        public DateTimeOffset? RetryTimerStart { get; set; }

        [Column( "error_code" )]
        public TransferError ErrorCode { get; set; }

        /// <summary>
        /// Second part of the unique key, so one local path may be queued once per destination
        /// folder and schedule; inserting the same triple again breaks the constraint.
        /// </summary>
        [Indexed( Name = "UIX_upload_record", Order = 2, Unique = true )]
        [Column( "destination_node_id" )]
        public string DestinationNodeId { get; set; }

        [Column( "local_id" )]
        public string LocalId { get; set; }

        [Column( "parent_id" )]
        public string ParentId { get; set; }

        [Column( "local_id_created" )]
        public DateTimeOffset? LocalIdCreated { get; set; }

        DateTimeOffset IRecord.SortDate => Added;

        string IRecord.FriendlyName => PathEx.GetFileName( Path );

        /// <summary>
        /// Third part of the unique key. The default "ManualUpload" is the value IsAutoSave
        /// compares against, so rows with no schedule count as manual uploads.
        /// </summary>
        [
            Indexed( Name = "IX_uploads_schedule_id" ),
            Indexed( Name = "UIX_upload_record", Order = 3, Unique = true ),
            Column( "schedule_id" ),
            Default( "ManualUpload" )
        ]
        public string ScheduleId { get; set; }

        /// <summary>
        /// Computed with no setter, so the mapper leaves it out of the table.
        /// </summary>
        public bool IsSuspended => ( SuspendedReason != UploadSuspendedReason.None );

        [Indexed( Name = "IX_upload_suspended", Order = 1, Unique = false )]
        [Column( "suspended_reason" ), Default( 0 )]
        public UploadSuspendedReason SuspendedReason { get; set; }

        [Column( "precomputed_md5" ), CanBeNull]
        public string PrecomputedMd5 { get; set; }

        [Column( "content_type" )]    
        public ContentType ContentType { get; set; }

        [ Column( "upload_id" ) ]
        public string UploadId { get; set; }

        /// <summary>
        /// New records start as Waiting with no retries, error, retry reason or suspension.
        /// StatusChanged takes local time while Added takes TimestampHelper.UtcNow().
        /// </summary>
        public UploadRecord()
        {
            Retries = 0;
            Status = TransferStatus.Waiting;
            StatusChanged = DateTimeOffset.Now;
            ErrorCode = TransferError.None;
            Size = 0;
            Added = TimestampHelper.UtcNow();
            // LocalId is left null on purpose so a new local id is created later.
            LocalId = null; // null to force creation
            UploadType = UploadType.Normal;
            PhotoLibraryPath = null;
            EditedPath = null;
            RetryReason = RetryReason.None;
            SuspendedReason = UploadSuspendedReason.None;
            PrecomputedMd5 = null;
        }
        
        /// <summary>
        /// Two records are equal only when they have the same runtime type and Id, Path,
        /// DestinationNodeId and ScheduleId all match.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "If obj isn't a CHE we'll get a cast error." )]
        public override bool Equals( [CanBeNull] object obj )
        {
            if( obj == null )
            {
                return false;
            }

            if( GetType() != obj.GetType() )
            {
                return false;
            }

            return ( this == obj ) || Equals( ( UploadRecord )obj );
        }

        public bool Equals( [CanBeNull] UploadRecord other )
        {
            if( other == null )
            {
                return false;
            }

            if( ReferenceEquals( this, other ) )
            {
                return true;
            }

            // Id is part of equality, so a record that is not yet saved (Id 0) does not equal the
            // stored copy of the same file after insert assigns its Id.
            return ( Equals( Id, other.Id ) ) && Equals( Path, other.Path ) && Equals( DestinationNodeId, other.DestinationNodeId )
                && Equals( ScheduleId, other.ScheduleId );
        }

        /// <summary>
        /// This overload compares the fields an auto-save record shares with this one and ignores
        /// Id. A null argument throws here, while the UploadRecord overload returns false for null.
        /// </summary>
        public bool Equals( [NotNull] IAutoSaveRecord other )
        {
            if( other == null )
            {
                throw new ArgumentNullException( "other", "[NullGuard] other is null." );
            }

            // Status, ErrorCode and RetryReason are compared too, so the same file at a different
            // transfer state is not equal.
            return Equals( ParentId, other.ParentId ) && Equals( Size, other.Size ) && Equals( ScheduleId, other.ScheduleId ) && Equals( NodeId, other.NodeId )
                && Equals( Path, other.Path ) && Equals( Status, other.Status ) && Equals( ErrorCode, other.ErrorCode ) && Equals( TargetType, other.TargetType )
                && Equals( RetryReason, other.RetryReason );
        }

        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "If obj isn't a CHE we'll get a cast error." )]
        public override int GetHashCode()
        {
            // The hash uses only Path, DestinationNodeId and ScheduleId, the same columns as the
            // unique key, so records equal by Equals always share a hash.
            unchecked
            {
                var result = ( Path != null ) ? Path.GetHashCode() : 0;
                // Because ?? binds looser than ^, a null DestinationNodeId makes the whole
                // expression 0 and drops the Path part.
                result = ( result * 397 ) ^ DestinationNodeId?.GetHashCode() ?? 0;
                result = ( result * 397 ) ^ ScheduleId?.GetHashCode() ?? 0;
                return result;
            }
        }
        
        public override string ToString()
        {
            return $"[Path: {Path} | Destination:{DestinationNodeId} | ScheduleId:{ScheduleId} | Status:{Status}]"
                ?? throw new InvalidOperationException( "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecord::ToString()' is null." );
        }

        /// <summary>
        /// Supplies sqlite-net with instances and columns for UploadRecord; the type t passed in is
        /// used as its own schema.
        /// </summary>
        public class UploadRecordMapper : ITableMapper
        {
            private static readonly Action<PropertyInfo, object, object> _setValue = ( prop, obj, val ) => { prop.SetValue( obj, val, null ); };

            private static readonly Func<PropertyInfo, object, object> _getValue = ( prop, obj ) => prop.GetValue( obj, null );

            public object CreateInstance( Type t )
            {
                if( t == null )
                {
                    throw new ArgumentNullException( "t", "[NullGuard] t is null." );
                }

                return new UploadRecord()
                    ?? throw new InvalidOperationException( "[NullGuard] Return value of method 'System.Object Amazon.CloudDrive.Database.ManualUpload.UploadRecord/UploadRecordMapper::CreateInstance(System.Type)' is null." );
            }

            public List<TableMapping.Column> GetColumns( Type t, CreateFlags createFlags = CreateFlags.None )
            {
                if( t == null )
                {
                    throw new ArgumentNullException( "t", "[NullGuard] t is null." );
                }

                var schema = GetSchema( t );

                // BindingFlags.SetProperty does not filter GetProperties, which is why CanWrite is
                // checked below to leave out computed properties.
                var props = schema.GetProperties( BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty );

                var cols = new List<TableMapping.Column>();

                foreach( var p in props )
                {
                    var ignore = p.GetCustomAttributes( typeof( IgnoreAttribute ), true ).Length != 0;
                    if( p.CanWrite && !ignore )
                    {
                        // CreateFlags.None is passed for every column no matter which createFlags
                        // the caller gives.
                        cols.Add( new TableMapping.Column( p, _setValue, _getValue, CreateFlags.None ) );
                    }
                }

                return cols
                    ?? throw new InvalidOperationException(
                        "[NullGuard] Return value of method 'System.Collections.Generic.List`1<SQLite.TableMapping/Column> Amazon.CloudDrive.Database.ManualUpload.UploadRecord/UploadRecordMapper::GetColumns(System.Type,SQLite.CreateFlags)' is null." );
            }

            public Type GetSchema( Type t )
            {
                if( t == null )
                {
                    throw new ArgumentNullException( "t", "[NullGuard] t is null." );
                }

                return t
                    ?? throw new InvalidOperationException( "[NullGuard] Return value of method 'System.Type Amazon.CloudDrive.Database.ManualUpload.UploadRecord/UploadRecordMapper::GetSchema(System.Type)' is null." );
            }
        }
    }
}

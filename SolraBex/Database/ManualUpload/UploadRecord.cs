/*
 * Maps local upload state to SQLite tables through custom table mappers. AutoSaveRecord stores one
 * backed-up file or folder per row as a schedule path plus a relative path, and it rebuilds the
 * full Path and ParentPath whenever either part changes. Its constructor derives that split from
 * an UploadRecord, which is one queued upload in the uploads table, unique per path, destination
 * and schedule. Each nested mapper creates instances with the parameterless constructor and turns
 * every writable public property without [Ignore] into a column, so computed properties stay out
 * of the schema. OrderByClause pairs a column name with a sort order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SQLite;
using TargetType = Amazon.CloudDrive.Services.TargetType;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.Database.ManualUpload {
	/// <summary>
	/// The unique index UIX_autosave_record spans SchedulePath, RelativePath and ScheduleId, so a
	/// file can have only one row per schedule; the same relative path under another schedule gets
	/// its own row.
	/// </summary>
	[Table("backup")]
	[TableMapper(typeof(AutoSaveRecordMapper))]
	public class AutoSaveRecord : IAutoSaveRecord {
		/// <summary>
		/// Backing fields let the setters normalize their input and refresh the derived Path and
		/// ParentPath.
		/// </summary>
		private string _schedulePath;
		private string _relativePath;
		private string _relativeParentPath;

		[Column("id"), PrimaryKey, AutoIncrement]
		public long Id { get; set; }

		[Column("schedule_path")]
		[Indexed(Name = "UIX_autosave_record", Order = 1, Unique = true)]
		public string SchedulePath {
			get { return _schedulePath; }
			set {
				// Null or empty values are stored as given, and anything else is normalized
				// without a trailing slash. Every setter recomputes, so the derived paths end up
				// right whatever order SQLite fills the columns in.
				_schedulePath = string.IsNullOrEmpty(value) ? value : PathEx.NormalizePathWithoutTrailingSlash(value);
				RecomputePaths();
			}
		}

		[Column("relative_path")]
		[Indexed(Name = "UIX_autosave_record", Order = 2, Unique = true)]
		public string RelativePath {
			get { return _relativePath; }
			set {
				// Normalized the same way as SchedulePath. An empty relative path stands for the
				// schedule root itself, which is what GetRelativePath returns for it.
				_relativePath = string.IsNullOrEmpty(value) ? value : PathEx.NormalizePathWithoutTrailingSlash(value);
				RecomputePaths();
			}
		}

		/// <summary>
		/// Derived and not stored: [Ignore] keeps it out of the table even though the mapper sees
		/// its private setter as writable.
		/// </summary>
		[Ignore]
		public string Path { get; private set; }

		[Ignore]
		public string ParentPath { get; private set; }

		/// <summary>
		/// Example: SchedulePath C:\Photos and RelativePath 2020\a.jpg give Path
		/// C:\Photos\2020\a.jpg, and an empty RelativePath gives C:\Photos itself. While either
		/// part is null, Path falls back to SchedulePath, which may itself be null. ParentPath is
		/// built the same way from RelativeParentPath.
		/// </summary>
		private void RecomputePaths() {
			var schedulePath = SchedulePath;
			Path = schedulePath != null && RelativePath != null ? System.IO.Path.Combine(schedulePath, RelativePath) : schedulePath;
			ParentPath = schedulePath != null && RelativeParentPath != null ? System.IO.Path.Combine(schedulePath, RelativeParentPath) : schedulePath;
		}

		[Column("node_id")] public string NodeId { get; set; }
		[Column("local_name")] public string FriendlyName { get; set; }
		[Column("cloud_name")] public string CloudName { get; set; }

		/// <summary>
		/// A null name throws before either branch. Folders keep their local name: for them the
		/// name is only checked against FriendlyName through Assume, and CloudName is left
		/// untouched. Any other target type takes the new name.
		/// </summary>
		public void SetCloudName(string name) {
			if (name == null) throw new ArgumentNullException(nameof(name));
			if (TargetType == TargetType.Folder) {
				Assume.AreEqual(FriendlyName, name, "folder cloud name");
				return;
			}
			CloudName = name;
		}

		[Column("relative_parent_path"), Indexed(Name = "IX_relative_parent_path")]
		public string RelativeParentPath {
			get { return _relativeParentPath; }
			set {
				// Stored as given, without the normalization that the other two path setters
				// apply, and then the derived paths are refreshed.
				_relativeParentPath = value;
				RecomputePaths();
			}
		}

		/// <summary>
		/// String column for SystemFileIdentifier. Reading gives its ToString form or null. Writing
		/// parses the text, and when parsing fails the identifier already held is kept. Because
		/// SystemFileIdentifier has a private setter, this column and the constructor are the only
		/// places that set it.
		/// </summary>
		[Column("file_id")]
		public string FileId {
			get { return SystemFileIdentifier?.ToString(); }
			set {
				if (SystemFileIdentifier.TryParse(value, out var fileIdentifier))
					SystemFileIdentifier = fileIdentifier;
			}
		}

		[CanBeNull, Ignore]
		public SystemFileIdentifier SystemFileIdentifier { get; private set; }

		[Column("modified_date")] public DateTimeOffset ModifiedDate { get; set; }
		[Column("size")] public long Size { get; set; }
		[Column("status")] public TransferStatus Status { get; set; }
		[Column("status_changed")] public DateTimeOffset StatusChanged { get; set; }
		/// <summary>
		/// Explicit interface member, so the mapper never sees it. Sorting uses the time of the
		/// last status change.
		/// </summary>
		DateTimeOffset IRecord.SortDate => StatusChanged;
		[Column("error_code")] public TransferError ErrorCode { get; set; }
		[Column("target_type")] public TargetType TargetType { get; set; }
		[Column("version")] public int Version { get; set; }

		/// <summary>
		/// The JSON text is kept as stored, and a parsed copy backs ParentId.
		/// </summary>
		private string _nodeParentsJson;
		private string[] _nodeParentsArr;

		/// <summary>
		/// Holds a JSON array of parent node ids. Setting it parses the text at once, so malformed
		/// JSON throws from JsonConvert during assignment, and null or empty clears the parsed
		/// array. Example: ["p1","p2"] makes ParentId p1.
		/// </summary>
		[Column("node_parents")]
		public string NodeParents {
			get { return _nodeParentsJson; }
			set {
				_nodeParentsJson = value;
				if (!string.IsNullOrEmpty(_nodeParentsJson))
					_nodeParentsArr = JsonConvert.DeserializeObject<string[]>(_nodeParentsJson);
				else
					_nodeParentsArr = null;
			}
		}

		/// <summary>
		/// Null when no parents are stored or when the array is empty.
		/// </summary>
		public string ParentId => _nodeParentsArr?.FirstOrDefault();

		// Content version to determine a re-upload
		[Column("content_version")] public int ContentVersion { get; set; }

		// Backup
		[Column("schedule_id"), Indexed(Name = "UIX_autosave_record", Order = 3, Unique = true), Indexed(Name = "IX_backup_schedule_id")] public string ScheduleId { get; set; }
		[Column("retry_reason")] public RetryReason RetryReason { get; set; }
		[Obsolete("DO NOT USE THIS: This was only being used to check if backup went missing from the file-system to delete them - Now done by Backup's Enumeration Service")]
		[Column("last_scan_time")] public DateTimeOffset LastScanTime { get; set; }

		/// <summary>
		/// AutoSaveRecordMapper.CreateInstance calls this to build the records it reads from the
		/// table. It leaves every path and the file identifier null until columns are assigned.
		/// </summary>
		[Obsolete("This only exists for the database to populate it and no one should be calling the default constructor")]
		public AutoSaveRecord() {
			// default constructor is purely for sqlite to populate, please don't call this yourself :)
		}

		/// <summary>
		/// Splits the upload's full path into schedule and relative parts, then copies dates,
		/// status, size, error, target type, schedule and retry reason. RelativeParentPath is set
		/// after RelativePath because it is computed from it. Both names start as the file name of
		/// the upload's path. Node id, parents, version and content version are not set here.
		/// </summary>
		public AutoSaveRecord(UploadRecord record, string schedulePath, SystemFileIdentifier systemFileIdentifier) {
			if (record == null) throw new ArgumentNullException(nameof(record));
			if (schedulePath == null) throw new ArgumentNullException(nameof(schedulePath));
			if (systemFileIdentifier == null) throw new ArgumentNullException(nameof(systemFileIdentifier));

			SchedulePath = schedulePath;
			RelativePath = GetRelativePath(record, schedulePath);
			RelativeParentPath = PathEx.GetParentPath(RelativePath);
			ModifiedDate = record.ModifiedDate;
			Status = record.Status;
			Size = record.Size;
			StatusChanged = record.StatusChanged;
			ErrorCode = record.ErrorCode;
			TargetType = record.TargetType;
			FriendlyName = record.Path.GetFileName();
			CloudName = record.Path.GetFileName();
			ScheduleId = record.ScheduleId;
			RetryReason = record.RetryReason;
			SystemFileIdentifier = systemFileIdentifier;
		}

		/// <summary>
		/// Example: schedule C:\Photos and record path C:\Photos\2020\a.jpg give 2020\a.jpg,
		/// because the schedule path with a trailing slash is removed. A record path equal to the
		/// schedule path gives an empty string.
		/// </summary>
		private static string GetRelativePath(UploadRecord record, string schedulePath) {
			if (record.Path == schedulePath)
				return string.Empty;
			return record.Path.Replace(schedulePath.NormalizePathWithTrailingSlash(), string.Empty);
		}

		/// <summary>
		/// Builds AutoSaveRecord instances for SQLite and decides which properties become columns.
		/// </summary>
		public class AutoSaveRecordMapper : ITableMapper {
			/// <summary>
			/// Reflection delegates, shared by every column, that read and write values through the
			/// property accessors. As a result, loaded values pass through the setters that
			/// normalize paths and parse JSON and file ids.
			/// </summary>
			private static readonly Action<PropertyInfo, object, object> SetValue = (prop, obj, val) => prop.SetValue(obj, val, null);
			private static readonly Func<PropertyInfo, object, object> GetValue = (prop, obj) => prop.GetValue(obj, null);

			/// <summary>
			/// After rejecting a null t, it returns an AutoSaveRecord whatever type t names.
			/// </summary>
			public object CreateInstance(Type t) {
				if (t == null) throw new ArgumentNullException(nameof(t));
				return new AutoSaveRecord();
			}

			/// <summary>
			/// Keeps public instance properties that are writable and have no [Ignore]. Path,
			/// ParentPath and SystemFileIdentifier have private setters, so CanWrite alone would
			/// keep them; [Ignore] removes them. ParentId has no setter and SortDate is an explicit
			/// interface member, so neither appears. Each column gets flag value 0.
			/// </summary>
			public List<TableMapping.Column> GetColumns(Type t, CreateFlags createFlags = CreateFlags.None) {
				if (t == null) throw new ArgumentNullException(nameof(t));
				var schema = GetSchema(t);
				const BindingFlags propertyFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;
				var props = schema.GetProperties(propertyFlags);
				var cols = new List<TableMapping.Column>();
				foreach (var prop in props) {
					var ignore = prop.GetCustomAttributes(typeof(IgnoreAttribute), true).Length != 0;
					if (prop.CanWrite && !ignore)
						cols.Add(new TableMapping.Column(prop, SetValue, GetValue, 0));
				}
				return cols;
			}

			/// <summary>
			/// Identity mapping: the schema type is the requested type.
			/// </summary>
			public Type GetSchema(Type t) {
				if (t == null) throw new ArgumentNullException(nameof(t));
				return t;
			}
		}
	}

	/// <summary>
	/// Immutable pair of a column name and a sort direction. The constructor rejects a null column
	/// name, but the struct's default value still has a null ColumnName.
	/// </summary>
	public struct OrderByClause {
		public string ColumnName { get; }
		public Order Order { get; }

		public OrderByClause(string columName, Order order) {
			if (columName == null) throw new ArgumentNullException(nameof(columName));
			ColumnName = columName;
			Order = order;
		}
	}

    /// <summary>
    /// The unique index UIX_upload_record spans Path, DestinationNodeId and ScheduleId, so one
    /// local file may be queued once per destination and schedule.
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
        /// Rows inserted without a schedule get the database default ManualUpload. The id belongs
        /// to both an ordinary index and the unique upload index.
        /// </summary>
        [
            Indexed( Name = "IX_uploads_schedule_id" ),
            Indexed( Name = "UIX_upload_record", Order = 3, Unique = true ),
            Column( "schedule_id" ),
            Default( "ManualUpload" )
        ]
        public string ScheduleId { get; set; }

        /// <summary>
        /// Any reason other than None counts as suspended. Having no setter keeps this property out
        /// of the mapped columns.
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
        /// A new record starts as Waiting, with no error, no retries, size 0 and no suspension.
        /// UploadRecordMapper also calls this constructor for rows it reads, and the stored column
        /// values then replace these defaults.
        /// </summary>
        public UploadRecord()
        {
            Retries = 0;
            Status = TransferStatus.Waiting;
            StatusChanged = DateTimeOffset.Now;
            ErrorCode = TransferError.None;
            Size = 0;
            Added = TimestampHelper.UtcNow();
            LocalId = null; // null to force creation
            UploadType = UploadType.Normal;
            PhotoLibraryPath = null;
            EditedPath = null;
            RetryReason = RetryReason.None;
            SuspendedReason = UploadSuspendedReason.None;
            PrecomputedMd5 = null;
        }
        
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

        /// <summary>
        /// Equality needs the same Id as well as the three fields of the unique index. Example: two
        /// records not yet inserted both have Id 0, so they compare on path, destination and
        /// schedule alone.
        /// </summary>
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

            return ( Equals( Id, other.Id ) ) && Equals( Path, other.Path ) && Equals( DestinationNodeId, other.DestinationNodeId )
                && Equals( ScheduleId, other.ScheduleId );
        }

        /// <summary>
        /// Compares against a backup record field by field: parent, size, schedule, node, path,
        /// status, error, target type and retry reason. Unlike the other overloads, it throws on
        /// null instead of returning false.
        /// </summary>
        public bool Equals( [NotNull] IAutoSaveRecord other )
        {
            if( other == null )
            {
                throw new ArgumentNullException( "other", "[NullGuard] other is null." );
            }

            return Equals( ParentId, other.ParentId ) && Equals( Size, other.Size ) && Equals( ScheduleId, other.ScheduleId ) && Equals( NodeId, other.NodeId )
                && Equals( Path, other.Path ) && Equals( Status, other.Status ) && Equals( ErrorCode, other.ErrorCode ) && Equals( TargetType, other.TargetType )
                && Equals( RetryReason, other.RetryReason );
        }

        [SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "If obj isn't a CHE we'll get a cast error." )]
        public override int GetHashCode()
        {
            unchecked
            {
                var result = ( Path != null ) ? Path.GetHashCode() : 0;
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
        /// Follows the same scheme as AutoSaveRecordMapper. CreateInstance returns a new
        /// UploadRecord, so the constructor defaults apply before column values are set. GetColumns
        /// keeps writable public instance properties without [Ignore]. IsSuspended has no setter
        /// and the IRecord members are explicit, so none of them become columns.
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

                var props = schema.GetProperties( BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty );

                var cols = new List<TableMapping.Column>();

                foreach( var p in props )
                {
                    var ignore = p.GetCustomAttributes( typeof( IgnoreAttribute ), true ).Length != 0;
                    if( p.CanWrite && !ignore )
                    {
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

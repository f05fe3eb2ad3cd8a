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

namespace Amazon.CloudDrive.Database.ManualUpload {
	/// <summary>
	/// Rows are built through AutoSaveRecordMapper so sqlite uses the parameterless constructor and
	/// maps only writable, non-ignored public properties.
	/// </summary>
	[Table("backup")]
	[TableMapper(typeof(AutoSaveRecordMapper))]
	public class AutoSaveRecord : IAutoSaveRecord {
		private string _schedulePath;
		private string _relativePath;
		private string _relativeParentPath;

		[Column("id"), PrimaryKey, AutoIncrement]
		public long Id { get; set; }

		/// <summary>
		/// Schedule path, relative path and schedule id together form the unique key of a row.
		/// </summary>
		[Column("schedule_path")]
		[Indexed(Name = "UIX_autosave_record", Order = 1, Unique = true)]
		public string SchedulePath {
			get { return _schedulePath; }
			set {
				// Null and empty values are stored as given; anything else is normalized without a
				// trailing slash so equal paths match in the unique index.
				_schedulePath = string.IsNullOrEmpty(value) ? value : PathEx.NormalizePathWithoutTrailingSlash(value);
				RecomputePaths();
			}
		}

		[Column("relative_path")]
		[Indexed(Name = "UIX_autosave_record", Order = 2, Unique = true)]
		public string RelativePath {
			get { return _relativePath; }
			set {
				_relativePath = string.IsNullOrEmpty(value) ? value : PathEx.NormalizePathWithoutTrailingSlash(value);
				RecomputePaths();
			}
		}

		[Ignore]
		public string Path { get; private set; }

		[Ignore]
		public string ParentPath { get; private set; }

		/// <summary>
		/// Runs after every setter, so it must tolerate properties not yet set while sqlite fills a
		/// row in any order. A null relative path maps to the schedule path itself.
		/// </summary>
		private void RecomputePaths() {
			var schedulePath = SchedulePath;
			Path = RelativePath != null ? System.IO.Path.Combine(schedulePath, RelativePath) : schedulePath;
			ParentPath = RelativeParentPath != null ? System.IO.Path.Combine(schedulePath, RelativeParentPath) : schedulePath;
		}

		[Column("node_id")] public string NodeId { get; set; }
		[Column("local_name")] public string FriendlyName { get; set; }
		[Column("cloud_name")] public string CloudName { get; set; }

		public void SetCloudName(string name) {
			if (name == null) throw new ArgumentNullException(nameof(name));
			// Folders keep their local name in the cloud; a differing name is only asserted, not
			// stored.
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
				_relativeParentPath = value;
				RecomputePaths();
			}
		}

		[Column("file_id")]
		public string FileId {
			get { return SystemFileIdentifier?.ToString(); }
			// A value that does not parse leaves the previous identifier in place rather than
			// clearing it.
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
		DateTimeOffset IRecord.SortDate => StatusChanged;
		[Column("error_code")] public TransferError ErrorCode { get; set; }
		[Column("target_type")] public TargetType TargetType { get; set; }
		[Column("version")] public int Version { get; set; }

		private string _nodeParentsJson;
		private string[] _nodeParentsArr;

		[Column("node_parents")]
		public string NodeParents {
			get { return _nodeParentsJson; }
			// The JSON array is parsed once on set, so ParentId reads the first entry without
			// parsing again; null or empty clears it.
			set {
				_nodeParentsJson = value;
				if (!string.IsNullOrEmpty(_nodeParentsJson))
					_nodeParentsArr = JsonConvert.DeserializeObject<string[]>(_nodeParentsJson);
				else
					_nodeParentsArr = null;
			}
		}

		/// <summary>
		/// First entry of the node parents array, or null when none are stored.
		/// </summary>
		public string ParentId => _nodeParentsArr?.FirstOrDefault();

		// Content version to determine a re-upload
		[Column("content_version")] public int ContentVersion { get; set; }

		// Backup
		[Column("schedule_id"), Indexed(Name = "UIX_autosave_record", Order = 3, Unique = true), Indexed(Name = "IX_backup_schedule_id")] public string ScheduleId { get; set; }
		[Column("retry_reason")] public RetryReason RetryReason { get; set; }
		[Obsolete("DO NOT USE THIS: This was only being used to check if backup went missing from the file-system to delete them - Now done by Backup's Enumeration Service")]
		[Column("last_scan_time")] public DateTimeOffset LastScanTime { get; set; }

		[Obsolete("This only exists for the database to populate it and no one should be calling the default constructor")]
		public AutoSaveRecord() {
			// default constructor is purely for sqlite to populate, please don't call this yourself :)
		}

		public AutoSaveRecord(UploadRecord record, string schedulePath, SystemFileIdentifier systemFileIdentifier) {
			if (record == null) throw new ArgumentNullException(nameof(record));
			if (schedulePath == null) throw new ArgumentNullException(nameof(schedulePath));
			if (systemFileIdentifier == null) throw new ArgumentNullException(nameof(systemFileIdentifier));

			SchedulePath = schedulePath;
			// Must follow SchedulePath: the relative path is the record path with the schedule
			// path plus trailing slash removed, so "/a/b/c.jpg" under "/a" gives "b/c.jpg". The
			// schedule folder itself gives an empty string.
			RelativePath = GetRelativePath(record, schedulePath);
			// Derived from the relative path, so it has to be set after RelativePath.
			RelativeParentPath = RelativePath.GetParentPath();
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

		private static string GetRelativePath(UploadRecord record, string schedulePath) {
			// Exact match means the record is the schedule root, whose relative path is empty.
			if (record.Path == schedulePath)
				return string.Empty;
			return record.Path.Replace(schedulePath.NormalizePathWithTrailingSlash(), string.Empty);
		}

		public class AutoSaveRecordMapper : ITableMapper {
			private static readonly Action<PropertyInfo, object, object> SetValue = (prop, obj, val) => prop.SetValue(obj, val, null);
			private static readonly Func<PropertyInfo, object, object> GetValue = (prop, obj) => prop.GetValue(obj, null);

			public object CreateInstance(Type t) {
				if (t == null) throw new ArgumentNullException(nameof(t));
				return new AutoSaveRecord();
			}

			public List<TableMapping.Column> GetColumns(Type t, CreateFlags createFlags = CreateFlags.None) {
				if (t == null) throw new ArgumentNullException(nameof(t));
				var schema = GetSchema(t);
				const BindingFlags propertyFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;
				var props = schema.GetProperties(propertyFlags);
				var cols = new List<TableMapping.Column>();
				foreach (var prop in props) {
					// Ignored properties such as Path and ParentPath are left out so they never
					// become columns; read-only ones are skipped too.
					var ignore = prop.GetCustomAttributes(typeof(IgnoreAttribute), true).Length != 0;
					if (prop.CanWrite && !ignore)
						cols.Add(new TableMapping.Column(prop, SetValue, GetValue, 0));
				}
				return cols;
			}

			public Type GetSchema(Type t) {
				if (t == null) throw new ArgumentNullException(nameof(t));
				return t;
			}
		}
	}

	/// <summary>
	/// Column name is required; sort direction is carried as given.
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
}

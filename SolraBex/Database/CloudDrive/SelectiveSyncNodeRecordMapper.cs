/*
 * Variant of NodeRecordMapper whose rows carry a selection flag and a parent id and are read into
 * SelectiveSyncNode objects. It swaps in a record schema with the two extra columns and uses
 * SelectiveSyncNode's properties for name lookup. That lets the inherited AddColumn map the new
 * columns by reflection.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using SQLite;
using System;
using System.Reflection;

namespace Amazon.CloudDrive.Database.CloudDrive
{
	public class SelectiveSyncNodeRecordMapper : NodeRecordMapper
	{
		/// <summary>
		/// Hides the base field of the same name. Only the GetObjectProperties override below reads
		/// it, and AddColumn reaches it through that virtual call.
		/// </summary>
		private static readonly PropertyInfo[] ObjProps = typeof(SelectiveSyncNode).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

		public class SelectiveSyncNodeRecord : NodeRecordMapper.NodeRecord
		{
			/// <summary>
			/// IsSelected and ParentNodeId have no case in AddColumn. They must match
			/// SelectiveSyncNode properties by name, or GetColumns throws.
			/// </summary>
			[Column("selected")]
			public bool IsSelected { get; set; }

			[Column("node_parent_id")]
			public string ParentNodeId { get; set; }
		}

		[CanBeNull]
		protected override PropertyInfo[] GetObjectProperties()
		{
			return ObjProps;
		}

		[NotNull]
		public override object CreateInstance([NotNull]Type t)
		{
			if (t == null)
			{
				throw new ArgumentNullException(nameof(t), "[NullGuard] " + nameof(t) + " is null.");
			}

			var ret = new SelectiveSyncNode()
			{
				ClientProperties = new ClientProperties(),
				ContentProperties = new ContentProperties()
			};

			if (ret == null)
			{
				throw new InvalidOperationException("[NullGuard] Return value of method 'System.Object Amazon.CloudDrive.Database.CloudDrive.SelectiveSyncNodeRecordMapper::CreateInstance(System.Type)' is null.");
			}

			return ret;
		}

		[NotNull]
		public override Type GetSchema([NotNull]Type t)
		{
			if (t == null)
			{
				throw new ArgumentNullException(nameof(t), "[NullGuard] " + nameof(t) + " is null.");
			}

			if (typeof(SelectiveSyncNodeRecord) == null)
			{
				throw new InvalidOperationException("[NullGuard] Return value of method 'System.Type Amazon.CloudDrive.Database.CloudDrive.SelectiveSyncNodeRecordMapper::GetSchema(System.Type)' is null.");
			}

			return typeof(SelectiveSyncNodeRecord);
		}
	}
}

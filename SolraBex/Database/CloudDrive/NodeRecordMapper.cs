/*
 * Maps rows of the "nodes" SQLite table onto Node objects. GetColumns takes the schema from
 * GetSchema, which is the NodeRecord class, walks its writable public properties that lack
 * [Ignore], and has AddColumn build a getter and setter for each one against a Node. Most columns
 * map by name to a Node property found through GetObjectProperties. A fixed set of columns instead
 * reads or writes nested objects on Node, or stores lists as JSON text that is parsed lazily.
 * CreateInstance supplies the Node those setters fill.
 */
namespace Amazon.CloudDrive.Database.CloudDrive
{
	using Amazon.CloudDrive.Infrastructure.Json;
	using Amazon.CloudDrive.Services.CloudDrive.Model;
	using JetBrains.Annotations;
	using Newtonsoft.Json;
	using SQLite;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Reflection;
	using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

	public class NodeRecordMapper : ITableMapper
	{
		/// <summary>
		/// Public instance properties of Node, read once per process. AddColumn matches a column
		/// without a special mapping to one of these by name.
		/// </summary>
		private static readonly PropertyInfo[] ObjProps = typeof(Node).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

		/// <summary>
		/// Schema-only type: its attributes define the table and column names. Rows are read into a
		/// Node, not into this class.
		/// </summary>
		[Table("nodes")]
		[ExcludeFromCodeCoverage]
		public class NodeRecord
		{
			/// <summary>
			/// NodeId, Name and Status carry the same index name, so sqlite-net groups them into
			/// one composite index.
			/// </summary>
			[PrimaryKey, Column("id"), Indexed(Name = "ix_node_by_name_and_parent")]
			public string NodeId { get; set; }

			[Column("name"), Indexed(Name = "ix_node_by_name_and_parent")]
			public string Name { get; set; }

			[Column("kind")]
			public virtual string Kind { get; set; }

			/// <summary>
			/// Holds the parents list as JSON text through the custom accessors in AddColumn.
			/// Labels and ChildAssetTypeInfo below are stored the same way.
			/// </summary>
			[Column("parents")]
			public virtual string Parents { get; set; }

			[Column("labels")]
			public virtual string Labels { get; set; }

			[Column("childAssetTypeInfo")]
			public virtual string ChildAssetTypeInfo { get; set; }

			[Column("assetType")]
			public virtual string AssetType { get; set; }

			[Column("createdDate")]
			public DateTimeOffset CreatedDate { get; set; }

			[Column("modifiedDate")]
			public DateTimeOffset ModifiedDate { get; set; }

			[Column("isRoot")]
			public bool IsRoot { get; set; }

			[Column("isShared")]
			public bool IsShared { get; set; }

			[Column("restricted")]
			public bool Restricted { get; set; }

			[Column("createdBy")]
			public string CreatedBy { get; set; }

			[Column("description")]
			public string Description { get; set; }

			[Column("eTagResponse")]
			public string ETagResponse { get; set; }

			[Column("status"), Indexed(Name = "ix_node_by_name_and_parent")]
			public string Status { get; set; }

			[Column("purge_reason")]
			public string PurgeReason { get; set; }

			[Column("protectedFolder")]
			public bool ProtectedFolder { get; set; }

			[Column("version")]
			public int Version { get; set; }

			/// <summary>
			/// The content_* columns are flattened from Node.ContentProperties by AddColumn.
			/// ContentVersion goes to ContentProperties.Version, not to the Version column above.
			/// </summary>
			[Column("content_date")]
			public DateTimeOffset? ContentDate { get; set; }

			[Column("content_type")]
			public string ContentType { get; set; }

			[Column("content_extension")]
			public string ContentExtension { get; set; }

			[Column("content_md5"), Indexed(Name = "IX_md5")]
			public string ContentMd5 { get; set; }

			[Column("content_size")]
			public long ContentSize { get; set; }

			[Column("content_version")]
			public int ContentVersion { get; set; }

			[Column("client_dateCreated")]
			public DateTimeOffset? ClientDateCreated { get; set; }

			[Column("client_dateUpdated")]
			public DateTimeOffset? ClientDateUpdated { get; set; }

			[Column("hidden")]
			public bool Hidden { get; set; }
		}

		/// <summary>
		/// Serializes a list for a JSON-text column. Null returns null, so the column stores NULL
		/// rather than the text "null". For example, a list holding "a" and "b" becomes ["a","b"].
		/// </summary>
		private string ResolveToJson([CanBeNull] object val)
		{
			if (val != null)
			{
				return JsonConvert.SerializeObject(val);
			}

			return null;
		}

		/// <summary>
		/// Wraps deserialization in a Lazy so parsing happens only when the value is first read. A
		/// non-string value throws ArgumentException at once. Null yields a Lazy whose value is
		/// default(T), which is null for the list types used here.
		/// </summary>
		private Lazy<T> ResolveFromJson<T>([CanBeNull] object val)
		{
			if (val != null)
			{
				if (!(val is string))
				{
					throw new ArgumentException($"{nameof(val)} is of type {val.GetType().Name} and it must be a {nameof(String)}");
				}
			}

			if (val != null)
			{
				return new Lazy<T>(() => JsonConvert.DeserializeObject<T>((string)val));
			}
			else
			{
				return new Lazy<T>(() => default(T));
			}
		}

		/// <summary>
		/// Runs a read accessor after checking that obj is a T. A null argument throws
		/// ArgumentNullException, and an object of another type throws a plain Exception naming
		/// both types.
		/// </summary>
		[CanBeNull]
		public static object GetPropertyValue<T>([NotNull] object obj, [NotNull] Func<T, object> exec)
			where T : class
		{
			if (obj == null)
			{
				throw new ArgumentNullException(nameof(obj), "[NullGuard] " + nameof(obj) + " is null.");
			}

			if (exec == null)
			{
				throw new ArgumentNullException(nameof(exec), "[NullGuard] " + nameof(exec) + " is null.");
			}

			if (!(obj is T tObj))
			{
				throw new Exception("The expected type is " + typeof(T).Name + ", but it was " + obj.GetType().Name + ".");
			}

			return exec(tObj);
		}

		/// <summary>
		/// Write counterpart of GetPropertyValue with the same argument checks. It also rejects
		/// null when TVal is a non-nullable value type, so a NULL cell cannot reach a long or bool
		/// setter. DateTimeOffset? accepts null.
		/// </summary>
		public static void SetPropertyValue<T, TVal>([NotNull] object obj, [CanBeNull] object value, [NotNull] Action<T, TVal> exec)
			where T : class
		{
			if (obj == null)
			{
				throw new ArgumentNullException(nameof(obj), "[NullGuard] " + nameof(obj) + " is null.");
			}

			if (exec == null)
			{
				throw new ArgumentNullException(nameof(exec), "[NullGuard] " + nameof(exec) + " is null.");
			}

			if (!(obj is T tObj))
			{
				throw new Exception("The expected type is " + typeof(T).Name + ", but it was " + obj.GetType().Name + ".");
			}

			var valType = typeof(TVal);
			if (valType.IsValueType)
			{
				if (!(valType.IsGenericType && valType.GetGenericTypeDefinition() == typeof(Nullable<>)))
				{
					if (value == null)
					{
						throw new ArgumentNullException($"Type {valType.Name} cannot be null");
					}
				}
			}

			// Unboxing needs the boxed value to be exactly TVal, or null for a nullable TVal. A
			// boxed int passed where TVal is long throws InvalidCastException.
			var tVal = (TVal)value;
			exec(tObj, tVal);
		}

		protected virtual PropertyInfo[] GetObjectProperties()
		{
			return ObjProps;
		}

		/// <summary>
		/// Builds the accessor pair for one schema property and appends it to cols. Special names
		/// get hand-written accessors against Node, and every other name is matched against
		/// GetObjectProperties and uses reflection. Returns false without adding anything when
		/// neither applies.
		/// </summary>
		protected virtual bool AddColumn(List<TableMapping.Column> cols, PropertyInfo p, CreateFlags createFlags)
		{
			Action<PropertyInfo, object, object> setAct = null;
			Func<PropertyInfo, object, object> getAct = null;

			// p comes from the record type, so these labels must match NodeRecord property names.
			// The nameof(Node...) cases also rely on Node using the same names.
			switch (p.Name)
			{
				case nameof(Node.Parents):
					// Stores the column text as a lazy list in LazyParents. The read side
					// serializes Node.Parents back to JSON.
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, string>(obj, val, (x, v) => x.LazyParents = ResolveFromJson<List<string>>(val));
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return ResolveToJson(GetPropertyValue<Node>(obj, x => x.Parents));
					};
					break;
				case nameof(Node.Labels):
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, string>(obj, val, (x, v) => x.LazyLabels = ResolveFromJson<List<string>>(val));
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return ResolveToJson(GetPropertyValue<Node>(obj, x => x.Labels));
					};
					break;
				case nameof(Node.ChildAssetTypeInfo):
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, string>(obj, val, (x, v) => x.LazyChildAssetTypeInfo = ResolveFromJson<List<AssetProperties>>(val));
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return ResolveToJson(GetPropertyValue<Node>(obj, x => x.ChildAssetTypeInfo));
					};
					break;
				// Each setter from here on writes through a nested object such as
				// ContentProperties, so that object must already exist on the Node; CreateInstance
				// creates it.
				case "AssetType":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, string>(obj, val, (x, v) => x.AssetProperties.AssetType = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.AssetProperties.AssetType);
					};
					break;

				case "ContentVersion":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, int>(obj, val, (x, v) => x.ContentProperties.Version = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.ContentProperties.Version);
					};
					break;
				case "ContentDate":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, DateTimeOffset?>(obj, val, (x, v) => x.ContentProperties.ContentDate = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.ContentProperties.ContentDate);
					};
					break;
				case "ContentExtension":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, string>(obj, val, (x, v) => x.ContentProperties.Extension = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.ContentProperties.Extension);
					};
					break;
				case "ContentMd5":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, string>(obj, val, (x, v) => x.ContentProperties.MD5 = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.ContentProperties.MD5);
					};
					break;
				case "ContentSize":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, long>(obj, val, (x, v) => x.ContentProperties.Size = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.ContentProperties.Size);
					};
					break;
				case "ContentType":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, string>(obj, val, (x, v) => x.ContentProperties.ContentType = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.ContentProperties.ContentType);
					};
					break;
				case "ClientDateCreated":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, DateTimeOffset?>(obj, val, (x, v) => x.ClientProperties.DateCreated = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.ClientProperties.DateCreated);
					};
					break;
				case "ClientDateUpdated":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, DateTimeOffset?>(obj, val, (x, v) => x.ClientProperties.DateUpdated = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.ClientProperties.DateUpdated);
					};
					break;
				case "Hidden":
					setAct = (PropertyInfo prop, object obj, object val) =>
					{
						SetPropertyValue<Node, bool>(obj, val, (x, v) => x.Settings.Hidden = v);
					};

					getAct = (PropertyInfo prop, object obj) =>
					{
						return GetPropertyValue<Node>(obj, x => x.Settings.Hidden);
					};
					break;
				default:
					break;
			}

			// Every case above sets both accessors, so this branch runs exactly for names with no
			// case.
			if (setAct == null || getAct == null)
			{
				// we failed to get a conversion, so get the reflected property
				var lookup = p.Name;
				var t = GetObjectProperties();
				var op = t.Where(x => x.Name == lookup).FirstOrDefault();

				if (op == null)
				{
					// skip trying to do anything
					return false;
				}

				// Reflection setters copy the cell value straight into the Node property, so the
				// database value must already be assignable to that property's type.
				setAct = setAct ?? ((PropertyInfo prop, object obj, object val) =>
				{
					op.SetValue(obj, val, null);
				});

				getAct = getAct ?? ((PropertyInfo prop, object obj) =>
				{
					return op.GetValue(obj, null);
				});
			}

			cols.Add(new TableMapping.Column(p, setAct, getAct, createFlags));
			return true;
		}

		/// <summary>
		/// t is only null-checked, because the schema always comes from GetSchema. If AddColumn
		/// cannot map any eligible property, the whole call aborts with NotSupportedException.
		/// </summary>
		public List<TableMapping.Column> GetColumns([NotNull] Type t, CreateFlags createFlags = 0)
		{
			if (t == null)
			{
				throw new ArgumentNullException(nameof(t), "[NullGuard] " + nameof(t) + " is null.");
			}

			var schemaType = GetSchema(t);
			var props = schemaType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

			var cols = new List<TableMapping.Column>();
			foreach (var p in props)
			{
				var ignore = p.GetCustomAttributes(typeof(IgnoreAttribute), true).Length != 0;
				if (p.CanWrite && !ignore)
				{
					if (!AddColumn(cols, p, createFlags))
					{
						throw new NotSupportedException("Could not matching property for '" + p.Name + "' on '" + schemaType.Name + "'.");
					}
				}
			}

			if (cols == null)
			{
				throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<SQLite.TableMapping/Column> Amazon.CloudDrive.Database.CloudDrive.NodeRecordMapper::GetColumns(System.Type,SQLite.CreateFlags)' is null.");
			}

			return cols;
		}

		/// <summary>
		/// Creates the Node that the AddColumn setters write into; t is not otherwise used. The
		/// three nested property objects are created here because those setters write into them
		/// without creating them.
		/// </summary>
		public virtual object CreateInstance([NotNull]Type t)
		{
			if (t == null)
			{
				throw new ArgumentNullException(nameof(t), "[NullGuard] " + nameof(t) + " is null.");
			}

			var ret = new Node()
			{
				ClientProperties = new ClientProperties(),
				ContentProperties = new ContentProperties(),
				AssetProperties = new AssetProperties()
			};

			if (ret == null)
			{
				throw new InvalidOperationException("[NullGuard] Return value of method 'System.Object Amazon.CloudDrive.Database.CloudDrive.NodeRecordMapper::CreateInstance(System.Type)' is null.");
			}

			return ret;
		}

		/// <summary>
		/// Returns NodeRecord whatever t is. SelectiveSyncNodeRecordMapper overrides this to add
		/// columns.
		/// </summary>
		public virtual Type GetSchema([NotNull]Type t)
		{
			if (t == null)
			{
				throw new ArgumentNullException(nameof(t), "[NullGuard] " + nameof(t) + " is null.");
			}

			if (typeof(NodeRecord) == null)
			{
				throw new InvalidOperationException("[NullGuard] Return value of method 'System.Type Amazon.CloudDrive.Database.CloudDrive.NodeRecordMapper::GetSchema(System.Type)' is null.");
			}

			return typeof(NodeRecord);
		}
	}
}

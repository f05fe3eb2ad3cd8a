/*
 * Keeps a local SQLite copy of a cloud drive's node tree: nodes plus their parent links, labels,
 * covers, image and video properties, and a few settings. Change records arrive as JSON through
 * SaveNodeChanges, are filtered and turned into Node objects, and then pass, like SaveNode's
 * batches, through InternalNodesSave inside one write transaction, which publishes each fully
 * saved batch on NodeChanged. Reads go through the base class's Read helpers with parameterized
 * SQL or typed table queries, walking the tree through the node_parents table, recursively where
 * ancestry or subtree totals are needed. MigrateDatabase moves an older file's schema one version
 * at a time up to LatestDatabaseVersion. The root node is cached in a field after the first lookup
 * that finds it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Text;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.Stats.Aggregation;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using NullGuard;
using Newtonsoft.Json.Linq;
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive
{
    public class CloudDriveDatabase : BaseDatabase, ICloudDriveDatabase
    {
        public const string DatabaseName = "cloud.db";

        /// <summary>
        /// Publishes each batch of nodes that InternalNodesSave wrote in full; Subject.OnNext calls
        /// subscribers synchronously, so they run on the saving thread inside the write callback.
        /// </summary>
        private readonly Subject<IList<Node>> _nodeChanged;

        /// <summary>
        /// Only a non-null lookup result is stored here, so a database without a root node is
        /// queried again on each RootNode access.
        /// </summary>
        private Node _rootNodeCache;

        /// <summary>
        /// Counts available nodes per year of content_date: the stored value is scaled and shifted
        /// into the seconds that SQLite's 'unixepoch' modifier expects, strftime keeps the year,
        /// and nodes without a content date give a null year that the HAVING clause drops.
        /// </summary>
        private const string DateStatsQuery = @"select
	                                                 count(*) as statCount, 
	                                                 strftime(""%Y"", n.content_date/10000000 - 62135596800, 'unixepoch') as statName
                                                from nodes n
                                                where n.status == ""AVAILABLE""
                                                group by statName having statName is not null;";

        /// <summary>
        /// The always-true condition lets GetNodesCount append each optional filter as " and ..."
        /// without tracking whether a WHERE clause has started.
        /// </summary>
        private const string GetNodesCountBaseQuery = "select count(*) from nodes where 1 = 1";

        public CloudDriveDatabase(ICustomerInfo customer, IAppInfo appInfo, string databasePath = null)
        {
            _nodeChanged = new Subject<IList<Node>>();

            // With no explicit path, the file is placed in the app's database storage folder under
            // a customer-specific name built from DatabaseName.
            if (string.IsNullOrWhiteSpace(databasePath))
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customer.GetCustomerDatabaseFileName(DatabaseName));

            // The in-memory marker has no folder; for a real path the parent directory is created
            // first, since opening with the Create flag makes the file but not missing folders.
            if (databasePath != InMemoryDatabase)
            {
                // Ensure the folder exists
                Directory.GetParent(databasePath).Create();
            }

            Init(databasePath, appInfo, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite);
        }

        public IObservable<IList<Node>> NodeChanged => _nodeChanged;

        /// <summary>
        /// An unset value is stored as DateTimeOffset's default: setting null saves the default,
        /// and reading the default back returns null, so the default itself cannot be stored as a
        /// real time.
        /// </summary>
        public DateTimeOffset? LastSessionPingReported
        {
            [return: AllowNull] get
            {
                var dt = GetSetting(default(DateTimeOffset));

                return dt == default(DateTimeOffset) ? default(DateTimeOffset?) : dt;
            }
            set { SaveSetting(value ?? default(DateTimeOffset)); }
        }

        /// <summary>
        /// Uses the same mapping as LastSessionPingReported: null is saved as the default
        /// DateTimeOffset and read back as null.
        /// </summary>
        public DateTimeOffset? LastGetChangesCompleted
        {
            [return: AllowNull] get
            {
                var dt = GetSetting(default(DateTimeOffset));

                return dt == default(DateTimeOffset) ? default(DateTimeOffset?) : dt;
            }
            set { SaveSetting(value ?? default(DateTimeOffset)); }
        }

        [CanBeNull]
        public TimeSpan? GetChangesColdBootTime
        {
            get
            {
                // Stored as text; an empty or unparsable value reads as null, and setting null
                // saves Nullable.ToString()'s empty text, which therefore reads back as null.
                var str = GetSetting("");

                if (string.IsNullOrEmpty(str))
                    return null;

                if (TimeSpan.TryParse(str, out var timeSpan))
                    return timeSpan;
                
                return null;
            }
            set { SaveSetting(value.ToString()); }
        }

        [return: AllowNull]
        [CanBeNull]
        public Node GetNodeByNodeId(string nodeId)
        {
            var node = Read(conn =>
                {
                    return conn
                        .Table<Node>()
                        .Where(x => x.NodeId == nodeId)
                        .FirstOrDefault();
                });

            return node;
        }

        /// <summary>
        /// Returns true when nodeId itself or any of its ancestors is one of parentNodeIds.
        /// </summary>
        public bool ContainsNode(string nodeId, params string[] parentNodeIds)
        {
            // Builds one "?" placeholder per candidate id, so "a", "b" gives "?,?" and the ids are
            // bound as parameters rather than pasted into the SQL.
            var nodeIds = string.Join(",", parentNodeIds.Select(_ => "?"));

            // The recursive CTE starts at nodeId and repeatedly follows node_parents upward; for C
            // under B under A, selected_nodes holds C, B, A, so ContainsNode("C", "A") counts 1,
            // and a node with several parents contributes every path.
            var cmdQuery = $@"with recursive selected_nodes(node_id) as (
    select ?
    union all select p.node_parent_id
    from node_parents p
        join selected_nodes r on p.node_id = r.node_id
)
select count(*) from selected_nodes
where node_id in ({nodeIds})";

            // Parameter order must match the placeholders: the CTE's starting id first, then the
            // candidate ids for the IN list.
            var cmdParameters = new List<object> {nodeId};
            cmdParameters.AddRange(parentNodeIds);

            return Read(conn => conn.ExecuteScalar<int>(cmdQuery, cmdParameters.ToArray())) > 0;
        }

        /// <summary>
        /// Lists the direct children of nodeId through node_parents; status defaults to available
        /// and null or empty drops that filter, and an empty kind returns every kind.
        /// </summary>
        public List<Node> GetChildNodes(string nodeId, string kind = null, [CanBeNull] string status = NodeStatus.Available, int? skip = null, int? take = null)
        {
            var cmdQuery = new StringBuilder(@"select n.* from node_parents np
                inner join nodes n on np.node_id = n.id
                where np.node_parent_id = ?");

            var cmdParameters = new List<object> {nodeId};

            if (!string.IsNullOrEmpty(status))
            {
                cmdQuery.Append(" and n.status = ?");
                cmdParameters.Add(status);
            }

            if (!string.IsNullOrEmpty(kind))
            {
                cmdQuery.Append(" and n.kind = ?");
                cmdParameters.Add(kind);
            }

            // Paging values are integers, so they are formatted straight into the SQL instead of
            // being bound.
            if (take != null)
            {
                cmdQuery.Append($" limit {take.Value}");
            }

            // SQLite only accepts OFFSET after a LIMIT, so skip without take adds "limit -1",
            // meaning no row limit: skip 20 alone yields " limit -1  offset 20", while take 10 and
            // skip 20 yield " limit 10 offset 20".
            if (skip != null)
            {
                if (take == null)
                {
                    // ReSharper disable once StringLiteralTypo
                    cmdQuery.Append($" limit -1 ");
                }

                cmdQuery.Append($" offset {skip.Value}");
            }

            var result = Read(conn =>
            {
                return conn.Query<Node>(cmdQuery.ToString(), cmdParameters.ToArray());
            });

            return result;
        }

        /// <summary>
        /// Same filters as GetChildNodes, but returns only the number of matching direct children,
        /// without paging.
        /// </summary>
        public int GetDirectChildNodeCount(string nodeId, string kind = null, string status = NodeStatus.Available)
        {
            var cmdQuery = new StringBuilder(@"select count(*) from node_parents np
                inner join nodes n on np.node_id = n.id
                where np.node_parent_id = ?");

            var cmdParameters = new List<object> {nodeId};

            if (!string.IsNullOrEmpty(status))
            {
                cmdQuery.Append(" and n.status = ?");
                cmdParameters.Add(status);
            }

            if (!string.IsNullOrEmpty(kind))
            {
                cmdQuery.Append(" and n.kind = ?");
                cmdParameters.Add(kind);
            }

            return Read<int>(conn => conn.ExecuteScalar<int>(cmdQuery.ToString(), cmdParameters.ToArray()));
        }

        /// <summary>
        /// List all nodes, some limiting query arguments for kind and/or status
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="status"></param>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        public List<Node> ListNodes(string kind = null, [CanBeNull] string status = NodeStatus.Available, int? skip = null, int? take = null)
        {
            // Filters are added only for non-blank values, so a whitespace-only kind or status
            // matches everything here, whereas GetChildNodes would filter on it.
            var result = Read(conn =>
                {
                    var query = conn
                        .Table<Node>();

                    if (!string.IsNullOrWhiteSpace(kind))
                    {
                        query = query.Where(x => x.Kind == kind);
                    }

                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        query = query.Where(x => x.Status == status);
                    }

                    // Skip is applied before Take, so skip 20 and take 10 return rows 21 to 30 of
                    // the filtered set.
                    if (skip != null)
                    {
                        query = query.Skip(skip.Value);
                    }

                    if (take != null)
                    {
                        query = query.Take(take.Value);
                    }

                    return query.ToList();
                });

            return result;
        }

        /// <summary>
        /// Resolves each path segment to a child folder, starting from the root or from fromNodeId,
        /// and records one entry per segment.
        /// </summary>
        public PathNodeList GetPathNodes(string path, [CanBeNull] string fromNodeId = null)
        {
            var current = string.IsNullOrEmpty(fromNodeId)
                ? GetRootNode()
                : GetNodeByNodeId(fromNodeId);

            var result = new PathNodeList();

            // iterate through the path string, start at the root node and move forward in the tree
            var pathArray = path.Split(PathEx.PathSeparatorChars, StringSplitOptions.RemoveEmptyEntries);

            // Once a segment has no matching folder, current stays null and every later segment is
            // added with null; for "a/b/c" with no folder b the result is a→node, b→null, c→null,
            // and an unknown fromNodeId makes every entry null.
            foreach (var directory in pathArray)
            {
                if (current != null)
                    current = GetChildFolders(current.NodeId).Where(x => PathEx.GetLocalName(x.Name) == directory).FirstOrDefault();

                result.Add(directory, current);
            }

            return result;
        }

        [return: AllowNull]
        [CanBeNull]
        public Node GetParentFolder(string childNodeId)
        {
            // NOTE: This presumes no folder has more than one parent
            var cmdQuery = @"select parent_record.* from node_parents np
                            inner join nodes parent_record on parent_record.id = np.node_parent_id
                            where np.node_id = ?
                            AND parent_record.kind = 'FOLDER'
                            limit 1";

            // Only folder parents are considered, and LIMIT 1 picks one of them if several exist.
            return Read(conn => { return conn.Query<Node>(cmdQuery, childNodeId).FirstOrDefault(); });
        }
        
        /// <summary>
        /// Looks up an available node of the given kind and name directly under parentNodeId, or
        /// returns null.
        /// </summary>
        [CanBeNull]
        public Node GetNodeByNameAndParentIfExists(string name, string parentNodeId, string nodeKind)
        {
            var cmdQuery = @"select n.* from nodes n
                            inner join node_parents np on n.id = np.node_id
                            where n.name = ?
                            AND n.kind = ?
                            AND np.node_parent_id = ?
                            AND n.status = ?";
            var queryParams = new List<object>
            {
                name,
                nodeKind,
                parentNodeId,
                NodeStatus.Available
            };

            var result = Read(conn => { return conn.Query<Node>(cmdQuery, queryParams.ToArray()); });

            // The assertion only runs in debug builds; in release builds several matches silently
            // return the first row.
            Debug.Assert(result.Count <= 1,
                "Should not have more than one active node with a given name and parent ID");

            // If we get a null result, return null
            var nodeToReturn = result.FirstOrDefault();
            return nodeToReturn ?? null;
        }
        
        /// <summary>
        /// Only available nodes count, so a trashed or purged node with the same MD5 reports false.
        /// </summary>
        public bool NodeExistsWithMd5(string md5)
        {
            return Read(conn => { return conn.ExecuteScalar<int>($"select count(*) from nodes where content_md5 = ? and status = ?", md5, NodeStatus.Available) > 0; });
        }

        [return: AllowNull]
        [CanBeNull]
        public Node GetNodeByMd5(string md5)
        {
            return Read(conn => { return conn.Query<Node>("select * from nodes where content_md5 = ? and status = ?", md5, NodeStatus.Available).FirstOrDefault(); });
        }

        public Node RootNode
        {
            get
            {
                // Caches the first non-null root; later saves that change the root row do not
                // refresh this cached object.
                return _rootNodeCache ?? (_rootNodeCache = GetRootNode());
            }
        }

        public bool HasRootNode
        {
            // A cached root proves one exists, which skips the query; otherwise any row flagged as
            // root makes this true.
            get
            {
                // Because the cache helps us avoid this.
                if (_rootNodeCache != null)
                    return true;

                return Read(conn =>
                {
                    return conn
                        .Table<Node>()
                        .Where(x => x.IsRoot)
                        .Any();
                });
            }
        }

        /// <summary>
        /// Reads the node flagged as root inside a read transaction; with several flagged rows the
        /// first one returned wins.
        /// </summary>
        protected Node GetRootNode()
        {
            var glob = TransactionRead(conn =>
                {
                    return conn
                        .Table<Node>()
                        .Where(x => x.IsRoot)
                        .FirstOrDefault();
                });

            return glob;
        }

        /// <summary>
        /// Saves a single node
        /// </summary>
        /// <param name="node"></param>
        public bool SaveNode(Node node) => SaveNode(new[] { node });
        
        /// <summary>
        /// Saves the node and also all node relationships and asset details
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public bool SaveNode(IList<Node> nodes)
        {
            // NOTE: We don't batch here!  We keep the transaction together and just do the native batching

            if (nodes.Count <= 0)
                return true;

            // An empty list returns true before any transaction starts; otherwise every node and
            // its related rows are written in one transaction, and false means some insert
            // affected fewer rows than expected.
            return TransactionWrite(conn => InternalNodesSave(conn, nodes));
        }

        /// <summary>
        /// The checkpoint value used with the getChanges (Sync) API calls
        /// </summary>
        public string GetChangesCheckpoint
        {
            get { return GetSetting<string>(null); }
            set { SaveSetting(value); }
        }

        /// <summary> List child folders of node (by node id) </summary>
        public IEnumerable<Node> GetChildFolders(string nodeId)
        {
            // Uses GetChildNodes' default status, so only available folders are listed.
            return GetChildNodes(nodeId, NodeKind.Folder);
        }

        /// <summary> List child files of node (by node id) </summary>
        public IEnumerable<Node> GetChildFiles(string nodeId)
        {
            return GetChildNodes(nodeId, NodeKind.File);
        }

        public IEnumerable<NodeCoverRecord> GetCovers(string albumNodeId)
        {
            // Returns cover records whose NodeId is the album's id, that is, the covers attached
            // to that collection.
            return Read(conn => conn.Table<NodeCoverRecord>().Where(x => x.NodeId == albumNodeId));
        }

        public IEnumerable<string> GetNodesWithNoCovers()
        {
            var nodesWithNoCovers = Read(d =>
            {
                // The left join keeps collection nodes that have no row in node_covers; their
                // joined node_id is null, which selects exactly the collections without a cover.
                var query = @"select * from nodes 
	                                  left join node_covers 
	                                  on node_covers.node_id = nodes.id 
                                   where nodes.kind = ""VISUAL_COLLECTION""
                                   and node_covers.node_id is null";

                return d.Query<Node>(query);
            });

            return nodesWithNoCovers.Select(n => n.NodeId);
        }

        /// <summary>
        /// Must be raised whenever the Node model or another table gains a column, with a new
        /// migration case for the previous number; otherwise existing files are not updated.
        /// </summary>
        protected override int LatestDatabaseVersion => 10;

        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
            // Each case handles one starting version and returns the version the schema is at
            // afterwards.
            switch (fromVersion)
            {
                // A new database creates every table from the current models and jumps straight to
                // LatestDatabaseVersion, so none of the incremental steps below run for it.
                case 0:
                    {
                        migrate(conn =>
                        {
                            conn.CreateTable<Node>();
                            conn.CreateTable<NodeParentRecord>();
                            conn.CreateTable<NodeLabelRecord>();
                            conn.CreateTable<NodeImageRecord>();
                            conn.CreateTable<NodeVideoRecord>();
                            conn.CreateTable<NodeCoverRecord>();
                            conn.CreateTable<SettingRecord>();

                            return LatestDatabaseVersion;
                        });
                        break;
                    }
                case 1:
                    migrate(conn =>
                    {
                        // create index for md5 in place of table unique upon it
                        conn.Execute("CREATE INDEX IX_md5 ON nodes (content_md5);");

                        return 2; // next version number
                    });
                    break;

                // Makes no change; returning 3 only advances the stored version number.
                case 2:
                    migrate(conn =>
                    {
                        // noop!  We just want to increment the version number and have the tables recreated/verified
                        return 3; // next version number
                    });
                    break;

                case 3:
                    // The column name is taken from the Node table mapping, so renaming the table
                    // in the model still targets the right table.
                    migrate(conn =>
                    {
                        conn.Execute($"alter table {conn.GetMapping<Node>().TableName} add column purge_reason varchar");
                        return 4; // next version number
                    });
                    break;

                case 4:
                    migrate(conn =>
                    {
                        conn.Execute("drop table if exists node_properties");
                        return 5; // next version number
                    });
                    break;

                case 5:
                    migrate(conn =>
                    {
                        var tableName = conn.GetMapping<Node>().TableName;

                        conn.Execute($"alter table {tableName} add column protectedFolder integer");
                        // An added column is null in existing rows, so they are set to 0
                        // explicitly.
                        conn.Execute($"update {tableName} set protectedFolder = 0");

                        return 6; // next version number
                    });
                    break;

                case 6:
                    migrate(conn =>
                    {
                        conn.Execute("create index if not exists ix_node_by_name_and_parent on nodes(id, name, status)");

                        return 7; // next version number
                    });
                    break;

                case 7:
                    migrate(conn =>
                    {
                        // Databases created before the covers table existed get it here; new
                        // databases already have it from the version 0 step.
                        conn.CreateTable<NodeCoverRecord>();

                        return 8; // next version number
                    });
                    break;

                case 8:
                    migrate(conn =>
                    {
                        conn.Execute($"alter table {conn.GetMapping<Node>().TableName} add column childAssetTypeInfo varchar");
                        conn.Execute($"alter table {conn.GetMapping<Node>().TableName} add column assetType varchar");

                        return 9; // next version number
                    });
                    break;

                case 9:
                    migrate(conn =>
                    {
                        // The DEFAULT clause fills 0 into existing rows, which
                        // GetMostRecentPhotoNodes treats as not hidden.
                        conn.Execute($"alter table {conn.GetMapping<Node>().TableName} add column hidden integer default 0");

                        return 10; // next version number
                    });
                    break;
            }
        }

        /// <summary>
        /// Checks the columns of the same seven tables that the version 0 step creates, so a new
        /// table must be added to both lists.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            EnsureColumnsMatch<Node>(conn);
            EnsureColumnsMatch<NodeParentRecord>(conn);
            EnsureColumnsMatch<NodeLabelRecord>(conn);
            EnsureColumnsMatch<NodeImageRecord>(conn);
            EnsureColumnsMatch<NodeVideoRecord>(conn);
            EnsureColumnsMatch<NodeCoverRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }

        /// <summary>
        /// Query results for GetFolderStats: the Column attributes bind the SQL aliases total_size
        /// and total_count, and the other two members are filled in by code afterwards.
        /// </summary>
        public struct FolderStats
        {
            [Column("total_size")]
            public long Size { get; set; }

            [Column("total_count")]
            public long Count { get; set; }

            public long QueryRunTimeInMilliseconds { get; set; }

            public string NodeId { get; set; }
        }

        /// <summary>
        /// Returns a single row: counts and byte totals of available files whose content type
        /// starts with image/ or video/.
        /// </summary>
        static readonly string StatsQuery = @"select 
                                                            sum(case when n.content_type like ""image/%"" then 1 else 0 end) as photosCount,
                                                            sum(case when n.content_type like ""image/%"" then n.content_size else 0 end) as photosBytes,
                                                            sum(case when n.content_type like ""video/%"" then 1 else 0 end) as videosCount,
                                                            sum(case when n.content_type like ""video/%"" then n.content_size else 0 end) as videosBytes
                                                        from nodes n where n.status = ""AVAILABLE"" and n.kind = ""FILE""";

        /// <summary>
        /// The recursive CTE collects the given node id and, repeatedly, every node listed under an
        /// already collected one, then sums size and count over available FILE and ASSET nodes in
        /// that subtree.
        /// </summary>
        static readonly string GetNodeSizeStats = @"
            with recursive all_children as (
                select ? node_id
                union all
                select np.node_id
                from node_parents np
                    inner join all_children c on c.node_id = np.node_parent_id
            )
            select
                sum(n.content_size) as total_size,
                count(n.id) as total_count
            from nodes n
            where n.id in all_children
                and n.kind in ('FILE', 'ASSET')
                and n.status = 'AVAILABLE'
            ";

        /// <summary>
        /// The root's subtree is every node, so the recursion is skipped and all available FILE and
        /// ASSET nodes are totaled directly.
        /// </summary>
        static readonly string GetNodeSizeStatsRoot = @"
            select
                sum(n.content_size) total_size,
                count(n.id) total_count
            from nodes n
            where
                n.kind in ('FILE', 'ASSET')
                and n.status = 'AVAILABLE'
            ";

        /// <summary>
        /// Save node changes.
        /// </summary>
        /// <param name="changes">the changes json</param>
        /// <param name="coldBoot">True if getting cold boot changes.</param>
        /// <returns></returns>
        public bool SaveNodeChanges(IList<JObject> changes, bool coldBoot)
        {
            if (changes.Count <= 0)
                return true;

            // Filters the incoming JSON change records before converting each kept record to a
            // Node with ToObject.
            List<Node> databaseChanges =
                 changes.Where((change) =>
                 {
                     var kind = (string)change["kind"];

                     // Asset records are kept only when assetProperties.assetType is present and
                     // equals the live video type; records of any other kind skip this check.
                     if (NodeKind.Asset == kind)
                     {
                         if (null == change["assetProperties"]?["assetType"])
                         {
                             return false;
                         }

                         var assetType = (string)change["assetProperties"]["assetType"];
                         if (assetType != NodeAssetType.LiveVideo)
                         {
                             // Only care about supporting Live Video stuff for now
                             return false;
                         }
                     }

                     // If we are processing coldboot changes, we do not care about certain changes, the cloud
                     // just does not purge anything.  We can ignore deletions and/or purges and just use
                     // the lastest file listing.  Complicated transitions have been observed with items taking
                     // a few days to appear or disappear, this simplifies getting to a valid state.
                     var status = (string)change["status"];
                     // During a cold boot, records in trash or purged status are dropped, while
                     // records without a status are kept.
                     if (coldBoot && null != status)
                     {
                         switch (status)
                         {
                             case NodeStatus.Trash:
                             case NodeStatus.Purged:
                                 return false;
                         }
                     }

                     return true;
                 })
                 .Select((change) => change.ToObject<Node>())
                 .ToList();

            // Now actually do the work
            return TransactionWrite(conn => InternalNodesSave(conn, databaseChanges));
        }

        /// <summary>
        /// Writes a batch in the fixed order parents, labels, covers, image and video records, then
        /// the nodes themselves, stopping with false at the first insert whose count differs from
        /// the rows given; it runs inside the caller's transaction.
        /// </summary>
        private bool InternalNodesSave(SQLiteConnection conn, IList<Node> nodes)
        {
            // Builds a quoted IN list for the delete statements, doubling single quotes, so ids
            // a'b and c become 'a''b','c'.
            var nodeIds = "'" + string.Join("','", nodes.Select(n => n.NodeId?.Replace("'", "''"))) + "'";
            var result = true;

            // parents
            var nodeParents = nodes.SelectMany(n => n.Parents, (n, p) => new NodeParentRecord()
                {
                    NodeId = n.NodeId,
                    ParentNodeId = p
                })
                .ToList();

            // Old parent links of these nodes are deleted and replaced only when the batch has at
            // least one parent link.
            if (nodeParents.Count > 0)
            {
                conn.Execute("delete from node_parents where node_id in (" + nodeIds + ")");
                // The last argument false stops InsertAll from opening its own transaction, so the
                // write stays within the caller's TransactionWrite.
                result = conn.InsertAll(nodeParents, "OR REPLACE", false) == nodeParents.Count;
            }

            if (!result)
                return result;

            // labels
            var nodeLabels = nodes.SelectMany(n => n.Labels, (n, l) => new NodeLabelRecord() { NodeId = n.NodeId, Label = l }).ToList();
            // Labels are cleared for every node in the batch, even with no new labels, so a node
            // saved without labels ends up with none.
            conn.Execute("delete from node_labels where node_id in (" + nodeIds + ")");
            if (nodeLabels.Count > 0)
            {
                result = conn.InsertAll(nodeLabels, "OR REPLACE", false) == nodeLabels.Count;
            }

            if (!result)
                return result;

            // covers
            var nodeCovers = nodes.Where(n => n.CollectionProperties != null).SelectMany(n => n.CollectionProperties.Covers, (n, c) => new NodeCoverRecord() { NodeId = n.NodeId, CoverNodeId = c.Id, OwnerId = c.OwnerId }).ToList();
            // Like labels, covers are cleared for all batch nodes and only nodes with collection
            // properties add new ones.
            conn.Execute("delete from node_covers where node_id in (" + nodeIds + ")");
            if (nodeCovers.Count > 0)
            {
                result = conn.InsertAll(nodeCovers, "OR REPLACE", false) == nodeCovers.Count;
            }

            if (!result)
                return result;

            // image props
            var imageRecords = nodes.Select(n =>
            {
                var i = n.ContentProperties?.Image;
                // Stamps the owning node's id onto the image record, changing the object inside
                // the node's content properties.
                if (i != null) i.NodeId = n.NodeId;
                return i;
            }).Where(i => i != null).ToList();

            // Image and video rows are upserted with OR REPLACE and never deleted, so a node that
            // loses its image properties keeps its earlier row.
            if (imageRecords.Count > 0)
            {
                result = conn.InsertAll(imageRecords, "OR REPLACE", false) == imageRecords.Count;
            }

            if (!result)
                return result;

            // video props
            var videoRecords = nodes.Select(n =>
            {
                var i = n.ContentProperties?.Video;
                if (i != null) i.NodeId = n.NodeId;
                return i;
            }).Where(i => i != null).ToList();

            if (videoRecords.Count > 0)
            {
                result = conn.InsertAll(videoRecords, "OR REPLACE", false) == videoRecords.Count;
            }

            if (!result)
                return result;

            // Nodes are written last, after every related table succeeded.
            result = conn.InsertAll(nodes, "OR REPLACE", false) == nodes.Count;

            // We're saving to our local db, update our internal representation
            if (result)
            {
                // Subscribers are told only after every table in the batch was written in full.
                _nodeChanged.OnNext(nodes);
            }

            return result;
        }

        [return: AllowNull]
        [CanBeNull]
        public NodeImageRecord GetImageRecord(string nodeId)
        {
            // Returns the image properties saved for the node, or null when none were recorded.
            return Read(conn => conn.Table<NodeImageRecord>().Where(nr => nr.NodeId == nodeId)).FirstOrDefault();
        }

        public bool HasVideoNodes()
        {
            var result = Read(conn =>
            {
                // Selects 1 for the first video record whose node has the given createdBy value;
                // with no such row the scalar reads as 0.
                return conn.ExecuteScalar<int>(@"select 1 from node_video as v
                                   inner join nodes as n
	                                  on v.node_id = n.id
                                   where 
	                                  n.createdBy = 'CloudDriveDesktop'
                                   limit 1");
            });

            return result == 1;
        }

        public IEnumerable<Node> GetMostRecentPhotoNodes(int limit)
        {
            // Takes available image files that are not hidden, treating a null hidden value as not
            // hidden, newest createdDate first, limited by the bound parameter.
            const string query = @"select *
                                   from nodes
                                   where 
	                                   kind = 'FILE' and
	                                   status = 'AVAILABLE' and
	                                   content_type like 'image/%' and
                                       (hidden is null or hidden = 0)
                                   order by createdDate desc
                                   limit ?";

            return Read(conn => conn.Query<Node>(query, limit));
        }

        [return: AllowNull]
        public CloudStatsValue GetStats()
        {
            // The aggregate query returns one row, so SingleOrDefault yields that row.
            return Read(conn => conn.Query<CloudStatsValue>(StatsQuery)).SingleOrDefault();
        }

        [return: AllowNull]
        [CanBeNull]
        public List<AggregationStatValue> GetDateStats()
        {
            return Read(conn => conn.Query<AggregationStatValue>(DateStatsQuery));
        }

        public int GetNodesCount(string kind = null, string status = null)
        {
            var queryBuilder = new StringBuilder(GetNodesCountBaseQuery);
            var queryParameters = new List<object>();

            // Null or empty filters are skipped; unlike the other listings, status defaults to
            // null here, so all statuses are counted: kind FILE alone gives "... where 1 = 1 and
            // kind = ?" with one parameter.
            if (!string.IsNullOrEmpty(kind))
            {
                queryBuilder.Append(" and kind = ?");
                queryParameters.Add(kind);
            }

            if (!string.IsNullOrEmpty(status))
            {
                queryBuilder.Append(" and status = ?");
                queryParameters.Add(status);
            }

            return Read(conn => conn.ExecuteScalar<int>(queryBuilder.ToString(), queryParameters.ToArray()));
        }

        public FolderStats GetFolderStats(Node node)
        {
            var stopwatch = Stopwatch.StartNew();

            FolderStats statsToReturn;
            // The root uses the non-recursive total; other nodes total their subtree, including
            // the node itself when it is a file or asset.
            if (node.IsRoot)
            {
                // An aggregate query returns exactly one row, so First does not run out of rows.
                statsToReturn = Read(conn => conn.Query<FolderStats>(GetNodeSizeStatsRoot)).First();
            }
            else
            {
                statsToReturn = Read(conn => conn.Query<FolderStats>(GetNodeSizeStats, node.NodeId)).First();
            }

            // The measured time covers the whole Read call, not just the SQL execution.
            stopwatch.Stop();
            // FolderStats is a struct, so these assignments change the local copy that is
            // returned.
            statsToReturn.QueryRunTimeInMilliseconds = stopwatch.ElapsedMilliseconds;
            statsToReturn.NodeId = node.NodeId;
            return statsToReturn;
        }
    }
}

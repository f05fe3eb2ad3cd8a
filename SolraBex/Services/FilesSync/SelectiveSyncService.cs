/*
 * Tracks which cloud folders are excluded from local sync, and answers whether a node, a sync
 * record or a local path is selected. The excluded folder list comes from the files sync database
 * through a delegate cached for an hour. Per-node answers are cached for 30 seconds in an
 * in-memory blob cache. Both caches are rebuilt when the database raises ExcludedFolderChanged and
 * after every update. Updates run one at a time under a semaphore: they remove exclusions for the
 * node and its descendants, optionally add a new one, then stamp ExcludedFoldersLastModified.
 * Batches from the cloud changes feed prune exclusions for folders that were purged or trashed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Helpers;
using Newtonsoft.Json.Linq;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
   [NullGuard(ValidationFlags.AllPublic & ~ValidationFlags.NonPublic)]
   public class SelectiveSyncService : ISelectiveSyncService, IDisposable
   {
      /// <summary>
      /// Lifetime of each IsNodeSelected entry in _cache, much shorter than the one-hour lifetime
      /// of the excluded folder list set in ResetCache.
      /// </summary>
      private static readonly TimeSpan CacheTimeOut = TimeSpan.FromSeconds(30);

      /// <summary>
      /// Recomputed on each access; IsLocalPathSelected stops its upward walk when it reaches this
      /// value.
      /// </summary>
      private string BasePathWithSlash => _syncPathMapper.BasePath.NormalizePathWithTrailingSlash();
      private readonly ICloudDriveDatabase _cloudDriveDatabase;
      private readonly ILogger _logger;
      private readonly IFilesSyncDatabase _filesSyncDatabase;
      private readonly ISyncPathMapper _syncPathMapper;
      /// <summary>
      /// A count of one lets only one UpdateNode call at a time read, delete and save excluded
      /// folder records.
      /// </summary>
      private readonly SemaphoreSlim _updateLock;
      private readonly ICustomerSettings _customerSettings;
      private readonly Amazon.CloudDrive.UI.OnboardingWindow.IOnboardingInfo _onboarding;
      /// <summary>
      /// Assigned by ResetCache, which the constructor calls, so ExcludedFolders can dereference it
      /// with the null-forgiving operator.
      /// </summary>
      private Func<IReadOnlyCollection<ExcludedFolderRecord>>? _excludedFolders;
      private readonly InMemoryBlobCache _cache;
      private readonly IDisposable _excludedFolderChangedSubscription;
      private readonly IDisposable _nodesChangedSubscription;

      public SelectiveSyncService(
         ISyncPathMapper syncPathMapper,
         IFilesSyncDatabase filesSyncDatabase,
         ICloudDriveDatabase cloudDriveDatabase,
         ILogger logger,
         ICustomerSettings customerSettings,
         ICloudDriveChangesService changesService,
         Amazon.CloudDrive.UI.OnboardingWindow.IOnboardingInfo onboarding)
      {
         _updateLock = new SemaphoreSlim(1);
         _syncPathMapper = syncPathMapper;
         _filesSyncDatabase = filesSyncDatabase;
         _cloudDriveDatabase = cloudDriveDatabase;
         _logger = logger;
         _customerSettings = customerSettings;
         _onboarding = onboarding;
         _cache = new InMemoryBlobCache();
         _excludedFolderChangedSubscription = filesSyncDatabase.ExcludedFolderChanged.Subscribe(_ =>
         {
            ResetCache();
         });
         _nodesChangedSubscription = changesService.NodesChanged.Subscribe(CleanUpPurgedNodes);
         // Must come after the fields are assigned, because it creates the _excludedFolders
         // delegate that every query reads.
         ResetCache();
      }

      /// <summary>
      /// Keeps only folder nodes whose status is PURGED or TRASH and whose id equals an excluded
      /// record's NodeId, then deletes those records in one call.
      /// </summary>
      private void CleanUpPurgedNodes(List<JObject>? nodes)
      {
         if (nodes == null)
            return;

         var excludedFolders = ExcludedFolders;
         var foldersToDelete = nodes
            .Where(x => ((string?)x["status"]) == "PURGED" || ((string?)x["status"]) == "TRASH")
            .Where(x => ((string?)x["kind"]) == "FOLDER")
            .Join(
               excludedFolders,
               node => (string?)node["id"],
               excluded => excluded.NodeId,
               (node, excluded) => excluded)
            .ToList();

         if (foldersToDelete.Count > 0)
         {
            _filesSyncDatabase.DeleteRecord(foldersToDelete);
         }
      }

      private IReadOnlyCollection<ExcludedFolderRecord> ExcludedFolders => _excludedFolders!();

      public void ResetCache()
      {
         // A new cached delegate makes the next read of ExcludedFolders query the database again.
         // Clearing the blob cache drops stale per-node answers.
         _excludedFolders = CacheHelper.CacheValue(() => _filesSyncDatabase.ListExcludedFolders(), TimeSpan.FromHours(1));
         _cache.InvalidateAll();
      }

      public async Task<bool> IsNodeSelected(Node node)
      {
         if (node == null) throw new System.ArgumentNullException(nameof(node));
         if (node.IsRoot)
            return true;

         // The value is read as bool? so that a null result means no answer is cached, as distinct
         // from a cached false.
         var key = $"IsNodeSelected_{node.NodeId}";
         var cached = await _cache.TryGetObject<bool?>(key);
         if (cached != null)
            return cached.Value;

         var excludedFolders = ExcludedFolders;
         // Fast path: the node is itself excluded, or one of its Parents ids is excluded.
         if (excludedFolders.Any(x => x.NodeId == node.NodeId || node.Parents.Contains(x.NodeId)))
         {
            await _cache.InsertObject(key, false, CacheTimeOut);
            return false;
         }
         else
         {
            var excludedFolderIds = excludedFolders
               .Select(x => x.NodeId)
               .ToArray();

            // Otherwise the cloud database is asked with every excluded id. A true result from
            // ContainsNode marks the node as not selected.
            var isSelected = _cloudDriveDatabase.ContainsNode(node.NodeId, excludedFolderIds) == false;

            await _cache.InsertObject(key, isSelected, CacheTimeOut);
            return isSelected;
         }
      }

      public bool IsRecordSelected(FilesSyncRecord record)
      {
         if (record == null) throw new ArgumentNullException(nameof(record));
         // A record without a local path counts as not selected.
         return record.LocalPath != null && IsLocalPathSelected(record.LocalPath);
      }

      public bool IsLocalPathSelected(string path)
      {
         if (path == null) throw new ArgumentNullException(nameof(path));
         var excludedFolders = ExcludedFolders;
         // Walks from the path up through its parents, each normalized with a trailing slash,
         // until it reaches the sync root or there is no parent. With base C:\Sync\ and path
         // C:\Sync\A\B, it checks C:\Sync\A\B\ and then C:\Sync\A\. The == match is ordinal and
         // case-sensitive, unlike the prefix checks elsewhere.
         for (var currentPath = path.NormalizePathWithTrailingSlash();
              currentPath != null && currentPath != BasePathWithSlash;
              currentPath = PathEx.GetParentPathLong(currentPath)?.NormalizePathWithTrailingSlash())
         {
            if (excludedFolders.Any(x => x.Path == currentPath))
               return false;
         }
         return true;
      }

      public async Task<NodeSelectionState> GetNodeSelectionState(Node node)
      {
         if (node == null) throw new System.ArgumentNullException(nameof(node));

         if (node.IsRoot)
            return NodeSelectionState.Selected;

         var path = await GetNormalizedPathForNode(node).ConfigureAwait(false);
         if (!await IsNodeSelected(node).ConfigureAwait(false))
            return NodeSelectionState.NotSelected;

         // Any excluded record whose path starts with this node's path, ignoring case, adds the
         // ChildNotSelected flag to Selected.
         var isChildSelected = ExcludedFolders.Where(x => x.Path.StartsWith(path, StringComparison.OrdinalIgnoreCase)).Any();

         return isChildSelected ? NodeSelectionState.Selected | NodeSelectionState.ChildNotSelected : NodeSelectionState.Selected;
      }

      public async Task<bool> UpdateNode(Node node, bool selected, ExcludedFolderReason? reason = null)
      {
         if (node == null) throw new System.ArgumentNullException(nameof(node));
         // Outside sync mode, once onboarding is complete, the call changes nothing and reports
         // success.
         if (!_customerSettings.AppMode.HasFlag(Infrastructure.AppMode.Sync) && _onboarding.IsOnboardingComplete)
            return true;

         if (node.IsRoot)
            return true;

         var path = await GetNormalizedPathForNode(node).ConfigureAwait(false);

         try
         {
            await _updateLock.WaitAsync().ConfigureAwait(false);

            // Reads the database directly rather than the cached delegate, so the list is current
            // while the lock is held.
            var excludedFolders = _filesSyncDatabase.ListExcludedFolders();

            var result = true;
            var matchingFolder = excludedFolders.Where(x => x.NodeId == node.NodeId).FirstOrDefault();
            if (matchingFolder != null)
               result = _filesSyncDatabase.DeleteRecord(matchingFolder);

            // Selects descendant exclusions by path prefix. Because the path ends with a slash,
            // C:\Sync\A\ matches C:\Sync\A\B\ but not C:\Sync\AB\. The second filter keeps a
            // record from another node at exactly the same path.
            var childFolders = excludedFolders
               .Where(child => child.NodeId != node.NodeId && child.Path.StartsWith(path, StringComparison.OrdinalIgnoreCase))
               .Where(child => child.Path != path || child.NodeId == node.NodeId)
               .ToList();
            // If deleting the node's own record failed, && short-circuits and the descendants are
            // left in place.
            result = result && _filesSyncDatabase.DeleteRecord(childFolders);
            if (result && childFolders.Count > 0)
            {
               // Clears the caches so that the IsNodeSelected check below sees the deletions.
               ResetCache();
            }

            if (!selected)
            {
               // Skip if parent folders are excluded
               if (await IsNodeSelected(node).ConfigureAwait(false) == selected)
                  return result;

               var record = new ExcludedFolderRecord()
               {
                  Name = node.Name,
                  Path = path,
                  NodeId = node.NodeId,
                  Reason = reason ?? (node.ProtectedFolder ? ExcludedFolderReason.ProtectedFolder : ExcludedFolderReason.None)
               };

               result = _filesSyncDatabase.SaveRecord(record) && result;
            }

            _filesSyncDatabase.ExcludedFoldersLastModified = DateTimeOffset.UtcNow; //to signal database change in files sync

            return result;
         }
         finally
         {
            // Runs on every exit, including the early returns, so the caches are always rebuilt
            // before the lock is freed.
            ResetCache();
            _updateLock.Release();
         }
      }

      public async Task<bool> UpdateNodes(List<Node> nodes, bool selected, ExcludedFolderReason? reason = null)
      {
         if (nodes == null) throw new System.ArgumentNullException(nameof(nodes));

         var result = true;
         foreach (var node in nodes)
         {
            // After the first failure, && short-circuits and the remaining nodes are not updated.
            result = result && await UpdateNode(node, selected, reason).ConfigureAwait(false);
         }

         return result;
      }

      public void ExcludeCloudFoldersInRoot()
      {
         _filesSyncDatabase.ExcludeCloudFoldersInRoot(_cloudDriveDatabase);
         // Stamped after the bulk exclusion, as UpdateNode does, so files sync sees that the table
         // changed.
         _filesSyncDatabase.ExcludedFoldersLastModified = DateTimeOffset.UtcNow; //to signal database change in files sync
      }

      private async Task<string> GetNormalizedPathForNode(Node node)
      {
         var path = await _syncPathMapper.GetLocalPath(node).ConfigureAwait(false);
         // The trailing slash keeps the prefix comparisons on whole folder names.
         return path.NormalizePathWithTrailingSlash();
      }

      public List<SelectiveSyncNode> GetNodeSelectionSettings()
      {
         var cloudDatabaseName = "clouddb";
         var syncDatabaseName = "syncdb";

         // Attaches both databases under the aliases clouddb and syncdb, which the SQL uses. A
         // null result is turned into InvalidOperationException.
         return Amazon.CloudDrive.Database.BaseDatabase.Attach((BaseDatabase)(object)_cloudDriveDatabase, (BaseDatabase)(object)_filesSyncDatabase, cloudDatabaseName, syncDatabaseName, conn =>
         {
            var stopWatch = Stopwatch.StartNew();

            var result = GetNodeSelectionSettings(conn);

            stopWatch.Stop();
            _logger.Debug($"Time taken for loading selective sync {stopWatch.Elapsed}");
            return result;
         }, 5, "GetNodeSelectionSettings") ?? throw new System.InvalidOperationException();
      }

      private List<SelectiveSyncNode> GetNodeSelectionSettings(SQLite.SQLiteConnection connection) 
      {
         // The recursive CTE starts at root nodes and follows node_parents downward, but stops at
         // any node listed in excluded_folders, so descendants of an excluded folder are never
         // reached. The outer query returns available, non-protected folders whose parent is a
         // folder, one row per parent link, each with a selected flag.
         var results = connection.Query<SelectiveSyncNode>(@"with recursive
  selected_nodes(node_id) as (
    select id from nodes where isRoot = 1
    union all
    select p.node_id
    from clouddb.node_parents p
        join selected_nodes r on p.node_parent_id = r.node_id
        join clouddb.nodes n on p.node_id = n.id
    where p.node_id not in (select e.node_id from syncdb.excluded_folders e)
  )
select cloudNode.*, parents.node_parent_id,
    exists(select 1 from selected_nodes where cloudNode.id = selected_nodes.node_id) as selected
from clouddb.nodes cloudNode
    join clouddb.node_parents parents on cloudNode.id = parents.node_id
    join clouddb.nodes parentNode on parentNode.id = parents.node_parent_id
where
    cloudNode.kind = 'FOLDER'
    and cloudNode.protectedFolder = 0
    and cloudNode.status = 'AVAILABLE'
    and parentNode.kind = 'FOLDER';").ToList();

         return results;
      }

      public void Dispose()
      {
         // Disposes the semaphore and cache, then ends both subscriptions so no more events reach
         // this instance.
         _updateLock?.Dispose();
         _cache?.Dispose();
         _excludedFolderChangedSubscription?.Dispose();
         _nodesChangedSubscription?.Dispose();
      }
   }
}

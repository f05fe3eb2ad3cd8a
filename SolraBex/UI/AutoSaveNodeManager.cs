/*
 * Keeps auto-save items in two views that must stay in step. One is a folder tree built from item
 * paths, with a path index of folder nodes. The other is a flat sorted list with an id index, used
 * for display. PutItems and RemoveRecords change both under _itemsLock: the tree first, then the
 * touched node and any parents the tree reports as modified are moved within the sorted list.
 * Rebuild must run first, because puts are dropped while there is no root. UI collections
 * registered through Synchronize share the same lock, and Clear unregisters them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public class AutoSaveNodeManager
    {
        /// <summary>
        /// Guards the tree, both indexes and the list. It is also handed to collection
        /// synchronization, so bound views read under the same lock.
        /// </summary>
        private readonly object _itemsLock;
        private readonly IBindingOperations _bindingOperations;
        /// <summary>
        /// Holds the collections already registered for synchronization, so each is enabled once
        /// and all can be disabled together in Clear.
        /// </summary>
        private readonly ISet<IEnumerable<AutoSaveNode>> _syncSet;

        // Tree lookup
        private readonly IDictionary<string, AutoSaveFolderNode> _autoSaveFolderNodesByPath;

        // List lookup
        private readonly SortedObservableCollection<AutoSaveNode> _autoSaveNodeList;
        /// <summary>
        /// Keyed by Item.Id. Nodes without an Item are never added, so they never appear in the
        /// list.
        /// </summary>
        private readonly IDictionary<long, AutoSaveNode> _autoSaveNodesById;

        public AutoSaveNodeManager([NotNull] IBindingOperations bindingOperations)
        {
            if (bindingOperations == null) throw new ArgumentNullException(nameof(bindingOperations), "[NullGuard] bindingOperations is null.");

            _itemsLock = new object();
            _syncSet = new HashSet<IEnumerable<AutoSaveNode>>();
            _autoSaveFolderNodesByPath = new Dictionary<string, AutoSaveFolderNode>();
            _autoSaveNodeList = new SortedObservableCollection<AutoSaveNode>(ListComparer);
            _autoSaveNodesById = new Dictionary<long, AutoSaveNode>();

            _bindingOperations = bindingOperations;
        }

        /// <summary>
        /// Walks the sorted list, skipping folders and item-less nodes, and stops at the first file
        /// node whose status is not Processing. Only a leading run of processing files is returned.
        /// Because this is an iterator, _itemsLock is held from the first MoveNext until
        /// enumeration ends or the enumerator is disposed.
        /// </summary>
        [ItemNotNull]
        public IEnumerable<AutoSaveNode> GetProcessingFileNodes()
        {
            lock (_itemsLock)
            {
                foreach (var node in AutoSaveNodeList)
                {
                    if (node.Item == null || node.TargetType == TargetType.Folder) continue;
                    if (node.Item.Status != TransferStatus.Processing) yield break;
                    else yield return node;
                }
            }
        }

        /// <summary>
        /// Clears everything, creates a fresh root, then inserts the items in order. Cancellation
        /// throws between items and leaves the items inserted so far in place.
        /// </summary>
        public void Rebuild([NotNull] IEnumerable<AutoSaveItem> items, CancellationToken ct)
        {
            if (items == null) throw new ArgumentNullException(nameof(items), "[NullGuard] items is null.");

            // Clear takes the lock itself and also unregisters synchronized collections, so it
            // runs before this lock is entered.
            Clear();
            lock (_itemsLock)
            {
                AutoSaveItemRootNode = AutoSaveFolderNode.CreateRoot();
                foreach (var item in items)
                {
                    ct.ThrowIfCancellationRequested();

                    AutoSaveNode node;
                    IEnumerable<AutoSaveNode> modifiedParents;
                    if (TryPutTreeItem(item, out node, out modifiedParents))
                    {
                        PutListNode(node, modifiedParents);
                    }
                }
            }
        }

        public void PutItem([NotNull] AutoSaveItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item), "[NullGuard] item is null.");

            PutItems(item.FromSingle());
        }
        /// <summary>
        /// Each item is placed in the tree, then its list node is re-sorted together with the
        /// parents the tree reports as modified. Items are silently dropped when there is no root,
        /// that is before Rebuild or after Clear.
        /// </summary>
        public void PutItems([NotNull] IEnumerable<AutoSaveItem> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items), "[NullGuard] items is null.");

            lock (_itemsLock)
            {
                foreach (var item in items)
                {
                    AutoSaveNode node;
                    IEnumerable<AutoSaveNode> modifiedParents;
                    if (TryPutTreeItem(item, out node, out modifiedParents))
                    {
                        PutListNode(node, modifiedParents);
                    }
                }
            }
        }

        public void RemoveRecord([NotNull] IAutoSaveRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record), "[NullGuard] record is null.");

            RemoveRecords(record.FromSingle());
        }

        /// <summary>
        /// For a folder record, the whole subtree is removed from the path index and the list, and
        /// each node is disposed. For a file, only its list entry goes. Parents modified by the
        /// removal are re-sorted afterwards, and records not found in the tree are ignored.
        /// </summary>
        public void RemoveRecords([NotNull] IEnumerable<IAutoSaveRecord> records)
        {
            if (records == null) throw new ArgumentNullException(nameof(records), "[NullGuard] records is null.");

            lock (_itemsLock)
            {
                foreach (var record in records)
                {
                    AutoSaveNode node;
                    IEnumerable<AutoSaveNode> modifiedParents;
                    if (TryRemoveTreeRecord(record, out node, out modifiedParents))
                    {
                        if (node.TargetType == TargetType.Folder)
                        {
                            // Remove folder node and recursively all children.
                            var stack = new Stack<AutoSaveNode>();
                            // Iterative depth-first walk. The removed folder is the first node
                            // popped, so it is unindexed and removed from the list like its
                            // descendants.
                            stack.Push(node);
                            while (stack.Count != 0)
                            {
                                var child = stack.Pop();

                                if (child is AutoSaveFolderNode folderChild)
                                {
                                    _autoSaveFolderNodesByPath.Remove(folderChild.FullPath);

                                    foreach (var branchChild in folderChild.Children)
                                    {
                                        stack.Push(branchChild);
                                    }
                                }
                                RemoveListNode(child);
                                child.Dispose();
                            }
                        }
                        else
                        {
                            RemoveListNode(node);
                        }
                        ReconcileList(modifiedParents);
                    }
                }
            }
        }

        public int GetCount([CanBeNull] IEnumerable<AutoSaveNode> displayNodes, [NotNull] Func<AutoSaveNode, bool> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate), "[NullGuard] predicate is null.");

            // A null sequence counts as 0. Otherwise counting runs under _itemsLock, so the
            // predicate sees a stable state.
            if (displayNodes == null) return 0;

            lock (_itemsLock) return displayNodes.Count(predicate);
        }

        public void Clear()
        {
            lock (_itemsLock)
            {
                foreach (var node in AutoSaveNodeList)
                {
                    // Nodes are disposed before the tree and list drop their references to them.
                    node.Dispose();
                }
                ClearTree();
                ClearList();
            }
            // Runs after the lock is released. Collections registered earlier must be passed to
            // Synchronize again to be synchronized after this.
            Desynchronize();
        }

        public void Synchronize([NotNull] IEnumerable<AutoSaveNode> nodes)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes), "[NullGuard] nodes is null.");

            // Add returns false for a collection already in the set, so a repeated call does not
            // register it twice.
            if(_syncSet.Add(nodes))
            {
                _bindingOperations.EnableCollectionSynchronization(nodes, _itemsLock);
            }
        }

        private void Desynchronize()
        {
            foreach (var set in _syncSet)
            {
                _bindingOperations.DisableCollectionSynchronization(set);
            }
            _syncSet.Clear();
        }

        /// <summary>
        /// Lets callers make several reads or changes atomically with respect to the manager's own
        /// updates and to synchronized views.
        /// </summary>
        public void ExecuteInLock([NotNull] Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action), "[NullGuard] action is null.");

            lock (_itemsLock)
            {
                action();
            }
        }

        #region Tree

        [CanBeNull]
        public AutoSaveFolderNode AutoSaveItemRootNode { get; private set; }

        /// <summary>
        /// Only folder nodes are indexed, under the FullPath of their item, so file paths never
        /// match.
        /// </summary>
        public bool TryGetFolderNode([NotNull] string path, [CanBeNull] out AutoSaveFolderNode folderNode)
        {
            if (path == null) throw new ArgumentNullException(nameof(path), "[NullGuard] path is null.");

            return _autoSaveFolderNodesByPath.TryGetValue(path, out folderNode);
        }

        /// <summary>
        /// Returns false with no node when there is no root, which is how puts before Rebuild are
        /// ignored.
        /// </summary>
        private bool TryPutTreeItem([NotNull] AutoSaveItem item, [CanBeNull] out AutoSaveNode node, out IEnumerable<AutoSaveNode> modifiedParents)
        {
            node = null;
            if (AutoSaveItemRootNode == null)
            {
                modifiedParents = Enumerable.Empty<AutoSaveNode>();
                return false;
            }

            node = PutTreeItem(item, out modifiedParents);
            return true;
        }

        /// <summary>
        /// Example: for an item at a\b\c.jpg the parent path is a\b. If a folder node is registered
        /// under a\b, the item becomes its child; otherwise it is attached directly to the root.
        /// Items put before their folder therefore end up under the root.
        /// </summary>
        private AutoSaveNode PutTreeItem([NotNull] AutoSaveItem item, out IEnumerable<AutoSaveNode> modifiedParents)
        {
            AutoSaveNode node = null;

            var localModified = new List<AutoSaveNode>();
            var parentPath = System.IO.Path.GetDirectoryName(item.FullPath);
            if (parentPath != null && _autoSaveFolderNodesByPath.TryGetValue(parentPath, out var parentFolderNode))
            {
                node = parentFolderNode.PutChild(item, localModified);
            }
            else
            {
                node = AutoSaveItemRootNode.PutChild(item, localModified);
            }

            if (node.TargetType == TargetType.Folder)
            {
                // Indexes folders by their own FullPath so later children can find them. A later
                // folder at the same path replaces the earlier entry.
                _autoSaveFolderNodesByPath[node.Item.FullPath] = (AutoSaveFolderNode)node;
            }

            modifiedParents = localModified;

            return node;
        }

        /// <summary>
        /// Finds the parent folder from the directory part of record.Path and asks it to remove the
        /// child with record.Id, disposing the removed node. When the path has no directory part,
        /// the root node itself is returned as removed and disposed.
        /// </summary>
        public bool TryRemoveTreeRecord([NotNull] IAutoSaveRecord record, [CanBeNull] out AutoSaveNode removedNode, out IEnumerable<AutoSaveNode> modifiedParents)
        {
            if (record == null) throw new ArgumentNullException(nameof(record), "[NullGuard] record is null.");

            var parentPath = System.IO.Path.GetDirectoryName(record.Path);
            if (parentPath == null)
            {
                modifiedParents = Enumerable.Empty<AutoSaveNode>();
                removedNode = AutoSaveItemRootNode;
                if (removedNode == null) return false;
                AutoSaveItemRootNode.Dispose();
                return true;
            }

            if (_autoSaveFolderNodesByPath.TryGetValue(parentPath, out var folderNode))
            {
                var localModified = new List<AutoSaveNode>();
                if (folderNode.RemoveChild(record.Id, out removedNode, localModified))
                {
                    removedNode.Dispose();
                    modifiedParents = localModified;
                    return true;
                }
            }

            modifiedParents = Enumerable.Empty<AutoSaveNode>();
            removedNode = null;
            return false;
        }

        private void ClearTree()
        {
            // Clears the root's children and drops the root, so later puts are ignored until
            // Rebuild creates a new one.
            if (AutoSaveItemRootNode != null)
            {
                AutoSaveItemRootNode.ClearChildren();
                AutoSaveItemRootNode = null;
            }
            _autoSaveFolderNodesByPath.Clear();
        }

        #endregion

        #region List

        /// <summary>
        /// Orders by UserStatus, then TargetType, then SortDate in ascending UTC ticks. These keys
        /// can change, so a node must be removed and added again to move to its new position.
        /// </summary>
        private static readonly IComparer<AutoSaveNode> ListComparer =
            new ExpressionComparer<AutoSaveNode>((x, y) =>
            {
                var compareStatus = x.UserStatus.CompareTo(y.UserStatus);
                if (compareStatus != 0) return compareStatus;
                var compareTargetType = x.TargetType.CompareTo(y.TargetType);
                if (compareTargetType != 0) return compareTargetType;
                return x.SortDate.UtcTicks.CompareTo(y.SortDate.UtcTicks);
            });

        public RangeObservableCollection<AutoSaveNode> AutoSaveNodeList => _autoSaveNodeList;

        public bool TryGetAutoSaveListNode(long id, [CanBeNull] out AutoSaveNode node)
        {
            return _autoSaveNodesById.TryGetValue(id, out node);
        }

        private void AddListNode([NotNull] AutoSaveNode node)
        {
            if (node.Item != null)
            {
                _autoSaveNodesById[node.Item.Id] = node;
                _autoSaveNodeList.Add(node);
            }
        }

        private void PutListNode([NotNull] AutoSaveNode node, IEnumerable<AutoSaveNode> modifiedParents)
        {
            // Removing first and adding last places the node where its current keys belong. The id
            // index then points to this node instance, even if another instance had the same Id.
            RemoveListNode(node);
            ReconcileList(modifiedParents);
            AddListNode(node);
        }

        private bool RemoveListNode(AutoSaveNode node)
        {
            var found = false;

            // Removes the instance stored under the Id from the list, which may be a different
            // object from node.
            if (node.Item != null && _autoSaveNodesById.TryGetValue(node.Item.Id, out var matched))
            {
                _autoSaveNodesById.Remove(node.Item.Id);
                _autoSaveNodeList.Remove(matched);
                found = true;
            }

            return found;
        }

        private void ReconcileList(IEnumerable<AutoSaveNode> nodes)
        {
            // Re-inserts the given nodes so the sorted list reflects their current sort keys.

            // Note: this List is intentional since the item may not be in _autoSaveNodeList
            var added = new List<AutoSaveNode>();

            foreach (var node in nodes)
            {
                // Every listed node is removed before any is re-added.
                if (RemoveListNode(node)) added.Add(node);
            }

            foreach (var node in added)
            {
                AddListNode(node);
            }
        }

        private void ClearList()
        {
            _autoSaveNodeList.Clear();
            _autoSaveNodesById.Clear();
        }

        #endregion
    }
}

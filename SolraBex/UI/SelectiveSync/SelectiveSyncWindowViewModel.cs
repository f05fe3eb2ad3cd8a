/*
 * Backs the selective sync window. Refresh builds the folder tree once: after the root node, any
 * cold boot and any running change fetch are done, it turns node selection settings into
 * FolderTreeItems, links each one to its parent, initializes the root-level items and publishes
 * them sorted by name. Select all and unselect all set every root item, which cascades down the
 * tree. GetSelectiveSyncChanges walks the tree to collect dirty folders, reports a None, All or
 * Partial metric and commits the new states as the baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class SelectiveSyncWindowViewModel : ReactiveLiteObject
    {
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly INodeService _nodeService;
        private readonly IFolderColdBootInfo _folderColdBootInfo;
        private readonly ICloudDriveChangesService _changes;
        /// <summary>
        /// Shared with the UI binding through EnableCollectionSynchronization; code here that
        /// mutates SyncFolders takes it.
        /// </summary>
        private readonly object _itemsLock;
        private RangeObservableCollection<FolderTreeItem> _syncFolders;
        private bool _isLoading;
        /// <summary>
        /// Set before the first await, so a second Refresh returns at once, even while the first is
        /// still running or after it failed.
        /// </summary>
        private bool _isRefereshed;

        public SelectiveSyncWindowViewModel(ISelectiveSyncService selectiveSyncService, INodeService nodeService, IFolderColdBootInfo folderColdBootInfo,
                                            ICloudDriveChangesService changes, IBindingOperations bindingOperations)
        {
            _itemsLock = new object();

            _selectiveSyncService = selectiveSyncService ?? throw new ArgumentNullException(nameof(selectiveSyncService));
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _folderColdBootInfo = folderColdBootInfo ?? throw new ArgumentNullException(nameof(folderColdBootInfo));
            _changes = changes ?? throw new ArgumentNullException(nameof(changes));
            if (bindingOperations == null)
            {
                throw new ArgumentNullException(nameof(bindingOperations));
            }

            // Starts true so ToggleStateOfAllFolders ignores requests until Refresh has built the
            // tree.
            IsLoading = true;

            SyncFolders = new RangeObservableCollection<FolderTreeItem>();
            InvokeOnMainThread(() => bindingOperations.EnableCollectionSynchronization(SyncFolders, _itemsLock));
        }

        /// <summary>
        /// Disposing each root item disposes its whole subtree.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_itemsLock)
            {
                foreach (var child in SyncFolders)
                {
                    child.Dispose();
                }
                SyncFolders.Clear();
            }

            base.Dispose(disposing);
        }

        public async Task Refresh(SelectiveSyncWindowSource source, CancellationToken cancellationToken)
        {
            if (_isRefereshed)
            {
                // already called - leave
                return;
            }
            _isRefereshed = true;

            // Returns control to the caller before any loading work runs.
            await Task.Yield();

            IsLoading = true;

            // ConfigureAwait(false) lets the rest continue off the UI thread; the final update of
            // SyncFolders runs under the lock the UI binding also uses.
            var rootNode = await _nodeService.GetRootNode().ConfigureAwait(false);

            if (_folderColdBootInfo.IsColdBooting)
            {
                // Cancellation ends Refresh with an exception before any tree is built, and the
                // refresh flag prevents a retry.
                await _folderColdBootInfo.ColdBootingFinished.WaitAsync(cancellationToken).ConfigureAwait(false);
            }

            if (_changes.IsGettingChanges)
            {
                // Init is waiting for GetChangesInternal to finish, which retrieves SelectiveSync folder tree
                await _changes.GetLatestChanges().WaitAsync(cancellationToken).ConfigureAwait(false);
            }

            var nodeSettings    = _selectiveSyncService.GetNodeSelectionSettings();
            // When the window is opened from onboarding, every folder starts NotSelected
            // regardless of its stored setting. ToDictionary throws if two settings share a
            // NodeId.
            var items           = nodeSettings.ToDictionary(key => key.NodeId, value => new FolderTreeItem(value, ToSelectionState(source != SelectiveSyncWindowSource.Onboarding && value.IsSelected)));
            var rootLevelItems  = new List<FolderTreeItem>();

            foreach (var node in nodeSettings)
            {
                // Settings with no parent id are skipped, and a folder whose parent is missing
                // from the settings is left out of the tree.
                if (items.TryGetValue(node.NodeId, out var item) && node.ParentNodeId != null)
                {
                    if (node.ParentNodeId == rootNode.NodeId)
                    {
                        // Add the root level folders
                        rootLevelItems.Add(item);
                    }
                    else
                    {
                        // Child of a specific folder
                        if (items.TryGetValue(node.ParentNodeId, out var parentItem))
                        {
                            parentItem.Children.Add(item);
                            item.SetParent(parentItem);
                        }
                    }
                }
            }

            foreach (var item in rootLevelItems)
            {
                // Runs after all links exist, because Initialize derives each folder's state from
                // its complete subtree.
                item.Initialize();
            }

            lock (_itemsLock)
            {
                SyncFolders.Clear();
                // Initialize sorts only children, so root-level items are ordered here.
                SyncFolders.AddRange(rootLevelItems.OrderBy(n => n.Name));
            }

            IsLoading = false;
        }

        private static NodeSelectionState ToSelectionState(bool selected)
        {
            return selected ? NodeSelectionState.Selected : NodeSelectionState.NotSelected;
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public RangeObservableCollection<FolderTreeItem> SyncFolders
        {
            get => _syncFolders;
            set
            {
                this.RaiseAndSetIfChanged(ref _syncFolders, value);
            }
        }

        public void SelectAllFolders()
        {
            ToggleStateOfAllFolders(true);            
        }

        public void UnselectAllFolders()
        {
            ToggleStateOfAllFolders(false);
        }

        public SelectiveSyncChanges GetSelectiveSyncChanges()
        {
            var changes = new SelectiveSyncChanges();
            var checkedNodes = 0;
            var totalNodes = 0;

            foreach (var item in _syncFolders)
            {                
                GetSelectiveSyncChanges(item, changes, ref checkedNodes, ref totalNodes);
            }

            // Example: a partial root A with children B Selected and C NotSelected visits three
            // items, two of which carry the Selected flag, so the bucket is Partial.
            if (checkedNodes == 0)
            {
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncUpdate, 1L, "None");
            }
            else if (totalNodes == checkedNodes)
            {
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncUpdate, 1L, "All");
            }
            else
            {
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncUpdate, 1L, "Partial");
            }            

            return changes ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.UI.SelectiveSync.SelectiveSyncChanges Amazon.CloudDrive.UI.SelectiveSync.SelectiveSyncWindowViewModel::GetSelectiveSyncChanges()' is null.");
        }

        private static void GetSelectiveSyncChanges(FolderTreeItem item, SelectiveSyncChanges selectiveSyncChanges, ref int checkedCount, ref int totalCount)
        {            
            totalCount++;
            // Partial items count as checked because they carry the Selected flag.
            checkedCount += (item.State.HasFlag(NodeSelectionState.Selected)) ? 1 : 0;
            if (item.IsDirty)
            {                                  
                selectiveSyncChanges.AddChangedFolder(item);
            }

            // Only partial items are descended into; below a fully checked or unchecked folder,
            // descendants are not visited, listed or committed.
            if (item.IsChecked == null)
            {              
                if (item.Children != null)
                {
                    foreach (var child in item.Children)
                    {                        
                        GetSelectiveSyncChanges(child, selectiveSyncChanges, ref checkedCount, ref totalCount);
                    }
                }
            }

            // Update OriginalState to new State, so IsDirty is accurate when user hits Save again without exiting the dialog
            item.CommitState();
        }

        private void ToggleStateOfAllFolders(bool selectAll)
        {
            // Ignored until loading finishes.
            if (IsLoading)
            {
                return;
            }

            lock (_itemsLock)
            {
                foreach (var item in SyncFolders)
                {
                    // Each assignment cascades to all descendants; nothing is re-derived upward,
                    // because root items have no parent.
                    item.IsChecked = selectAll;
                }
            }
        }
    }
}

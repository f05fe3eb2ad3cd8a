/*
 * Models one folder in the selective sync picker as a tree node with a flag-based selection State
 * and an OriginalState baseline. Setting IsChecked pushes the new state down to every descendant,
 * then has the ancestors re-derive theirs from their children, so the tree stays consistent in
 * both directions. Initialize runs once the tree is wired: it derives states bottom-up, commits
 * the baseline and sorts by name. IsDirty reports a change here or in any ancestor.
 */
using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    public class FolderTreeItem : ReactiveLiteObject
    {
        /// <summary>
        /// Null for root-level folders; set after construction by SetParent and cleared on Dispose.
        /// </summary>
        [CanBeNull]
        private FolderTreeItem _parent;
        private bool _isExpanded;
        private bool _disposed;

        public Node Node { get; }

        public FolderTreeItem(Node node, NodeSelectionState state)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));


            Name = node.Name ?? Resources.Strings.clouddrive_desktop_clouddrivepicker_nonamefolder;

            Children = new RangeObservableCollection<FolderTreeItem>();

            IsExpanded = false;

            // Both start equal, so a new item is not dirty.
            OriginalState = state;
            State = state;
        }

        protected override void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops; descendants are disposed recursively and
            // Children is dropped.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.Dispose();
                }
            }

            Children?.Clear();
            Children = null;

            _parent = null;

            base.Dispose(disposing);
        }

        public void SetParent([CanBeNull] FolderTreeItem parent)
        {
            _parent = parent;
        }

        private void SetState(NodeSelectionState newState, bool updateChildren, bool updateParent)
        {
            // Returning early on an unchanged state also stops the recursive walks.
            if (newState == State)
            {
                return;
            }

            RaisePropertyChanging(nameof(IsChecked));

            State = newState;

            if (updateChildren)
            {
                foreach (var child in Children)
                {
                    child.SetState(newState, true, false);
                }
            }

            if (updateParent)
            {
                // The parent re-derives its state without reloading; if that state changes, its
                // own SetState carries the update further up.
                _parent?.VerifyCheckState(false);
            }

            RaisePropertyChanged(nameof(IsChecked));
        }

        public void Initialize()
        {
            // Reloading from db, mark all children dirty if necessary
            VerifyCheckState(true);

            CommitState();

            Sort();
        }

        /// <summary>
        /// Aggregation rules: a Selected item with any child not exactly Selected becomes partial;
        /// a NotSelected item with any selected or partial child becomes Selected, and partial
        /// unless every child is Selected; a partial item whose children are all Selected becomes
        /// Selected. Example: a NotSelected folder with one Selected and one NotSelected child
        /// becomes Selected|ChildNotSelected, so IsChecked reads null.
        /// </summary>
        private void VerifyCheckState(bool reloadingFromDb)
        {
            if (Children.Count == 0)
            {
                return;
            }

            var newState = State;

            var allChildrenSelected = true;
            var anyChildSelected = false;

            foreach (var child in Children)
            {
                // Only refresh state from cached Selective Sync state on setup
                if (reloadingFromDb)
                {
                    // Depth-first, so each child's state is final before it is aggregated here.
                    child.VerifyCheckState(true);
                }

                anyChildSelected = anyChildSelected ||
                                   child.State.HasFlag(NodeSelectionState.Selected) ||
                                   child.State.HasFlag(NodeSelectionState.ChildNotSelected);
                allChildrenSelected = allChildrenSelected && child.State == NodeSelectionState.Selected;
            }

            if (newState == NodeSelectionState.Selected && !allChildrenSelected)
            {
                newState |= NodeSelectionState.ChildNotSelected;
            }
            else if (newState == NodeSelectionState.NotSelected && anyChildSelected)
            {
                newState = NodeSelectionState.Selected;
                if (!allChildrenSelected)
                {
                    newState |= NodeSelectionState.ChildNotSelected;
                }
            }
            else if (newState.HasFlag(NodeSelectionState.ChildNotSelected) && allChildrenSelected)
            {
                newState = NodeSelectionState.Selected;
            }

            if (newState != State)
            {
                SetState(newState, false, true);
            }
        }

        private void Sort()
        {
            if (Children == null)
            {
                return;
            }

            foreach (var child in Children)
            {
                child?.Sort();
            }

            // Children are sorted after their own subtrees, ordered by Name.
            Children.Sort(n => n.Name);
        }


        public RangeObservableCollection<FolderTreeItem> Children { get; private set; }


        public string Name { get; }

        public bool IsDirty => HasSelectionStateChanged || IsParentDirty;

        public bool HasSelectionStateChanged => !OriginalState.Equals(State);

        /// <summary>
        /// Walks the parent chain on each read, so a change high up marks every descendant dirty.
        /// </summary>
        public bool IsParentDirty => _parent != null && _parent.IsDirty;

        public NodeSelectionState State { get; private set; }

        public NodeSelectionState OriginalState { get; private set; }

        public bool? IsChecked
        {
            get
            {
                // Only the exact single values map to true or false; any combination, such as
                // Selected|ChildNotSelected, reads as null.
                if (State == NodeSelectionState.NotSelected)
                {
                    return false;
                }
                else if (State == NodeSelectionState.Selected)
                {
                    return true;
                }

                return null;
            }
            set => SetState(ConvertIsChecked(value), true, true);
        }

        public void CommitState()
        {
            OriginalState = State;
        }

        private static NodeSelectionState ConvertIsChecked(bool? newState)
        {
            if (!newState.HasValue)
            {
                // Null means partial; assigning it copies the partial state onto every descendant
                // too.
                return NodeSelectionState.Selected | NodeSelectionState.ChildNotSelected;
            }

            if (!newState.Value)
            {
                return NodeSelectionState.NotSelected;
            }

            return NodeSelectionState.Selected;
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }
    }
}

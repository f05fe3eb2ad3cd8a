using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// A folder of the auto-save tree. Its children are kept in display order, and its status is
    /// the most pressing status among its own item and its children.
    /// </summary>
    public class AutoSaveFolderNode : AutoSaveNode
    {
        private readonly Dictionary<string, AutoSaveNode> _childrenByName =
            new Dictionary<string, AutoSaveNode>(StringComparer.CurrentCultureIgnoreCase);
        private TransferStatus _statusBloom;

        private AutoSaveFolderNode(string[] relativePathTokens, AutoSaveFolderNode parent)
            : base(relativePathTokens, parent)
        {
        }

        private AutoSaveFolderNode(AutoSaveItem item, AutoSaveFolderNode parent)
            : base(item, parent)
        {
            _statusBloom = item.Status;
        }

        public static AutoSaveFolderNode CreateRoot()
        {
            return new AutoSaveFolderNode(new string[0], null);
        }

        public SortedObservableCollection<AutoSaveNode> Children { get; } = new SortedObservableCollection<AutoSaveNode>(DefaultComparer);

        public override TransferStatus Status => _statusBloom.GetHighestPriorityStatus();

        public override UserStatus UserStatus => Status.ToUserStatus();

        public override string StatusString => Status.GetUploadString();

        public override string StatusToolTip => Status.GetUploadString();

        public override string DisplayStatusString => StatusString;

        /// <summary>
        /// Places the item below this folder, creating the folders between them as needed; an
        /// item already in the tree is updated in place. Folders whose status changed are added
        /// to dirtyNodes.
        /// </summary>
        [NotNull]
        public AutoSaveNode PutChild([NotNull] AutoSaveItem item, [NotNull] IList<AutoSaveNode> dirtyNodes)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (dirtyNodes == null) throw new ArgumentNullException(nameof(dirtyNodes));

            var tokens = item.RelativePath.Split(NodePathSeparators);
            // The backed-up folder's own item (relative path "") has no depth: its files go right below it.
            var depth = RelativePathTokens.Count(t => t.Length > 0);
            if (tokens.Length <= depth)
            {
                throw new InvalidOperationException($"{item.RelativePath} is not below {FriendlyName}");
            }

            _childrenByName.TryGetValue(tokens[depth], out var existing);
            if (tokens.Length > depth + 1)
            {
                if (!(existing is AutoSaveFolderNode folder))
                {
                    folder = new AutoSaveFolderNode(tokens.Take(depth + 1).ToArray(), this);
                    AddChild(tokens[depth], folder);
                }
                return folder.PutChild(item, dirtyNodes);
            }

            if (existing != null)
            {
                // Re-placed so the children stay in display order after the update.
                Children.Remove(existing);
                existing.Update(item, dirtyNodes);
                Children.Add(existing);
                (existing as AutoSaveFolderNode)?.RecomputeStatus(dirtyNodes);
                RecomputeStatus(dirtyNodes);
                return existing;
            }

            var node = item.TargetType == TargetType.Folder
                ? new AutoSaveFolderNode(item, this)
                : CreateFileNode(item, this);
            AddChild(tokens[depth], node);
            RecomputeStatus(dirtyNodes);
            return node;
        }

        public bool RemoveChild(long id, [CanBeNull] out AutoSaveNode removedNode, [NotNull] IList<AutoSaveNode> dirtyNodes)
        {
            if (dirtyNodes == null) throw new ArgumentNullException(nameof(dirtyNodes));

            var removed = Children.FirstOrDefault(c => c.Item != null && c.Item.Id == id);
            removedNode = removed;
            if (removed == null)
            {
                return false;
            }

            Children.Remove(removed);
            _childrenByName.Remove(_childrenByName.First(kv => kv.Value == removed).Key);
            RecomputeStatus(dirtyNodes);
            return true;
        }

        public void ClearChildren()
        {
            foreach (var folder in Children.OfType<AutoSaveFolderNode>())
            {
                folder.ClearChildren();
            }
            Children.Clear();
            _childrenByName.Clear();
            _statusBloom = Item?.Status ?? TransferStatus.None;
        }

        private void AddChild(string name, AutoSaveNode node)
        {
            _childrenByName[name] = node;
            Children.Add(node);
        }

        /// <summary>
        /// Recombines the children's statuses; on a change the folder is marked dirty and its
        /// parent recomputed in turn.
        /// </summary>
        public void RecomputeStatus([NotNull] IList<AutoSaveNode> dirtyNodes)
        {
            if (dirtyNodes == null) throw new ArgumentNullException(nameof(dirtyNodes));

            var bloom = Item?.Status ?? TransferStatus.None;
            foreach (var child in Children)
            {
                bloom |= child.Status;
            }

            var oldStatus = Status;
            _statusBloom = bloom;
            if (oldStatus == Status)
            {
                return;
            }

            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(UserStatus));
            RaisePropertyChanged(nameof(StatusString));
            RaisePropertyChanged(nameof(StatusToolTip));
            if (!dirtyNodes.Contains(this))
            {
                dirtyNodes.Add(this);
            }
            if (Parent != null)
            {
                // The parent keeps its children ordered, and the order depends on the status.
                Parent.Children.Remove(this);
                Parent.Children.Add(this);
                Parent.RecomputeStatus(dirtyNodes);
            }
        }
    }
}

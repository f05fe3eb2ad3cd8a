/*
 * Models one entry in a display tree of auto-save paths. A node is built either from path tokens
 * alone, which gives a folder with no item, or from an AutoSaveItem whose relative path and target
 * type it copies. Most display properties read through the current item and fall back to fixed
 * defaults when there is none. The node re-raises each of its item's PropertyChanged notifications
 * under the same name. Update swaps in a new item, disposes the old one and, if the transfer
 * status changed, asks the parent folder to recompute its status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public class AutoSaveNode : ReactiveLiteObject, IDisplayItem
    {
        /// <summary>
        /// Orders siblings with folders before files, then failed before not failed, then by
        /// FriendlyName using the current culture. For example, folder "b" sorts before file "a",
        /// and a failed file "z" sorts before a waiting file "a".
        /// </summary>
        public static readonly IComparer<AutoSaveNode> DefaultComparer =
            new ExpressionComparer<AutoSaveNode>((x, y) =>
            {
                if (x.TargetType != y.TargetType)
                {
                    return x.TargetType == TargetType.Folder ? -1 : 1;
                }
                
                // A node without an item reports UserStatus.Waiting, so it never counts as failed
                // here.
                bool xFailed = x.UserStatus == UserStatus.Failed;
                bool yFailed = y.UserStatus == UserStatus.Failed;
                if (xFailed && !yFailed)
                {
                    return -1;
                }
                else if (!xFailed && yFailed)
                {
                    return 1;
                }

                return x.FriendlyName.CompareTo(y.FriendlyName);
            });
        
        /// <summary>
        /// Only the platform's primary separator is used to split relative paths, so the alternate
        /// separator stays inside a token.
        /// </summary>
        protected static readonly char[] NodePathSeparators = { Path.DirectorySeparatorChar };

        private readonly TargetType _targetType;
        private readonly AutoSaveFolderNode _parent;
        /// <summary>
        /// This is the only mutable link to data; every Item-backed property changes when it is
        /// replaced.
        /// </summary>
        private AutoSaveItem _item;

        [CanBeNull]
        public AutoSaveItem Item
        {
            get => _item;
            // Beyond its own notification, the setter raises a notification for each property that
            // reads through Item, because none of them hold their own copy.
            private set
            {
                var oldItem = _item;
                this.RaiseAndSetIfChanged(ref _item, value);

                // Subscriptions move only when the reference really changed; assigning the same
                // item again leaves the single existing handler in place.
                if (!ReferenceEquals(oldItem, _item))
                {
                    if (oldItem != null)
                    {
                        oldItem.PropertyChanged -= ProxyPropertyChanged;
                    }
                    
                    RaisePropertyChanged(nameof(CanViewItem));
                    RaisePropertyChanged(nameof(FriendlyName));
                    RaisePropertyChanged(nameof(FullPath));
                    RaisePropertyChanged(nameof(Status));
                    RaisePropertyChanged(nameof(UserStatus));
                    RaisePropertyChanged(nameof(StatusString));
                    RaisePropertyChanged(nameof(StatusToolTip));
                    RaisePropertyChanged(nameof(DisplayStatusString));
                    RaisePropertyChanged(nameof(RemainingTimeInSeconds));
                    RaisePropertyChanged(nameof(Progress));
                    RaisePropertyChanged(nameof(SizeBytes));
                    RaisePropertyChanged(nameof(LastModifiedDate));
                    
                    // Item changes now surface on the node under the same property names through
                    // ProxyPropertyChanged.
                    _item.PropertyChanged += ProxyPropertyChanged;
                }
            }
        }

        [CanBeNull]
        public AutoSaveFolderNode Parent
        {
            get => _parent;
        }

        /// <summary>
        /// Lazy walk from the nearest parent up to the root; it is empty for a node without a
        /// parent.
        /// </summary>
        public IEnumerable<AutoSaveFolderNode> Parents
        {
            get => GetParentsIterator();
        }

        public TargetType TargetType
        {
            get => _targetType;
        }

        /// <summary>
        /// Folders show an empty size cell, since a folder without an item reports SizeBytes 0.
        /// </summary>
        public bool ShowEmptySize
        {
            get => _targetType == TargetType.Folder;
        }

        public bool CanViewItem
        {
            get => Item?.CanViewItem ?? false;
        }

        public bool ShowLastModifiedDate
        {
            get => Item != null;
        }

        /// <summary>
        /// Folder nodes built from tokens have no item, so they show their last path token: tokens
        /// {"Docs","Photos"} give "Photos". With no tokens the result is an empty string.
        /// </summary>
        public virtual string FriendlyName
        {
            get => Item?.FriendlyName ?? RelativePathTokens.LastOrDefault() ?? string.Empty;
        }

        public string FullPath
        {
            get => Item?.FullPath ?? string.Empty;
        }

        /// <summary>
        /// Without an item, progress reads as 1 (complete), and the remaining time below reads as
        /// -1 seconds.
        /// </summary>
        public double Progress
        {
            get => Item?.Progress ?? 1d;
        }

        public long SizeBytes
        {
            get => Item?.SizeBytes ?? 0;
        }

        public long Id
        {
            get => Item?.Id ?? 0;
        }

        public virtual TransferStatus Status
        {
            get => Item?.Status ?? TransferStatus.None;
        }

        public virtual UserStatus UserStatus
        {
            get => Item?.UserStatus ?? UserStatus.Waiting;
        }

        public TransferError ErrorCode
        {
            get => Item?.ErrorCode ?? TransferError.None;
        }

        public virtual string StatusString
        {
            get => Item?.StatusString;
        }

        public virtual string StatusToolTip
        {
            get => Item?.StatusToolTip;
        }

        public virtual string DisplayStatusString
        {
            get => Item?.DisplayStatusString;
        }

        public TimeSpan RemainingTimeInSeconds
        {
            get => Item?.RemainingTimeInSeconds ?? TimeSpan.FromSeconds(-1);
        }

        public DateTimeOffset LastModifiedDate
        {
            get => Item?.LastModifiedDate ?? DateTimeOffset.MinValue;
        }

        public DateTimeOffset SortDate
        {
            get => Item?.SortDate ?? DateTimeOffset.MinValue;
        }

        protected string[] RelativePathTokens { get; private set; }

        /// <summary>
        /// Folder node: it takes the tokens as given, is always of type Folder and starts with no
        /// item.
        /// </summary>
        protected AutoSaveNode(string[] relativePathTokens, AutoSaveFolderNode parent)
        {
            RelativePathTokens = relativePathTokens;
            _targetType = TargetType.Folder;
            _parent = parent;
        }

        /// <summary>
        /// Item node: it copies the item's path and type, and the assignment through the Item
        /// setter attaches the proxy handler.
        /// </summary>
        protected AutoSaveNode(AutoSaveItem item, AutoSaveFolderNode parent)
        {
            // With '\' as the separator, "Docs\a.txt" gives tokens {"Docs","a.txt"}.
            RelativePathTokens = item.RelativePath.Split(NodePathSeparators);
            _targetType = item.TargetType;
            _parent = parent;
            Item = item;
        }

        /// <summary>
        /// A null event is rejected even when there is no item; with no item, the call is dropped
        /// without error.
        /// </summary>
        void IDisplayItem.SubscribeForProgress(FileTransferProgressEvent p)
        {
            if (p == null) throw new ArgumentNullException(nameof(p));

            var item = Item;
            if (item == null)
            {
                return;
            }
            
            item.SubscribeForProgress(p);
        }

        /// <summary>
        /// Forwards the item's property name unchanged. For example, the item raising "Progress"
        /// makes the node raise "Progress".
        /// </summary>
        private void ProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        [NotNull]
        public virtual CloudDriveLink GetWebLink()
        {
            // It throws InvalidOperationException both when there is no item and when the item
            // returns no link.
            return Item?.GetWebLink() ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// The status is read before the swap so that old and new can be compared. dirtyNodes is
        /// passed to the parent, which can add to it.
        /// </summary>
        public void Update(AutoSaveItem item, IList<AutoSaveNode> dirtyNodes)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (dirtyNodes == null) throw new ArgumentNullException(nameof(dirtyNodes));

            var oldItemStatus = Status;
            // The old item is disposed before the setter unsubscribes from it.
            Item?.Dispose();
            Item = item;

            // For example, a node that had no item (status None) and receives an item in another
            // status triggers a recompute. An item with the same status does not.
            if (oldItemStatus != Item.Status)
            {
                Parent?.RecomputeStatus(dirtyNodes);
            }
        }

        protected bool IsRelativeTokenMatch(string[] pathTokens, int offset)
        {
            if (RelativePathTokens.Length <= offset)
            {
                return false;
            }
            
            // Only this node's token count is checked, so pathTokens must have an entry at offset
            // or the indexing throws.
            return RelativePathTokens[offset].Equals(pathTokens[offset], StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// This is a case-insensitive match of the whole path: {"Docs","A.txt"} matches
        /// {"docs","a.TXT"}, but {"Docs"} does not.
        /// </summary>
        protected bool IsRelativePathMatch(string[] pathTokens)
        {
            if (pathTokens.Length != RelativePathTokens.Length)
            {
                return false;
            }
            
            for (var j = 0; j < pathTokens.Length; j++)
            {
                if (!RelativePathTokens[j].Equals(pathTokens[j], StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only File items are accepted here; any other target type throws before a node is built.
        /// </summary>
        protected static AutoSaveNode CreateFileNode(AutoSaveItem item, AutoSaveFolderNode parent)
        {
            if (item.TargetType != TargetType.File)
            {
                throw new InvalidOperationException($@"Invalid {item.TargetType} detected while generating file {nameof(AutoSaveNode)}");
            }

            return new AutoSaveNode(item, parent);
        }

        private IEnumerable<AutoSaveFolderNode> GetParentsIterator()
        {
            var curr = Parent;
            while (curr != null)
            {
                yield return curr;
                curr = curr.Parent;
            }
        }

        /// <summary>
        /// The handler is removed before the item is disposed, so the item's notifications stop
        /// reaching this node first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && Item != null)
            {
                Item.PropertyChanged -= ProxyPropertyChanged;
                Item.Dispose();
            }
            
            base.Dispose(disposing);
        }
    }
}

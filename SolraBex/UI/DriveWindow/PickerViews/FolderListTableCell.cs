/*
 * Renders one row of a folder tree: an icon, the folder name and a small label with the folder's
 * size and item count. The icon is indented by Depth, which drives one leading constraint.
 * Assigning PathNode swaps a subscription to that node's property changes, and each change
 * refreshes the size label on the main-thread scheduler. The size label shows nothing when the
 * node's statistics have bailed, a formatted size and count once both are known, and a calculating
 * message otherwise. The text colour switches to white when the row's background style is
 * emphasized.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading;
    using UI.Helpers;
    using Amazon.CloudDrive.Helpers;

    using AppKit;
    using CoreGraphics;
    using JetBrains.Annotations;
    using Resources;
    using Services.CloudDrive.Model;

    public class FolderListTableCell : NSTableCellView
    {
        private NSImageView _iconImage;
        private NSTextField _folderNameLabel;
        private NSTextField _totalSizeLabel;
        /// <summary>
        /// _depth and _depthConstraint move together: the constraint's constant is always set from
        /// _depth in the Depth setter.
        /// </summary>
        private int _depth;
        private NSLayoutConstraint _depthConstraint;
        private PathNode _pathNode;
        private IDisposable _pathNodeSubscription;

        public FolderListTableCell()
        {
            Initialize();
        }

        /// <summary>
        /// Takes the rectangle enclosing the cell's Frame and both label frames, and reports that
        /// rectangle's size.
        /// </summary>
        public override CGSize IntrinsicContentSize
        {
            get
            {
                var baseSize = Frame;
                var folderNameSize = _folderNameLabel.Frame;
                var totalSizeSize = _totalSizeLabel.Frame;
                var combinedSize = baseSize
                    .UnionWith(folderNameSize)
                    .UnionWith(totalSizeSize);

                return combinedSize.Size;
            }
        }

        // Public
        public PathNode PathNode
        {
            get { return _pathNode; }
            // The old subscription is dropped before the field changes, so the previous node can
            // no longer rewrite this label. The label is then refreshed at once instead of waiting
            // for a property change. With null the cell is left unsubscribed and the label shows
            // the calculating text.
            set
            {
                UnsubscribePathNode();

                _pathNode = value;
                SubscribePathNode(_pathNode);

                UpdateSizeLabel();
            }
        }

        /// <summary>
        /// Any property change on the node, not only Size or Count, triggers a refresh of the size
        /// label.
        /// </summary>
        private void SubscribePathNode([CanBeNull]PathNode pathNode)
        {
            if (pathNode != null)
            {
                _pathNodeSubscription = pathNode.ObservableForAnyProperty()
                    .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                    .Subscribe(args =>
                    {
                        UpdateSizeLabel();
                    });
            }
        }

        private void UnsubscribePathNode()
        {
            // Takes the subscription and clears the field in one atomic step, so the subscription
            // is disposed at most once even if cleanup runs twice.
            Interlocked.Exchange(ref _pathNodeSubscription, null)?.Dispose();
        }

        public int Depth
        {
            get { return _depth; }
            // Indent is 25 points plus 20 per level: depth 0 gives 25 and depth 3 gives 25 + 60 =
            // 85. An unchanged value does nothing, and layout is forced right away so the icon
            // moves before the next redraw.
            set
            {
                if (value != _depth)
                {
                    _depth = value;
                    _depthConstraint.Constant = 25 + (_depth * 20);
                    LayoutSubtreeIfNeeded();
                    SetNeedsDisplayInRect(Bounds);
                }
            }
        }

        public string FolderName
        {
            get { return _folderNameLabel.StringValue; }
            set
            {
                _folderNameLabel.StringValue = value;
                LayoutSubtreeIfNeeded();
            }
        }

        public NSImage IconImage
        {
            get { return _iconImage.Image; }
            set
            {
                _iconImage.Image = value;
                LayoutSubtreeIfNeeded();
            }
        }

        /// <summary>
        /// StatsBailed wins over everything and blanks the label. Otherwise both Size and Count
        /// must be present: a node with Size set but Count still null shows the calculating text.
        /// With no node at all, the bailed flag defaults to false and the calculating branch is
        /// taken.
        /// </summary>
        private void UpdateSizeLabel()
        {
            var hasStatsBailed = _pathNode?.StatsBailed ?? false;
            
            if (hasStatsBailed)
            {
                _totalSizeLabel.StringValue = string.Empty;
            }
            else
            {
                if (_pathNode?.Size != null && _pathNode?.Count != null)
                {
                    var totalSize = _pathNode.Size.GetValueOrDefault();
                    var totalCount = _pathNode.Count.GetValueOrDefault();

                    // The size text is fed together with the localized item-count text into a
                    // second resource format string, so word order stays in the resources.
                    var fileSize = FileSize.ToString(totalSize);
                    var itemCountLocalized = string.Format(Strings.clouddrive_desktop_clouddrivepicker_items_count, totalCount);
                    var fileSizeAndCountFormatted = string.Format(Strings.clouddrive_desktop_clouddrivepicker_nodesizeformat, fileSize, itemCountLocalized);
                    _totalSizeLabel.StringValue = fileSizeAndCountFormatted;
                }
                else
                {
                    _totalSizeLabel.StringValue = Strings.clouddrive_desktop_clouddrivepicker_calculating;
                }
            }

            NeedsDisplay = true;
        }

        // Protected/Private
        private void Initialize()
        {
            _folderNameLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Identifier = nameof(_folderNameLabel),
                Font = NSFont.SystemFontOfSize(14),
                TextColor = UIExtensions.NormalFontColor,
            };

            _iconImage = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_iconImage),
            };

            // Starts with the calculating text, so a cell that never gets a PathNode still shows
            // it.
            _totalSizeLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Font = NSFont.SystemFontOfSize(10),
                TextColor = UIExtensions.NormalFontColor,
                Identifier = nameof(_iconImage),
                StringValue = Strings.clouddrive_desktop_clouddrivepicker_calculating,
            };

            AddSubview(_iconImage);
            AddSubview(_folderNameLabel);
            AddSubview(_totalSizeLabel);

            // The initial constant of 25 matches the default _depth of 0, so the Depth setter can
            // skip unchanged values without leaving the constraint stale.
            _depthConstraint = NSLayoutConstraint.Create(_iconImage, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 25);

            // The labels chain off the icon: the name is centred on the icon and starts 12 points
            // after it, and the size label shares the name's baseline and starts 12 points after
            // the name, so changing depth moves all three.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_iconImage, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_folderNameLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _iconImage, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_folderNameLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _iconImage, NSLayoutAttribute.Trailing, 1, 12),
                NSLayoutConstraint.Create(_totalSizeLabel, NSLayoutAttribute.Baseline, NSLayoutRelation.Equal, _folderNameLabel, NSLayoutAttribute.Baseline, 1, 0),
                NSLayoutConstraint.Create(_totalSizeLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _folderNameLabel, NSLayoutAttribute.Trailing, 1, 12),
                _depthConstraint
            });
        }

        public override NSBackgroundStyle BackgroundStyle
        {
            get
            {
                return base.BackgroundStyle;
            }

            // Emphasized is the style a selected row sets in DrawSelection; both labels turn white
            // for it and go back to the normal colour for any other style.
            set
            {
                base.BackgroundStyle = value;

                var textColor = UIExtensions.NormalFontColor;
                if(value == NSBackgroundStyle.Emphasized)
                {
                    textColor = NSColor.White;
                }

                _folderNameLabel.TextColor = textColor;
                _totalSizeLabel.TextColor = textColor;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the node subscription is released here; the subviews are left to the base
                // disposal.
                _pathNodeSubscription?.Dispose();
                _pathNodeSubscription = null;
            }
            base.Dispose(disposing);
        }
    }
}

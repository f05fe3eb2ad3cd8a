/*
 * A non-selectable, single-section collection view of recent upload tiles. Load hands a list to
 * the private data source and reloads. The data source turns each index into a RecentPhotoViewItem
 * refreshed with that upload and the view model's open command. The private flow layout computes
 * every item frame up front in PrepareLayout. It picks how many 150-point tiles fit the current
 * width with at least 2 points between them, then spreads the leftover width evenly as the gap.
 * Its content size becomes the view's intrinsic size, so auto layout grows the view to fit all
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    /// <summary>
    /// Custom view representing the view of recent photos, subclassed from NSCollectionView
    /// </summary>
    public class RecentPhotosView : NSCollectionView
    {
        #region Fields

        /// <summary>
        /// Passed on to the data source, which keeps only a weak reference to it.
        /// </summary>
        private readonly HomeTab.RecentUploadsViewModel _recentUploadsViewModel;
        /// <summary>
        /// Reuse identifier given to every item the data source makes or creates.
        /// </summary>
        public const string PhotoViewIdentifier = "PhotoViewIdentifier";

        #endregion

        #region Constructors

        public RecentPhotosView([NotNull] HomeTab.RecentUploadsViewModel recentUploadsViewModel)
        {
            if (recentUploadsViewModel == null)
            {
                throw new ArgumentNullException(nameof(recentUploadsViewModel));
            }

            _recentUploadsViewModel = recentUploadsViewModel;

            Initialize();
        }

        #endregion

        #region View Life-Cycle

        private void Initialize()
        {
            Identifier = "RecentPhotosView";
            TranslatesAutoresizingMaskIntoConstraints = false;

            // Tiles can't be selected; clicks are handled through each RecentPhotoView's OnClick
            // instead.
            AllowsMultipleSelection = false;
            Selectable = false;

            BackgroundColors = new[] { Amazon.CloudDrive.Helpers.UIExtensions.WindowChromeColor };

            DataSource = new RecentPhotosDataSource(_recentUploadsViewModel);
            CollectionViewLayout = new RecentPhotosFlowLayout();
        }

        /// <summary>
        /// In our current design, collection view is not used to recycle items (clear cell contents)
        /// so we must load all the data items in one go
        /// </summary>
        public void Load([NotNull] LimitedObservableLinkedList<HomeTab.RecentUpload> recentUploads)
        {
            if (recentUploads == null)
            {
                throw new ArgumentNullException(nameof(recentUploads));
            }

            // If DataSource has been replaced by another type, the call does nothing.
            var recentPhotosDataSource = DataSource as RecentPhotosDataSource;

            if (recentPhotosDataSource != null)
            {
                // The list is swapped before ReloadData, so the reload asks for the count and the
                // items from the new list.
                recentPhotosDataSource.Data = recentUploads;
                ReloadData();
            }
        }

        /// <summary>
        /// Auto layout sizes the view from the layout's precomputed content size, which is the
        /// value from the last PrepareLayout.
        /// </summary>
        public override CoreGraphics.CGSize IntrinsicContentSize => CollectionViewLayout.CollectionViewContentSize;
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DataSource?.Dispose();
                CollectionViewLayout?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// Places items left to right and wraps them into rows, with a fixed 5-point gap between
        /// rows and a computed gap between items that makes each row span the full width. All
        /// frames are computed in PrepareLayout and served from a cache.
        /// </summary>
        private class RecentPhotosFlowLayout : NSCollectionViewFlowLayout
        {
            private const float SpacingBetweenRows = 5;
            private const float InitialSpaceBetweenItems = 2;

            /// <summary>
            /// Set by PrepareLayout and returned as they are by the overrides, so they hold the
            /// last computed values.
            /// </summary>
            private float _preComputedInteritemSpacing;
            private CoreGraphics.CGSize _preComputedContentSize;
            private IDictionary<NSIndexPath, NSCollectionViewLayoutAttributes> _attributesCache;
            public override CoreGraphics.CGSize CollectionViewContentSize => _preComputedContentSize;
            public override CoreGraphics.CGSize ItemSize => RecentPhotoView.FixedContentSize;
            public override nfloat MinimumLineSpacing => SpacingBetweenRows;
            public override nfloat MinimumInteritemSpacing => _preComputedInteritemSpacing;

            /// <summary>
            /// Returns every cached frame that touches the requested rect, and throws if
            /// PrepareLayout has never built the cache.
            /// </summary>
            public override NSCollectionViewLayoutAttributes[] GetLayoutAttributesForElements(CoreGraphics.CGRect rect)
            {
                var attributesCache = _attributesCache;
                if (attributesCache == null)
                {
                    throw new InvalidOperationException("Layout attributes have not been prepared.");
                }

                var allAttributes = attributesCache.Values;
                if (allAttributes == null)
                {
                    throw new InvalidOperationException("Layout attributes have not been prepared.");
                }

                return allAttributes.Where(x => x.Frame.IntersectsWith(rect)).ToArray();
            }

            /// <summary>
            /// Looks up the frame that PrepareLayout cached for this index path.
            /// </summary>
            public override NSCollectionViewLayoutAttributes GetLayoutAttributesForItem([NotNull] NSIndexPath indexPath)
            {
                if (indexPath == null)
                {
                    throw new ArgumentNullException(nameof(indexPath));
                }

                return _attributesCache[indexPath] ?? throw new InvalidOperationException("No layout attributes for the item.");
            }

            public override bool ShouldInvalidateLayout(CoreGraphics.CGRect newBounds) => true; // Force impl to recompute layout always

            /// <summary>
            /// Rebuilds every frame for section 0 from the collection view's current width.
            /// </summary>
            public override void PrepareLayout()
            {
                // With no frame yet there is nothing to fit; the previous cache is kept, and if
                // none exists an empty one is created.
                if (CollectionView.Frame.Size == CoreGraphics.CGSize.Empty)
                {
                    _attributesCache = _attributesCache ?? new Dictionary<NSIndexPath, NSCollectionViewLayoutAttributes>();
                    return;
                }

                _attributesCache = _attributesCache ?? new Dictionary<NSIndexPath, NSCollectionViewLayoutAttributes>();
                // The cache is cleared rather than replaced, and all frames are regenerated for
                // the current item count.
                _attributesCache.Clear();
                _preComputedContentSize = CoreGraphics.CGSize.Empty;

                // Only section 0 is laid out, which matches the single section the data source
                // reports.
                var itemCount = CollectionView.GetNumberOfItems(0);
                _preComputedContentSize.Width = CollectionView.Frame.Width;

                // Calculate total items per row (and in effect how much X-Axis can be occupied in a row)
                var itemsPerRow = Math.Min(
                    (float)Math.Floor(_preComputedContentSize.Width / ItemSize.Width),
                    itemCount);

                // The minimum gap a row needs: 2 points between each pair of items.
                var preComputedInteritemSpacingDouble = (itemsPerRow - 1) * InitialSpaceBetweenItems;

                // Adjust items per row so that left over space can be evenly distributed
                // between items. By doing this we can ensure that row is filled (rendered items
                // do not overflow beyond container width). Initial set InterItemSpacing is used
                // as baseline to determine if total left over space can indeed be distributed or
                // not.
                var leftoverSpace = 0f;
                // Example: a width of 604 gives floor(604/150)=4 items per row and a baseline of
                // 3*2=6. The leftover 604-600=4 is below 6, so one item is dropped, leaving 3 per
                // row with 604-450=154 left over.
                while ((leftoverSpace = (float)(_preComputedContentSize.Width - (itemsPerRow * ItemSize.Width))) < preComputedInteritemSpacingDouble)
                {
                    itemsPerRow--;
                }

                // How much space can go between items?
                _preComputedInteritemSpacing = leftoverSpace / (itemsPerRow - 1);

                var x = 0.0f;
                var y = 0.0f;

                for (var i = 0; i < itemCount; i++)
                {
                    var point = new CoreGraphics.CGPoint(x, y);
                    var indexPath = NSIndexPath.FromItemSection(i, 0);
                    var layoutAttribute = NSCollectionViewLayoutAttributes.CreateForItem(indexPath);
                    layoutAttribute.Frame = new CoreGraphics.CGRect(point, ItemSize);

                    // Add attribute to cache for subsequent lookup (they're looked up for drawing)
                    _attributesCache[indexPath] = layoutAttribute;

                    // Advances past this tile and its gap.
                    x += (float)(ItemSize.Width + _preComputedInteritemSpacing);

                    // Wraps once x passes the width. At width 640 with 13.33 spacing, x reaches
                    // 653.33 after the fourth tile, so tiles 0-3 share row 0 and tile 4 starts at
                    // y=155. The i+1 check keeps y from moving on after the last tile.
                    if (i + 1 < itemCount && x > _preComputedContentSize.Width)
                    {
                        x = 0;
                        y += (float)(ItemSize.Height + MinimumLineSpacing);
                    }
                }

                // The height covers the last row. For 10 tiles at width 640 the last row starts at
                // y=310, giving a height of 460.
                _preComputedContentSize.Height = y + ItemSize.Height;
            }
        }

        /// <summary>
        /// Serves items from Data, the list assigned by Load, in a single section.
        /// </summary>
        private class RecentPhotosDataSource : NSCollectionViewDataSource
        {
            /// <summary>
            /// Weak so the data source doesn't keep the view model alive. Once the view model has
            /// been collected, GetItem returns null.
            /// </summary>
            private readonly WeakReference<HomeTab.RecentUploadsViewModel> _recentUploadsViewModel;

            public LimitedObservableLinkedList<HomeTab.RecentUpload> Data { get; set; }

            public RecentPhotosDataSource(HomeTab.RecentUploadsViewModel recentUploadsViewModel)
            {
                _recentUploadsViewModel = new WeakReference<HomeTab.RecentUploadsViewModel>(recentUploadsViewModel);
            }

            [CanBeNull]
            public override NSCollectionViewItem GetItem([NotNull] NSCollectionView collectionView, [NotNull] NSIndexPath indexPath)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                if (indexPath == null)
                {
                    throw new ArgumentNullException(nameof(indexPath));
                }

                if (!_recentUploadsViewModel.TryGetTarget(out var recentUploadsViewModel))
                {
                    return null;
                }

                try
                {
                    // Uses the item MakeItem returns for PhotoViewIdentifier when it is a
                    // RecentPhotoViewItem. Otherwise a new item is built with that identifier.
                    var item = collectionView.MakeItem(PhotoViewIdentifier, indexPath) as RecentPhotoViewItem
                               ?? new RecentPhotoViewItem()
                               {
                                   Identifier = PhotoViewIdentifier
                               };
                    // The item index is the position in Data. Refresh rebinds the item, which may
                    // be a reused one, to that upload and to the view model's OpenInWebCommand.
                    var recentUpload = Data.ElementAt((int)indexPath.Item);
                    item.Refresh(recentUpload, recentUploadsViewModel.OpenInWebCommand);
                    return item;
                }
                catch (Exception ex)
                {
                    // Any exception while fetching or binding the item is logged, and null is
                    // returned.
                    App.Logger.Error(ex, $"Failed to load image at path {indexPath.Item}");
                }

                return null;
            }

            public override nint GetNumberOfSections([NotNull] NSCollectionView collectionView)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                return 1;
            }

            public override nint GetNumberofItems([NotNull] NSCollectionView collectionView, nint section)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                // Zero items until Load has assigned Data.
                return Data?.Count ?? 0;
            }
        }
        #endregion
    }
}

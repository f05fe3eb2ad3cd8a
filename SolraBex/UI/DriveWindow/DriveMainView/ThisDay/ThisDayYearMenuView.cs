/*
 * Shows the years of the this-day view as a horizontal, single-selection strip of
 * ThisDayYearMenuButton items, one for each entry in ThisDayInfo.PhotoMetadatas. Initialize stores
 * the shared view model in ThisDayYearMenuViewItem's static field, installs a data source that
 * keeps only a weak reference to that view model, and sets a custom flow layout. The layout
 * computes fixed-width item frames once per layout pass and caches them, and the data source fills
 * each reused item with its year and the cached frame size. The data source also selects the item
 * that matches the view model's SelectedYearIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using static Amazon.CloudDrive.Helpers.UIExtensions;
using Amazon.CloudDrive.Services.Photos.Model;
using Serilog;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    public class ThisDayYearMenuView : NSCollectionView
    {
        private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;

        public ThisDayYearMenuView([NullGuard.NotNull] ThisDayPhotoViewModel thisDayPhotoViewModel)
        {
            this._thisDayPhotoViewModel = thisDayPhotoViewModel ?? throw new ArgumentNullException(nameof(thisDayPhotoViewModel));

            Initialize();
        }

        private void Initialize()
        {
            this.Identifier = "ThisDayYearMenuView";
            this.TranslatesAutoresizingMaskIntoConstraints = false;

            // Exactly one year is always selected: at most one by the multiple-selection setting,
            // and at least one because empty selection is not allowed.
            this.AllowsMultipleSelection = false;
            this.AllowsEmptySelection = false;
            this.Selectable = true;

            this.BackgroundColors = new NSColor[]
            {
                ThisDayPhotoCollectionBackground
            };

            // Every year item reads this static field when its selection changes, so it must be
            // set before any item can be selected.
            ThisDayYearMenuViewItem.thisDayPhotoViewModel = _thisDayPhotoViewModel;

            this.DataSource = new ThisDayYearMenuViewDatasource(_thisDayPhotoViewModel);

            // Items are 70 points wide with no gap between them, and the 10-point top and bottom
            // insets reduce item height.
            CollectionViewLayout = new CollectionViewFlowLayout
            {
                MinimumInteritemSpacing = 0,
                Width = 70,
                SectionInset = new NSEdgeInsets(10, 0, 10, 0)
            };
        }

        /// <summary>
        /// Holds the ThisDayInfo taken when it is constructed and answers the collection view's
        /// item count and item requests from it.
        /// </summary>
        private class ThisDayYearMenuViewDatasource : NSCollectionViewDataSource
        {
            /// <summary>
            /// Weak, so the data source does not keep the view model alive; when the model is gone,
            /// GetItem returns null.
            /// </summary>
            private readonly WeakReference<ThisDayPhotoViewModel> _thisDayPhotoViewModel;

            public ThisDayYearMenuViewDatasource(ThisDayPhotoViewModel thisDayPhotoViewModel)
            {
                this._thisDayPhotoViewModel = new WeakReference<ThisDayPhotoViewModel>(thisDayPhotoViewModel);
                ThisDayInfo = thisDayPhotoViewModel.ThisDayInfo;
            }
            
            public ThisDayInfo ThisDayInfo { get; set; }

            [CanBeNull]
            public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }
                if (indexPath == null)
                {
                    throw new ArgumentNullException(nameof(indexPath));
                }

                NSCollectionViewItem yearMenuViewItem = null;

                try
                {
                    // Will skip drawing any item if unable to reference the ThisDayPhotoViewModel, to avoid errors with initializing selection state
                    if (!_thisDayPhotoViewModel.TryGetTarget(out var viewModel))
                    {
                        App.Logger.Warning($"Failed to load ThisDayPhotoViewModel to create item at index: {indexPath.Item} | Avoiding drawing this item since Selection State cannot be initialized properly");
                        return null;
                    }
                    
                    if (ThisDayInfo != null)
                    {
                        // Reads the frame cached by CollectionViewFlowLayout for this index path
                        // so the button can report that size as its intrinsic size.
                        var layoutAttributes = collectionView.GetLayoutAttributes(indexPath);
                        // First throws on an empty PhotoCollection; the catch below then logs and
                        // returns null, because no item has been assigned by then.
                        var nodeId = ThisDayInfo.PhotoMetadatas[(int)indexPath.Item].PhotoCollection.First().NodeId;

                        // Reuses a registered item when one is available and otherwise builds a
                        // new one.
                        yearMenuViewItem = collectionView.MakeItem(ThisDayYearMenuViewItems.ThisDayYearMenuItemIdentifier, indexPath) as ThisDayYearMenuViewItem
                                           ?? ThisDayYearMenuViewItems.GenerateItem();

                        if (yearMenuViewItem.View is ThisDayYearMenuButton view)
                        {
                            view.Refresh(ThisDayInfo.PhotoMetadatas[(int)indexPath.Item].Year, (int)indexPath.Item,
                                layoutAttributes.Frame.Size);
                        }

                        // Only when nothing is selected yet does the item for SelectedYearIndex
                        // get selected. Setting Selected on the item also runs
                        // SwitchCollectionCommand for that year.
                        if (collectionView.SelectionIndexes.Count() == 0 && (int)indexPath.Item == viewModel.SelectedYearIndex)
                        {
                            var selectionIndexPaths = new NSSet<NSIndexPath>(indexPath);
                            collectionView.SelectItems(selectionIndexPaths, NSCollectionViewScrollPosition.Left);
                            yearMenuViewItem.Selected = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    App.Logger.Error(e, "Failed to load year text from ThisDayInfo");
                    return yearMenuViewItem;
                }

                return yearMenuViewItem;
            }

            public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                var numOfItems = 0;

                if (ThisDayInfo != null)
                {
                    // Yields zero items when ThisDayInfo is null.
                    numOfItems = ThisDayInfo.PhotoMetadatas.Count();
                }

                return numOfItems;
            }
        }

        /// <summary>
        /// Not all collection views can use the stock NSCollectionViewFlowLayout, specifically since
        /// we want to have a scroll bar. this class customized CollectionViewFlowLayout to allow the ScrollDirection
        /// and MiniumLineSpacing to be set.
        /// </summary>
        private class CollectionViewFlowLayout : NSCollectionViewFlowLayout
        {
            /// <summary>
            /// Filled in PrepareLayout and returned as-is by ItemSize and
            /// CollectionViewContentSize.
            /// </summary>
            private CGSize _preComputedItemSize;
            private CGSize _preComputedContentSize;
            private IDictionary<NSIndexPath, NSCollectionViewLayoutAttributes> _attributesCache;

            /// <summary>
            /// Falls back to CGRect.Empty, whose height is zero, when there is no enclosing scroll
            /// view.
            /// </summary>
            private CGRect _enclosingScrollViewFrame => CollectionView?.EnclosingScrollView?.Frame ?? CGRect.Empty;

            public float Width { get; set; }

            /// <summary>
            /// Fixed to horizontal so the years scroll sideways.
            /// </summary>
            public override NSCollectionViewScrollDirection ScrollDirection
            {
                get { return NSCollectionViewScrollDirection.Horizontal; }
            }

            public override nfloat MinimumLineSpacing
            {
                get { return 0; }
            }

            public override CGSize CollectionViewContentSize => _preComputedContentSize;

            public override CGSize ItemSize => _preComputedItemSize;

            //https://developer.apple.com/documentation/appkit/nscollectionviewlayout/1431743-preparelayout?language=objc
            public override void PrepareLayout()
            {
                if (CollectionView == null) return;

                var numberOfItems = CollectionView.GetNumberOfItems(0);
                _preComputedItemSize.Width = Width;
                // Items fill the scroll view's height minus the insets. For example, a height of
                // 60 with insets of 10 and 10 gives items 40 points tall.
                _preComputedItemSize.Height = _enclosingScrollViewFrame.Height - (SectionInset.Top + SectionInset.Bottom);
                _preComputedContentSize.Height = _enclosingScrollViewFrame.Height;


                // For example, 5 years at 70 points with no spacing need a content width of 350.
                var collectionViewContentWidth = (nfloat)numberOfItems * (_preComputedItemSize.Width + MinimumInteritemSpacing);
                _attributesCache = _attributesCache ?? new Dictionary<NSIndexPath, NSCollectionViewLayoutAttributes>();
                // The cache is emptied on each pass so frames of items that no longer exist do not
                // remain.
                _attributesCache.Clear();
                PrepareItemsLayout(numberOfItems, 0);
                // The content is never narrower than the collection view itself, so 350 points of
                // items in a 500-point view give a content width of 500.
                _preComputedContentSize.Width = (nfloat)Math.Max(collectionViewContentWidth, CollectionView.Frame.Width);
            }

            //https://developer.apple.com/documentation/appkit/nscollectionviewlayout/1431830-layoutattributesforelementsinrect?language=objc
            public override NSCollectionViewLayoutAttributes[] GetLayoutAttributesForElements(CGRect rect)
            {
                // Returns the cached frames that overlap the requested rect, and throws if no
                // layout pass has filled the cache yet.
                return _attributesCache?.Values?.Where(x => x.Frame.IntersectsWith(rect)).ToArray()
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSCollectionViewLayoutAttributes[] Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay.ThisDayYearMenuView/CollectionViewFlowLayout::GetLayoutAttributesForElements(CoreGraphics.CGRect)' is null.");
            }

            //https://developer.apple.com/documentation/appkit/nscollectionviewlayout/1431797-layoutattributesforitematindexpath?language=objc
            public override NSCollectionViewLayoutAttributes GetLayoutAttributesForItem(NSIndexPath indexPath)
            {
                if (indexPath == null)
                {
                    throw new ArgumentNullException(nameof(indexPath));
                }

                return _attributesCache[indexPath]
                    ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSCollectionViewLayoutAttributes Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay.ThisDayYearMenuView/CollectionViewFlowLayout::GetLayoutAttributesForItem(Foundation.NSIndexPath)' is null.");
            }

            //https://developer.apple.com/documentation/appkit/nscollectionviewlayout/1431864-shouldinvalidatelayoutforboundschange?language=objc
            public override bool ShouldInvalidateLayout(CGRect newBounds)
            {
                // Returning true recomputes all frames on every bounds change, so item height
                // follows the scroll view's height.
                return true;
            }

            /// <summary>
            /// Places items left to right from initialX, each at the top inset and one item width
            /// plus spacing after the last. For example, item 2 starts at x = 140 when items are 70
            /// wide.
            /// </summary>
            private void PrepareItemsLayout(nint numberOfItems, nfloat initialX)
            {
                var indexX = initialX;
                for (var i = 0; i < numberOfItems; i++)
                {
                    var itemOrigin = new CGPoint(indexX, SectionInset.Top);
                    var indexPath = NSIndexPath.FromItemSection(i, 0);
                    var itemAttributes = NSCollectionViewLayoutAttributes.CreateForItem(indexPath);
                    itemAttributes.Frame = new CGRect(itemOrigin, _preComputedItemSize);
                    _attributesCache[indexPath] = itemAttributes;

                    indexX += _preComputedItemSize.Width + MinimumInteritemSpacing;
                }
            }
        }
    }
}

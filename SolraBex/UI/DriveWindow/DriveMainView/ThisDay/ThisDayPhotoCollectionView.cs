/*
 * Shows a single horizontal row of photo cards for the view model's selected year, with optional
 * page buttons and observables for the left and right arrow keys. The owner sets StartPhotoIndex
 * and SelectedIndex and calls RefreshDataSource, which copies both into the private data source
 * and reloads. The data source then maps each item position to photo StartPhotoIndex plus that
 * position, records the index path for RefreshThumbnail, and selects the card whose photo index
 * equals SelectedIndex. The nested flow layout places every item at a fixed width along one row.
 * AddButtons must run before the page-button observables are non-null and before StartPhotoIndex
 * can change button visibility.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Subjects;
using AppKit;
using Foundation;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.Services.Photos;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    public class ThisDayPhotoCollectionView : NSCollectionView
    {
        /// <summary>
        /// Card pitch used to count the visible cards: the layout's item width of 120 plus its
        /// spacing of 10.
        /// </summary>
        private const float CardItemWidth = 130;
        /// <summary>
        /// Raised from KeyDown and disposed in Dispose.
        /// </summary>
        private readonly Subject<Unit> _onLeftArrowPressed;
        private readonly Subject<Unit> _onRightArrowPressed;
        [NotNull] private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;

        private ThisDayPhotoViewImageButton _previousPageButton;
        private ThisDayPhotoViewImageButton _nextPageButton;

        /// <summary>
        /// The setter hides the previous button at 0. It hides the next button when the remaining
        /// photos fit on screen: with TotalCount 12, a start of 8 and a width of 520 (4 shown), 12
        /// − 8 = 4 ≤ 4, so next is hidden. This uses TotalCount, whereas AddButtons counts
        /// PhotoCollection.
        /// </summary>
        public int StartPhotoIndex
        {
            get => _startPhotoIndex;
            set
            {
                _startPhotoIndex = value;

                if (_previousPageButton != null)
                {
                    if (_startPhotoIndex == 0)
                    {
                        _previousPageButton.Hidden = true;
                    }
                    else
                    {
                        _previousPageButton.Hidden = false;
                    }
                }

                if (_nextPageButton != null)
                {
                    if (_thisDayPhotoViewModel.ThisDayInfo.PhotoMetadatas[YearIndex].TotalCount - _startPhotoIndex <=
                        GetDisplayedPhotoNumber())
                    {
                        _nextPageButton.Hidden = true;
                    }
                    else
                    {
                        _nextPageButton.Hidden = false;
                    }
                }
            }
        }

        public int YearIndex => _thisDayPhotoViewModel.SelectedYearIndex;

        #region Observables

        /// <summary>
        /// Both page-button observables are null until AddButtons runs and again after Dispose.
        /// </summary>
        public IObservable<Unit> PreviousPageButtonClick => _previousPageButton?.AsObservable();

        public IObservable<Unit> NextPageButtonClick => _nextPageButton?.AsObservable();

        public IObservable<Unit> LeftArrowPressed => _onLeftArrowPressed;

        public IObservable<Unit> RightArrowPressed => _onRightArrowPressed;
        #endregion

        #region Collection View Configuration

        /// <summary>
        /// An absolute photo index within the year's collection, not an item position; it reaches
        /// the data source only through RefreshDataSource.
        /// </summary>
        public int SelectedIndex { get; set; }
        private ThisDayPhotoCollectionViewDatasource _dataSource;
        private int _startPhotoIndex;

        #endregion

        public ThisDayPhotoCollectionView(ThisDayPhotoViewModel thisDayPhotoViewModel)
        {
            if (thisDayPhotoViewModel == null)
            {
                throw new ArgumentNullException(nameof(thisDayPhotoViewModel));
            }

            _onLeftArrowPressed = new Subject<Unit>();
            _onRightArrowPressed = new Subject<Unit>();

            _thisDayPhotoViewModel = thisDayPhotoViewModel;
            Initialize();
        }

        /// <summary>
        /// Sets the static view model on ThisDayPhotoCardItem, so cards made by any instance use
        /// this view's model. The data source starts with StartPhotoIndex and SelectedIndex, which
        /// are both still 0 here.
        /// </summary>
        void Initialize()
        {
            Identifier = "ThisDayPhotoCollectionView";
            WantsLayer = true;
            base.TranslatesAutoresizingMaskIntoConstraints = false;
            AllowsMultipleSelection = false;
            AllowsEmptySelection = true;
            Selectable = true;
            BackgroundColors = new[] { UIExtensions.ThisDayPhotoCollectionBackground };

            ThisDayPhotoCardItem.thisDayPhotoViewModel = _thisDayPhotoViewModel;
            DataSource = _dataSource = new ThisDayPhotoCollectionViewDatasource(_thisDayPhotoViewModel, StartPhotoIndex, SelectedIndex);

            // Width 120 and spacing 10 must stay in step with CardItemWidth, which
            // GetDisplayedPhotoNumber relies on.
            CollectionViewLayout = new CollectionViewFlowLayout
            {
                MinimumInteritemSpacing = 10,
                Width = 120,
                SectionInset = new NSEdgeInsets(5, 0, 5, 0)
            };
        }

        /// <summary>
        /// Returns floor(frame width / 130): a width of 400 gives 3, and a zero-width frame gives
        /// 0.
        /// </summary>
        public int GetDisplayedPhotoNumber()
        {
            var width = Frame.Size.Width;
            return Convert.ToInt32(Math.Floor(width / CardItemWidth));
        }

        /// <summary>
        /// NSIndexPaths is cleared before reloading because GetItem adds paths again as items are
        /// requested; stale entries would make RefreshThumbnail reload the wrong positions.
        /// </summary>
        public void RefreshDataSource()
        {
            _dataSource.StartPhotoIndex = StartPhotoIndex;
            _dataSource.SelectedIndex = SelectedIndex;
            _dataSource.NSIndexPaths.Clear();

            ReloadData();
        }

        /// <summary>
        /// Takes an absolute photo index and turns it into a list position. With a start of 6 and 4
        /// recorded paths, indices 6 to 9 reload the path at thumbnailIndex − 6, and anything
        /// outside that range is ignored.
        /// </summary>
        public void RefreshThumbnail(int thumbnailIndex)
        {
            // If index is in displayed thumbnail range, update / refresh the thumbnail
            if (thumbnailIndex >= StartPhotoIndex && thumbnailIndex - StartPhotoIndex < _dataSource.NSIndexPaths.Count)
            {
                ReloadItems(new NSSet<NSIndexPath>(_dataSource.NSIndexPaths[thumbnailIndex - StartPhotoIndex]));
            }
        }

        /// <summary>
        /// Adds the page buttons as subviews pinned to the leading and trailing edges and centred
        /// vertically.
        /// </summary>
        public void AddButtons()
        {
            _previousPageButton = new ThisDayPhotoViewImageButton(Images.Assets[ImageType.PreviousArrowGray],
                new CGSize(20, 30), 
                new CGSize(50, 67.5)
            );
            AddSubview(_previousPageButton);
            AddConstraints(new[]
            {
                _previousPageButton.SameLeadingAs(this),
                _previousPageButton.CenteredVertically(this)
            });

            _nextPageButton = new ThisDayPhotoViewImageButton(Images.Assets[ImageType.NextArrowGray],
                new CGSize(20, 30),
                new CGSize(50, 67.5)
            );
            AddSubview(_nextPageButton);
            AddConstraints(new[]
            {
                _nextPageButton.SameTrailingAs(this),
                _nextPageButton.CenteredVertically(this)
            });

            // Previous starts hidden because paging begins at the current start. If ThisDayInfo is
            // null, the lifted int? comparison is false, so the next button stays visible.
            _previousPageButton.Hidden = true;
            if (_thisDayPhotoViewModel.ThisDayInfo?.PhotoMetadatas[YearIndex].PhotoCollection
                    .Count() - _startPhotoIndex <= GetDisplayedPhotoNumber())
            {
                _nextPageButton.Hidden = true;
            }
        }

        /// <summary>
        /// Left and right arrows are routed to the subjects instead of base.KeyDown, so the default
        /// key handling for those two keys does not run; other keys fall through.
        /// </summary>
        public override void KeyDown(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            switch ((NSKey)theEvent.KeyCode)
            {
                case NSKey.LeftArrow:
                    _onLeftArrowPressed.OnNext(Unit.Default);
                    break;
                case NSKey.RightArrow:
                    _onRightArrowPressed.OnNext(Unit.Default);
                    break;
                default:
                    base.KeyDown(theEvent);
                    break;
            }
        }

        /// <summary>
        /// Buttons and subjects are disposed only when disposing is true, but the button references
        /// are cleared in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _previousPageButton?.Dispose();
                _nextPageButton?.Dispose();
                _onLeftArrowPressed?.Dispose();
                _onRightArrowPressed?.Dispose();
            }

            _previousPageButton = null;
            _nextPageButton = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Supplies the cards for the selected year. NSIndexPaths holds each path GetItem produced
        /// since the last RefreshDataSource.
        /// </summary>
        private class ThisDayPhotoCollectionViewDatasource : NSCollectionViewDataSource
        {
            private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;

            public ThisDayPhotoCollectionViewDatasource(ThisDayPhotoViewModel thisDayPhotoViewModel, int startPhotoIndex = 0, int selectedIndex = 0)
            {
                _thisDayPhotoViewModel = thisDayPhotoViewModel;
                StartPhotoIndex = startPhotoIndex;
                SelectedIndex = selectedIndex;

                NSIndexPaths = new List<NSIndexPath>();
            }

            public int StartPhotoIndex { get; set; }
            public int SelectedIndex { get; set; }

            public int YearIndex => _thisDayPhotoViewModel.SelectedYearIndex;

            public List<NSIndexPath> NSIndexPaths { get; set; }

            public ThisDayInfo ThisDayInfo => _thisDayPhotoViewModel.ThisDayInfo;

            /// <summary>
            /// Builds items only for positions below half of MaxThumbnailsPerBatch and leaves item
            /// null otherwise. Any exception, including ElementAt running past the end of the
            /// collection, is logged and the method returns null.
            /// </summary>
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

                NSCollectionViewItem item = null;

                try
                {
                    // With MaxThumbnailsPerBatch 20, positions 0 to 9 are built.
                    if (ThisDayInfo != null && indexPath.Item < _thisDayPhotoViewModel.MaxThumbnailsPerBatch / 2)
                    {
                        //Index path for refreshing item later (i.e when pressing right arrow key)
                        NSIndexPaths.Add(indexPath);

                        //Get photos for year index
                        var metadata = ThisDayInfo.PhotoMetadatas[YearIndex];
                        // Offsets the position by StartPhotoIndex: item 2 with a start of 6 shows
                        // photo 8.
                        ThisDayPhotoInfo photo =
                            metadata.PhotoCollection.ElementAt((int) indexPath.Item + StartPhotoIndex);
                        NSCollectionViewLayoutAttributes layoutAttributes =
                            collectionView.GetLayoutAttributes(indexPath);

                        //Create item for indexpath and set properties of item
                        item = collectionView.MakeItem("ThisDayPhotoCardIdentifier", indexPath) as ThisDayPhotoCardItem
                               ?? ThisDayPhotoCollectionViewItems.GenerateItem();

                        //Set Property of ThisDayPhotoCardView
                        if (item.View is ThisDayPhotoCardView thisDayPhotoCardView)
                        {
                            // Passes the absolute photo index, not the item position, along with
                            // the size the layout assigned to this path.
                            thisDayPhotoCardView.Refresh(
                                photo,
                                (int) indexPath.Item + StartPhotoIndex,
                                layoutAttributes.Frame.Size);
                        }
                    }

                    //Select a item in collectionview and raise event to update UI
                    if (indexPath.Item + StartPhotoIndex == SelectedIndex)
                    {
                        var sItem = new NSSet<NSIndexPath>(indexPath);
                        collectionView.SelectItems(sItem, NSCollectionViewScrollPosition.Left);
                        item.Selected = true;
                    }
                }
                catch (Exception e)
                {
                    App.Logger.Error(e, $"Failed to load item at index: {indexPath.Item}");
                    return null;
                }

                return item;
            }

            /// <summary>
            /// Count is the year's photo count minus StartPhotoIndex, or 0 when ThisDayInfo is
            /// null; it can exceed the positions GetItem actually builds.
            /// </summary>
            public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                int itemCount = 0;
                if (ThisDayInfo != null)
                {
                    itemCount = ThisDayInfo.PhotoMetadatas[YearIndex].PhotoCollection.Count() -
                                StartPhotoIndex;
                }
                return itemCount;
            }
        }

        /// <summary>
        /// A single-row layout that precomputes every item frame in PrepareLayout and serves them
        /// from a cache.
        /// </summary>
        private class CollectionViewFlowLayout : NSCollectionViewFlowLayout
        {
            public float Width { get; set; }
            private CGSize _preComputedItemSize;
            private CGSize _preComputedContentSize;

            private IDictionary<NSIndexPath, NSCollectionViewLayoutAttributes> _attributesCache;

            public override nfloat MinimumLineSpacing => 0;

            public override CGSize CollectionViewContentSize => _preComputedContentSize;

            public override CGSize ItemSize => _preComputedItemSize;

            /// <summary>
            /// Item height is the frame height minus insets of 5 top and 5 bottom; content height
            /// is the full frame height.
            /// </summary>
            public override void PrepareLayout()
            {
                if (CollectionView == null)
                {
                    return;
                }

                nint numberOfItems = CollectionView.GetNumberOfItems(0);

                // Calculate item size
                _preComputedItemSize.Width = Width;
                _preComputedItemSize.Height = CollectionView.Frame.Height - SectionInset.Top - SectionInset.Bottom;
                _preComputedContentSize.Height = CollectionView.Frame.Height;

                // Each item takes width plus spacing, so 8 items give 8 × 130 = 1040.
                nfloat contentAreaWidth = (nfloat) numberOfItems * (_preComputedItemSize.Width + MinimumInteritemSpacing);

                // The cache is rebuilt on every pass because ShouldInvalidateLayout always returns
                // true, so each bounds change triggers a new layout.
                _attributesCache = _attributesCache ?? new Dictionary<NSIndexPath, NSCollectionViewLayoutAttributes>();
                _attributesCache.Clear();

                PrepareItemsLayout(numberOfItems, (nfloat) 0);

                // Content is never narrower than the view, so a short row still fills the frame.
                _preComputedContentSize.Width = (nfloat) Math.Max(contentAreaWidth, CollectionView.Frame.Width);
            }

            /// <summary>
            /// Returns null before the first PrepareLayout has built the cache.
            /// </summary>
            public override NSCollectionViewLayoutAttributes[] GetLayoutAttributesForElements(CGRect rect)
            {
                return _attributesCache?.Values?.Where(x => x.Frame.IntersectsWith(rect))?.ToArray();
            }

            public override NSCollectionViewLayoutAttributes GetLayoutAttributesForItem(NSIndexPath indexPath)
            {
                if (indexPath == null)
                {
                    throw new ArgumentNullException(nameof(indexPath));
                }

                // The dictionary indexer throws for a path that PrepareLayout did not cache.
                return _attributesCache[indexPath];
            }

            public override bool ShouldInvalidateLayout(CGRect newBounds)
            {
                return true;
            }

            /// <summary>
            /// Item i sits at x = initialX + i × 130 and y = SectionInset.Top (5), all in section
            /// 0.
            /// </summary>
            private void PrepareItemsLayout(nint numberOfItems, nfloat initialX)
            {
                nfloat x = initialX;

                for (var i = 0; i < numberOfItems; i++)
                {
                    var itemPosition = new CGPoint(x, SectionInset.Top);

                    var indexPath = NSIndexPath.FromItemSection(i, 0);
                    var itemLayoutAttributes = NSCollectionViewLayoutAttributes.CreateForItem(indexPath);
                    itemLayoutAttributes.Frame = new CGRect(itemPosition, _preComputedItemSize);

                    _attributesCache[indexPath] = itemLayoutAttributes;

                    x += _preComputedItemSize.Width + MinimumInteritemSpacing;
                }
            }
        }
    }
}

/*
 * Shows a horizontal carousel of cards: a "this day" card first, then up to three story cards, and
 * a card for more stories when there are over three stories. The view owns a private data source
 * that keeps the story collection and this-day info, and it reads the view model through a weak
 * reference to build each card. Each Load call swaps one of those inputs and reloads the whole
 * collection. Scroll moves one item past the visible edge with a short animation. On explicit
 * dispose the view releases its data source and layout.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Helpers;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.Delighters;
using Amazon.CloudDrive.UI.Controls.Carousel;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;


namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    public class DelightersCarouselView : NSCollectionView
    {
        /// <summary>
        /// Held strongly here and handed to the data source during Initialize, which only keeps a
        /// weak reference to it.
        /// </summary>
        readonly DelightersViewModel _delightersViewModel;

        public DelightersCarouselView(DelightersViewModel delightersViewModel)
        {
            // Assigned before Initialize because Initialize builds the data source from this view
            // model.
            _delightersViewModel = delightersViewModel ?? throw new ArgumentNullException("delightersViewModel", "[NullGuard] delightersViewModel is null.");
            Initialize();
        }

        /// <summary>
        /// Null is accepted and makes item 0 an empty this-day card with a browse-and-backup action
        /// instead of a filled one.
        /// </summary>
        public void Load([CanBeNull] ThisDayInfo thisDayInfo)
        {
            // The cast relies on Initialize having set DataSource to the private data source type;
            // after Dispose, DataSource is null and so is this cast.
            var datasource = DataSource as DelightersCarouselViewDatasource;
            datasource.ThisDayInfo = thisDayInfo;
            ReloadData();
        }

        /// <summary>
        /// The new collection replaces the one read from the view model at construction, and the
        /// item count is recalculated on the reload.
        /// </summary>
        public void Load(SortedObservableCollection<StoryInfo> storyInfos)
        {
            if (storyInfos == null)
                throw new ArgumentNullException("storyInfos", "[NullGuard] storyInfos is null.");

            var datasource = DataSource as DelightersCarouselViewDatasource;
            datasource.StoryInfos = storyInfos;
            ReloadData();
        }

        public void Scroll(NavDirection navDirection)
        {
            // Takes the layout attributes of the currently visible items, so scrolling is relative
            // to what the user sees and not to a stored position.
            var layoutAttributes = CollectionViewLayout.GetLayoutAttributesForElements(EnclosingScrollView.DocumentVisibleRect);

            var totalItems = GetNumberOfItems(0);
            NSIndexPath nextItemIndexPath = null;
            var scrollPosition = NSCollectionViewScrollPosition.None;
            switch (navDirection)
            {
                case NavDirection.Forward:
                    // The last attribute in the array is treated as the rightmost visible item;
                    // with 5 items and item 2 last visible, the target becomes item 3, aligned to
                    // the right edge.
                    var lastItemAttributes = layoutAttributes[layoutAttributes.Length - 1];
                    // At the end of the list the target stays on the last visible item, so Forward
                    // on the final card does not move.
                    if (lastItemAttributes.IndexPath.Item + 1 >= totalItems)
                        nextItemIndexPath = NSIndexPath.FromItemSection(lastItemAttributes.IndexPath.Item, 0);
                    else
                        nextItemIndexPath = NSIndexPath.FromItemSection(lastItemAttributes.IndexPath.Item + 1, 0);
                    scrollPosition = NSCollectionViewScrollPosition.Right;
                    break;

                case NavDirection.Backward:
                    var firstItemAttributes = layoutAttributes[0];
                    // Item 0 as the first visible item keeps the target at 0; otherwise the item
                    // just before it is brought in against the left edge.
                    if (firstItemAttributes.IndexPath.Item - 1 < 0)
                        nextItemIndexPath = NSIndexPath.FromItemSection(firstItemAttributes.IndexPath.Item, 0);
                    else
                        nextItemIndexPath = NSIndexPath.FromItemSection(firstItemAttributes.IndexPath.Item - 1, 0);
                    scrollPosition = NSCollectionViewScrollPosition.Left;
                    break;

                default:
                    return;
            }

            // Implicit animation lets ScrollToItems animate its scroll over 0.4 seconds; when it
            // finishes, any animations left on the layer are removed.
            NSAnimationContext.RunAnimation(context =>
            {
                context.AllowsImplicitAnimation = true;
                context.Duration = 0.4;
                ScrollToItems(new NSSet<NSIndexPath>(nextItemIndexPath), scrollPosition);
            }, () => Layer?.RemoveAllAnimations());
        }

        void Initialize()
        {
            Identifier = "DelightersCarouselView";
            TranslatesAutoresizingMaskIntoConstraints = false;
            AllowsMultipleSelection = false;
            Selectable = false;

            // Background, data source and a carousel flow layout are set up once here; only the
            // data source's inputs change afterwards through Load.
            BackgroundColors = new[] { UIExtensions.WindowChromeColor };
            DataSource = new DelightersCarouselViewDatasource(_delightersViewModel);
            CollectionViewLayout = new CarouselFlowLayout()
            {
                MinimumInteritemSpacing = 20,
                CompressedItemWidth = 275,
                RelaxedItemWidth = 370,
                SectionInset = new NSEdgeInsets(5, 0, 5, 0)
            };
        }

        protected override void Dispose(bool disposing)
        {
            // Native objects are disposed and the properties cleared only on an explicit dispose,
            // as AppKit refuses view properties set from the finalizer thread.
            if (disposing)
            {
                DataSource?.Dispose();
                CollectionViewLayout?.Dispose();
                DataSource = null;
                CollectionViewLayout = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Items map to cards by index: 0 is the this-day card, 1 to 3 are stories 0 to 2, and 4 is
        /// the more-stories card, which shows story 3.
        /// </summary>
        class DelightersCarouselViewDatasource : NSCollectionViewDataSource
        {
            /// <summary>
            /// Caps the plain story cards; GetNumberofItems adds one more slot when there are more
            /// stories than this.
            /// </summary>
            const int MaxStoryCards = 3;

            /// <summary>
            /// A weak reference, so GetItem returns null instead of building cards once the view
            /// model has been collected.
            /// </summary>
            readonly WeakReference<DelightersViewModel> _delightersViewModel;

            public DelightersCarouselViewDatasource(DelightersViewModel delightersViewModel)
            {
                _delightersViewModel = new WeakReference<DelightersViewModel>(delightersViewModel);
                // Starts from the view model's current values so the carousel has content before
                // any Load call.
                StoryInfos = delightersViewModel.StoryInfos;
                ThisDayInfo = delightersViewModel.ThisDayInfo;
            }

            [CanBeNull]
            public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
            {
                if (collectionView == null)
                    throw new ArgumentNullException("collectionView", "[NullGuard] collectionView is null.");
                if (indexPath == null)
                    throw new ArgumentNullException("indexPath", "[NullGuard] indexPath is null.");

                try
                {
                    // Without a live view model no command can be wired to a card, so no item is
                    // produced.
                    if (!_delightersViewModel.TryGetTarget(out var delightersViewModel))
                        return null;

                    switch ((int)indexPath.Item)
                    {
                        case 0:
                            return MakeThisDayCard(collectionView, indexPath, delightersViewModel);

                        // Matches indices 1, 2 and 3 only; index 0 is handled above and index 4
                        // below.
                        case int index when index > 0 && index - 1 < MaxStoryCards:
                            return MakeStoryCard(collectionView, indexPath, delightersViewModel);

                        case 4:
                            return MakeMoreStoriesCard(collectionView, indexPath, delightersViewModel);

                        default:
                            // Any index outside 0 to 4 throws here, and the catch below turns that
                            // into a log entry and a null item.
                            throw new ArgumentOutOfRangeException("Index cannot be negative");
                    }
                }
                catch (Exception e)
                {
                    // Every failure in building a card, including a missing story, is logged and
                    // yields a null item instead of propagating into AppKit.
                    App.Logger.Error(e, $"Failed to load item at index: {indexPath.Item}");
                    return null;
                }
            }

            NSCollectionViewItem MakeThisDayCard(
                NSCollectionView collectionView,
                NSIndexPath indexPath,
                DelightersViewModel delightersViewModel)
            {
                // The frame from the current layout gives the size each card view is refreshed to.
                var itemAttributes = collectionView.GetLayoutAttributes(indexPath);
                if (ThisDayInfo == null)
                {
                    // If dequeuing does not yield the expected item type, a new item is generated
                    // for the same identifier.
                    var emptyItem = collectionView.MakeItem(
                        "ThisDayEmptyCardIdentifier", indexPath) as ThisDayEmptyCardItem ??
                        DelightersCollectionViewItems.GenerateItem("ThisDayEmptyCardIdentifier");

                    if (emptyItem.View is ThisDayEmptyCardView emptyView)
                        emptyView.Refresh(itemAttributes.Frame.Size, delightersViewModel.BrowseAndBackupCommand);

                    return emptyItem;
                }

                var item = collectionView.MakeItem(
                    "ThisDayCardIdentifier", indexPath) as ThisDayCardItem ??
                    DelightersCollectionViewItems.GenerateItem("ThisDayCardIdentifier");

                // The click action runs the open command with "Home" as its parameter.
                if (item.View is ThisDayCardView cardView)
                    cardView.Refresh(
                        ThisDayInfo,
                        itemAttributes.Frame.Size,
                        () => delightersViewModel.OpenThisDayCommand.Execute("Home"));

                return item;
            }

            NSCollectionViewItem MakeStoryCard(
                NSCollectionView collectionView,
                NSIndexPath indexPath,
                DelightersViewModel delightersViewModel)
            {
                var itemAttributes = collectionView.GetLayoutAttributes(indexPath);

                // We are offsetting to 0 index in the StoryStack due to the first item being
                // the `This day` card.
                var storyStackIndex = (int)indexPath.Item - 1;
                var storyInfo = StoryInfos[storyStackIndex];
                // A null entry in the collection gives no card for this slot.
                if (storyInfo == null)
                    return null;

                var item = collectionView.MakeItem(
                    "StoryCardIdentifier", indexPath) as StoryCardItem ??
                    DelightersCollectionViewItems.GenerateItem("StoryCardIdentifier");

                // The lambda captures this storyInfo, so clicking the card opens the story it
                // shows.
                if (item.View is StoryCardView storyCardView)
                    storyCardView.Refresh(storyInfo, itemAttributes.Frame.Size, () => delightersViewModel.OpenStoryCommand.Execute(storyInfo));

                return item;
            }

            NSCollectionViewItem MakeMoreStoriesCard(
                NSCollectionView collectionView,
                NSIndexPath indexPath,
                DelightersViewModel delightersViewModel)
            {
                var itemAttributes = collectionView.GetLayoutAttributes(indexPath);

                // We are offsetting to 0 index in the StoryStack due to the first item being
                // the `This day` card.
                var storyStackIndex = (int)indexPath.Item - 1;
                var storyInfo = StoryInfos[storyStackIndex];
                if (storyInfo == null)
                    return null;

                var item = collectionView.MakeItem(
                    "ViewMoreStoriesCardIdentifier", indexPath) as ViewMoreStoriesCardItem ??
                    DelightersCollectionViewItems.GenerateItem("ViewMoreStoriesCardIdentifier");

                if (item.View is ViewMoreStoriesCardView viewMoreView)
                    viewMoreView.Refresh(storyInfo, itemAttributes.Frame.Size, () => delightersViewModel.OpenAllStoriesCommand.Execute(null));

                return item;
            }

            public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
            {
                if (collectionView == null)
                    throw new ArgumentNullException("collectionView", "[NullGuard] collectionView is null.");

                // Add one since one card will be this day card.
                var amountOfCardsToDisplay = 1;
                // A null collection counts as no stories, leaving only the this-day card.
                var storyInfosCount = StoryInfos?.Count ?? 0;
                // Up to three stories show one card each; more adds a fourth slot for the
                // more-stories card. With 0, 2, 3 and 7 stories this returns 1, 3, 4 and 5.
                var amountOfStoriesToDisplay = storyInfosCount <= MaxStoryCards ? storyInfosCount : MaxStoryCards + 1;

                return amountOfCardsToDisplay + amountOfStoriesToDisplay;
            }

            public override nint GetNumberOfSections(NSCollectionView collectionView)
            {
                if (collectionView == null)
                    throw new ArgumentNullException("collectionView", "[NullGuard] collectionView is null.");

                // All cards live in section 0; Scroll and the index paths built in this file
                // assume it.
                return 1;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Clears and disposes the index set on an explicit dispose only, like the
                    // view's own Dispose.
                    ThisDayIndices?.RemoveAll();
                    ThisDayIndices?.Dispose();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Replaced wholesale by the view's Load overload; read by the item count and by both
            /// story card builders.
            /// </summary>
            public SortedObservableCollection<StoryInfo> StoryInfos { get; set; }

            /// <summary>
            /// Null selects the empty this-day card in MakeThisDayCard.
            /// </summary>
            [CanBeNull]
            public ThisDayInfo ThisDayInfo { get; set; }

            /// <summary>
            /// Each read builds a new set holding item 0 of section 0, the this-day card's index
            /// path.
            /// </summary>
            public NSMutableSet<NSIndexPath> ThisDayIndices => new NSMutableSet<NSIndexPath>
            {
                NSIndexPath.FromItemSection(0, 0)
            };
        }
    }
}

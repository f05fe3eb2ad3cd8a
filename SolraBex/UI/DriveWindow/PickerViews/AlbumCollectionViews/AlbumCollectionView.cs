/*
 * Shows albums as a vertical grid of fixed-size tiles in which several can be selected, and
 * mirrors that selection into the picker view model's SelectedAlbums. Load hands a collection to
 * the private data source. The data source builds a tile for each index and marks it selected when
 * its album is already in SelectedAlbums. The private delegate supplies the spacing, insets and
 * tile size. On each selection or deselection it updates both the tile's look and SelectedAlbums,
 * and for tiles that are not realized it reads the album from the data source. Both helpers hold
 * the view model only weakly, so this view's field is what keeps it reachable from here.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.AlbumPicker;
using JetBrains.Annotations;
using ReactiveUI;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews
{
    public class AlbumCollectionView : NSCollectionView
    {
        /// <summary>
        /// Held strongly here and passed to both helpers, which keep only weak references to it.
        /// </summary>
        private readonly AlbumPickerViewModel _albumPickerViewModel;

        /// <summary>
        /// These are kept in fields so Dispose can release them, and Dispose sets them to null
        /// afterwards.
        /// </summary>
        private AlbumCollectionViewDataSource _dataSource;
        private AlbumCollectionViewDelegate _delegate;
        private NSCollectionViewFlowLayout _collectionViewLayout;

        /// <summary>
        /// A null view model throws before any setup, because Initialize passes it to both helpers.
        /// </summary>
        public AlbumCollectionView(AlbumPickerViewModel albumPickerViewModel) : base()
        {
            _albumPickerViewModel = albumPickerViewModel ?? throw new ArgumentNullException(nameof(albumPickerViewModel));

            Initialize();
        }

        /// <summary>
        /// Reuse identifier shared by two places: the controller registers the item class under it,
        /// and GetItem asks MakeItem for it.
        /// </summary>
        public const string AlbumCollectionViewItemIdentifier = "AlbumCollectionViewItem";

        private void Initialize()
        {
            this.Identifier = "AlbumCollectionView";
            //https://stackoverflow.com/a/14478643
            this.TranslatesAutoresizingMaskIntoConstraints = false;

            // Lets the user select several albums at once, and the delegate adds each selected
            // album to SelectedAlbums.
            AllowsMultipleSelection = true;

            //Selectable
            Selectable = true;

            //DataSource
            DataSource = _dataSource = new AlbumCollectionViewDataSource(_albumPickerViewModel);
            //Delegate
            Delegate = _delegate = new AlbumCollectionViewDelegate(_albumPickerViewModel);

            // Layout
            _collectionViewLayout =
                new NSCollectionViewFlowLayout { ScrollDirection = NSCollectionViewScrollDirection.Vertical };
            // The layout only sets the scroll direction; item size, spacing and insets come from
            // the delegate's flow-layout overrides.
            CollectionViewLayout = _collectionViewLayout;
        }

        /// <summary>
        /// The view's selection is cleared first because its index paths point at positions in the
        /// old collection. The new collection is then assigned by reference and the grid reloaded.
        /// The data source does not observe the collection's changes itself.
        /// </summary>
        public void Load(ObservableCollection<AlbumMetadataViewModel> newAlbumCollection)
        {
            if (newAlbumCollection == null)
            {
                throw new ArgumentNullException(nameof(newAlbumCollection));
            }

            DeselectAll(null);

            _dataSource.Data = newAlbumCollection;

            ReloadData();
        }

        /// <summary>
        /// Deselection runs before the data source is torn down, when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DeselectAll(null);

                // Counts items through the data source, giving 0 when the data source is gone or
                // has no data. ItemAtIndex can give null for an index with no realized item, and
                // the null-conditional skips those.
                var numberModelItems = _dataSource?.GetNumberofItems(this, 0) ?? 0;
                for (var index = 0; index < numberModelItems; index++)
                {
                    ItemAtIndex(index)?.Dispose();
                }

                _dataSource?.Dispose();
                _collectionViewLayout?.Dispose();
                _delegate?.Dispose();
            }

            // The fields are cleared on both dispose paths, so later calls through them find null
            // rather than released objects.
            _dataSource = null;
            _collectionViewLayout = null;
            _delegate = null;

            base.Dispose(disposing);
        }

        //Delegates

        private class AlbumCollectionViewDelegate : NSCollectionViewDelegateFlowLayout
        {
            /// <summary>
            /// Weak reference: if the view model has been collected, TryGetTarget fails and
            /// selection changes no longer reach SelectedAlbums, though realized tiles still redraw
            /// their state.
            /// </summary>
            private readonly WeakReference<AlbumPickerViewModel> _apvm;

            public AlbumCollectionViewDelegate(AlbumPickerViewModel apvm)
            {
                _apvm = new WeakReference<AlbumPickerViewModel>(apvm);
            }

            /// <summary>
            /// Gap between rows; it is the same 25 points used between items in a row and for the
            /// section insets.
            /// </summary>
            public override nfloat MinimumLineSpacing(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }
                if (collectionViewLayout == null)
                {
                    throw new ArgumentNullException(nameof(collectionViewLayout));
                }

                return SpaceBetweenItems;
            }

            public override nfloat MinimumInteritemSpacingForSection(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }
                if (collectionViewLayout == null)
                {
                    throw new ArgumentNullException(nameof(collectionViewLayout));
                }

                return SpaceBetweenItems;
            }

            /// <summary>
            /// With 25-point insets and gaps, n tiles of width 243 need 25 + 243n + 25(n - 1) + 25
            /// points across, so three tiles need 829. The gaps are minimums, so the layout may
            /// widen them.
            /// </summary>
            private const float SpaceBetweenItems = 25.0f;

            // The album of a tile that is not realized, read from the data source.
            private static AlbumMetadataViewModel OffscreenAlbum(NSCollectionView collectionView, NSIndexPath path) =>
                (collectionView.DataSource as AlbumCollectionViewDataSource)?.Data?.ElementAtOrDefault((int)path.Item);

            private static readonly CGSize ItemSize = new CGSize(243, 186);

            /// <summary>
            /// Every tile is 243 by 186 points whatever its index; the null checks only reject bad
            /// arguments.
            /// </summary>
            public override CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }
                if (collectionViewLayout == null)
                {
                    throw new ArgumentNullException(nameof(collectionViewLayout));
                }
                if (indexPath == null)
                {
                    throw new ArgumentNullException(nameof(indexPath));
                }

                return ItemSize;
            }

            /// <summary>
            /// 25 points on every side, so the first row and column sit 25 points from the view's
            /// edges.
            /// </summary>
            private static readonly NSEdgeInsets InsetForEachSection =
                new NSEdgeInsets(SpaceBetweenItems, SpaceBetweenItems, SpaceBetweenItems, SpaceBetweenItems);

            public override NSEdgeInsets InsetForSection(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }
                if (collectionViewLayout == null)
                {
                    throw new ArgumentNullException(nameof(collectionViewLayout));
                }

                return InsetForEachSection;
            }

            /// <summary>
            /// Returns early on an empty set. Otherwise it selects the same paths on the view, then
            /// adds each path's album to SelectedAlbums once. For a realized tile the album comes
            /// from its AlbumView, which is also drawn as selected; for any other tile it comes
            /// from the data source.
            /// </summary>
            public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }
                if (indexPaths == null)
                {
                    throw new ArgumentNullException(nameof(indexPaths));
                }
                if (indexPaths.Count == 0)
                {
                    return;
                }

                collectionView.SelectItems(indexPaths, NSCollectionViewScrollPosition.None);
                foreach (NSIndexPath path in indexPaths)
                {
                    // GetItem returns null for tiles that are not currently realized. Their albums
                    // are read from the data source, so SelectedAlbums still gets them.
                    var collectionViewItem = collectionView.GetItem(path) as AlbumCollectionViewItem;
                    if (collectionViewItem?.View is AlbumView albumView)
                    {
                        albumView.ToggleSelectionState(true);

                        if (_apvm.TryGetTarget(out AlbumPickerViewModel apvm))
                        {
                            // The Contains check keeps SelectedAlbums free of duplicates when a
                            // path is reported for an album that is already selected.
                            if (!apvm.SelectedAlbums.Contains(albumView.AlbumMetadataViewModel))
                            {
                                apvm.SelectedAlbums.Add(albumView.AlbumMetadataViewModel);
                            }
                        }
                    }
                    else if (_apvm.TryGetTarget(out AlbumPickerViewModel offscreenApvm) &&
                             OffscreenAlbum(collectionView, path) is AlbumMetadataViewModel offscreenAlbum &&
                             !offscreenApvm.SelectedAlbums.Contains(offscreenAlbum))
                    {
                        // This runs only for a tile that is not realized. It is skipped when
                        // OffscreenAlbum finds nothing, which happens when the data source or its
                        // Data is null or when ElementAtOrDefault gets an index past the end.
                        offscreenApvm.SelectedAlbums.Add(offscreenAlbum);
                    }
                }
            }

            /// <summary>
            /// Mirrors ItemsSelected: it deselects the paths on the view, draws realized tiles as
            /// unselected and takes their albums out of SelectedAlbums.
            /// </summary>
            public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }
                if (indexPaths == null)
                {
                    throw new ArgumentNullException(nameof(indexPaths));
                }
                if (indexPaths.Count == 0)
                {
                    return;
                }

                collectionView.DeselectItems(indexPaths);

                foreach (NSIndexPath path in indexPaths)
                {
                    var collectionViewItem = collectionView.GetItem(path) as AlbumCollectionViewItem;
                    if (collectionViewItem?.View is AlbumView albumView)
                    {
                        albumView.ToggleSelectionState(false);

                        if (_apvm.TryGetTarget(out AlbumPickerViewModel apvm))
                        {
                            if (apvm.SelectedAlbums.Contains(albumView.AlbumMetadataViewModel))
                            {
                                apvm.SelectedAlbums.Remove(albumView.AlbumMetadataViewModel);
                            }
                        }
                    }
                    else if (_apvm.TryGetTarget(out AlbumPickerViewModel offscreenApvm) &&
                             OffscreenAlbum(collectionView, path) is AlbumMetadataViewModel offscreenAlbum)
                    {
                        // For a tile that is not realized, the album is removed without a Contains
                        // check; nothing happens when OffscreenAlbum finds no album.
                        offscreenApvm.SelectedAlbums.Remove(offscreenAlbum);
                    }
                }
            }
        }

        /// <summary>
        /// Data Source for AlbumCollectionView
        /// NSCollectionViewDataSource
        /// </summary>
        private class AlbumCollectionViewDataSource : NSCollectionViewDataSource
        {
            /// <summary>
            /// Weak reference: once the view model is collected, GetItem logs a warning and skips
            /// the tile.
            /// </summary>
            private readonly WeakReference<AlbumPickerViewModel> _apvm;

            public AlbumCollectionViewDataSource(AlbumPickerViewModel apvm)
            {
                _apvm = new WeakReference<AlbumPickerViewModel>(apvm);
            }

            /// <summary>
            /// Set by Load and read on every callback; a null value makes GetNumberofItems report
            /// an empty grid.
            /// </summary>
            public ObservableCollection<AlbumMetadataViewModel> Data { get; set; }


            /// <summary>
            /// Reuses or builds the tile for one index and sets its selected state from
            /// SelectedAlbums, so a tile that is reused or scrolled back shows whether its album is
            /// selected. Any exception, such as null Data or an index past the end, is logged. The
            /// item built so far is then returned, which is null if the failure came before
            /// MakeItem.
            /// </summary>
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

                AlbumCollectionViewItem albumCollectionViewItem = null;
                try
                {
                    var albumUiModel = Data[(int)indexPath.Item];
                    // Without the view model the selected state cannot be set, so null is returned
                    // and the tile is not drawn.
                    if (!_apvm.TryGetTarget(out AlbumPickerViewModel apvm))
                    {
                        App.Logger.Warning($"Failed to load {nameof(AlbumPickerViewModel)} to create item at index: {indexPath.Item} | Avoiding drawing this item " +
                                           $"since Selection State cannot be initialized properly");

                        return null;
                    }

                    // MakeItem reuses or creates an item under the identifier the controller
                    // registers. Anything that is not an AlbumCollectionViewItem is replaced by a
                    // new one.
                    if ((albumCollectionViewItem = collectionView.MakeItem(AlbumCollectionViewItemIdentifier, indexPath) as AlbumCollectionViewItem) == null)
                    {
                        albumCollectionViewItem = new AlbumCollectionViewItem();
                    }

                    // Only an AlbumView is loaded; an item with any other view is returned as it
                    // is.
                    if (albumCollectionViewItem.View is AlbumView albumView)
                    {
                        albumView.Load(albumUiModel, indexPath, apvm.SelectedAlbums.Contains(albumUiModel));
                    }
                }
                catch (Exception e)
                {
                    App.Logger.Error(e, $"Failed to load item at index: {indexPath.Item}");
                }

                return albumCollectionViewItem;
            }


            /// <summary>
            /// The section argument is ignored. The count is the length of Data, or 0 when Data is
            /// null.
            /// </summary>
            public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
            {
                if (collectionView == null)
                {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                return Data?.Count ?? 0;
            }
        }
    }
}

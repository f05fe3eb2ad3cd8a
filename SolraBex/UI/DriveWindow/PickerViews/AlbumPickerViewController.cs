/*
 * Album picker screen, built from a header search bar, a loading spinner, a horizontally scrolling
 * album collection, and a no-content panel that is swapped in when there is nothing to show.
 * WireEvents subscribes to search clicks and to the view model's Refreshing flag, then starts
 * LoadAsync on a background thread. LoadAsync awaits the album load and hops back to the main
 * thread to call UpdateContentView. UpdateContentView chooses between the no-content panel and the
 * collection, and it enables the primary action button only when albums are selected. The
 * selection-changed handler also keeps that button up to date. WireEvents uses _searchBar and
 * _loadingIndicator, so CreateHeaderView and AddContentView must have run before it.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.AlbumPicker;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    public class AlbumPickerViewController : BasePickerViewController<AlbumPickerViewModel>
    {
        #region Instance Fields

        private TextSearchBar _searchBar;
        private NSProgressIndicator _loadingIndicator;

        // No Content View
        private AlbumNoContentView _noContentView;

        // Album Collections
        private NSScrollView _albumCollectionContainer;
        private AlbumCollectionViewController _albumCollectionViewController;
        private AlbumCollectionView _albumCollectionView;

        /// <summary>
        /// These constraints are created in AddContentView but activated only by UpdateContentView
        /// once there are albums to show. Dispose removes them.
        /// </summary>
        private NSLayoutConstraint[] _albumCollectionViewConstraints;
        /// <summary>
        /// Non-null exactly while a no-content panel is shown. ShowNoContentView sets it and
        /// RemoveNoContentView clears it.
        /// </summary>
        private NSLayoutConstraint[] _noContentViewConstraints;

        #endregion Instance Fields

        #region Constructors

        /// <summary>
        /// Subscribes to selection changes so the primary button follows the selection count.
        /// Dispose(true) removes this handler.
        /// </summary>
        public AlbumPickerViewController(AlbumPickerViewModel viewModel)
            : base(viewModel)
        {
            PickerTitle = Strings.clouddrive_desktop_restore_selectalbum;
            PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_downloadbutton;

            viewModel.SelectedAlbums.CollectionChanged += OnSelectedAlbumsChanged;
        }

        #endregion Constructors

        #region Instance Methods

        #region Overrides

        protected override void CreateHeaderView()
        {
            base.CreateHeaderView();

            _searchBar = new TextSearchBar
            {
                PlaceholderText = Strings.clouddrive_desktop_restore_albumsearch
            };

            HeaderViewContainer.AddSubview(_searchBar);

            // The search bar has a fixed size of 265x25. It is pinned to the top of the header and
            // inset 25 points from its right edge.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_searchBar, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 265),
                NSLayoutConstraint.Create(_searchBar, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 25),
                NSLayoutConstraint.Create(_searchBar, NSLayoutAttribute.Top, NSLayoutRelation.Equal, HeaderViewContainer, NSLayoutAttribute.Top, 1.0f, 0),
                NSLayoutConstraint.Create(_searchBar, NSLayoutAttribute.Right, NSLayoutRelation.Equal, HeaderViewContainer, NSLayoutAttribute.Right, 1.0f, -25)
            });
        }

        protected override void AddContentView()
        {
            // Because IsDisplayedWhenStopped is false, the spinner is visible only between
            // StartAnimation and StopAnimation, which the Refreshing subscription drives.
            _loadingIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning
            };

            // The collection controller shares this picker's view model, so selections made in the
            // collection appear in ViewModel.SelectedAlbums.
            _albumCollectionViewController = new AlbumCollectionViewController(ViewModel);
            _albumCollectionView = _albumCollectionViewController.View;

            // Scrolls horizontally only, with overlay scrollers that hide automatically, and shows
            // the album collection as its document view.
            _albumCollectionContainer = new NSScrollView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ScrollerStyle = NSScrollerStyle.Overlay,
                DrawsBackground = false,
                AutohidesScrollers = true,
                HasHorizontalScroller = true,
                HasVerticalScroller = false,
                Identifier = "_albumCollectionContainer",
                DocumentView = _albumCollectionView,
            };

            // Fills the area between the header and the footer. The no-content panel uses the same
            // four anchors, so it covers exactly this region.
            _albumCollectionViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_albumCollectionContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, HeaderViewContainer, NSLayoutAttribute.Bottom, 1.0f, 0),
                NSLayoutConstraint.Create(_albumCollectionContainer, NSLayoutAttribute.Right, NSLayoutRelation.Equal, View, NSLayoutAttribute.Right, 1.0f, 0),
                NSLayoutConstraint.Create(_albumCollectionContainer, NSLayoutAttribute.Left, NSLayoutRelation.Equal, View, NSLayoutAttribute.Left, 1.0f, 0),
                NSLayoutConstraint.Create(_albumCollectionContainer, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, FooterViewContainer, NSLayoutAttribute.Top, 1.0f, 0),
            };

            View.AddSubview(_loadingIndicator);
            View.AddSubview(_albumCollectionContainer);

            // The spinner is centered in the whole view, not only in the content area.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1.0f, 0),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterY, 1.0f, 0),
            });
        }

        protected override void CreateFooterView()
        {
            base.CreateFooterView();
            // Starts disabled, because nothing is selected before the albums load.
            PrimaryActionButton.Enabled = false;
        }

        #endregion Overrides

        /// <summary>
        /// Runs on the thread pool through Task.Run. ConfigureAwait(false) means the code after the
        /// await may also run off the main thread, which is why the UI work is marshalled with
        /// InvokeOnMainThread. A failure in LoadAlbums is logged and not rethrown.
        /// </summary>
        private async Task LoadAsync()
        {
            try
            {
                await ViewModel.LoadAlbums().ConfigureAwait(false);

                // Updating UI has to happen on main thread, otherwise you get UI corruptions.
                InvokeOnMainThread(() =>
                {
                    try
                    {
                        // We might be asked to reloadAlbums after this viewcontroller has ben disposed off
                        // Do not updateContentView when thats the case.
                        if (View?.IsDescendantOf(View.Superview) == true)
                        {
                            UpdateContentView(ViewModel.Albums);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        App.Logger.Debug("View is already disposed and removed from super-view");
                    }
                });
            }
            catch (Exception exc)
            {
                App.Logger.Error(exc, "Failed to load albums in the AlbumPicker");
            }
        }

        /// <summary>
        /// Runs on every change to the selection collection, so adding or removing an album enables
        /// or disables the button immediately.
        /// </summary>
        private void OnSelectedAlbumsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PrimaryActionButton.Enabled = ViewModel.SelectedAlbums.Count > 0;
        }

        protected override void WireEvents()
        {
            base.WireEvents();

            // Each search click sends the filter text. The filtered list is shown on the main
            // thread, and passing filterText lets an empty result show the search-specific
            // message. The subscription is registered with Scope.
            _searchBar.Clicked.ObserveOn(RxApp.MainThreadScheduler).Subscribe(filterText =>
            {
                UpdateContentView(ViewModel.ApplyFilter(filterText), filterText);
            }).WithScope(Scope);

            // While refreshing, the spinner runs and search is disabled. Afterwards search is
            // enabled only if any albums were loaded at all.
            ViewModel.ObservableForPropertyValue(x => x.Refreshing).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isRefreshing =>
                {
                    if (isRefreshing)
                    {
                        _loadingIndicator.StartAnimation(this);
                        _searchBar.Enabled = false;
                    }
                    else
                    {
                        _loadingIndicator.StopAnimation(this);
                        _searchBar.Enabled = ViewModel.Albums.Any();
                    }
                })
                .WithScope(Scope);

            // Load album data in the background
            Task.Run(LoadAsync);
        }

        /// <summary>
        /// Search stays enabled whenever the full album list is non-empty, even when the filtered
        /// list is empty, so the user can search again. An empty list disables the primary button
        /// and shows a message. With a filter such as "beach", the text is formatted into the
        /// no-results message with a retry hint. Without a filter, the message says the service
        /// returned no albums, with an empty message line. A non-empty list removes the panel,
        /// restores the button state from the selection, and loads the collection.
        /// </summary>
        private void UpdateContentView(SortedObservableCollection<AlbumMetadataViewModel> currentAlbums, string filterText = null)
        {
            _searchBar.Enabled = ViewModel.Albums.Any();

            if (!currentAlbums.Any())
            {
                PrimaryActionButton.Enabled = false;
                if (!string.IsNullOrEmpty(filterText))
                {
                    ShowNoContentView(string.Format(Strings.clouddrive_desktop_restore_noalbumsfromsearch, filterText), Strings.clouddrive_desktop_restore_noalbumsfromsearch_retry);
                    return;
                }

                ShowNoContentView(Strings.clouddrive_desktop_restore_noalbumsfromservice, string.Empty);
                return;
            }

            RemoveNoContentView();
            PrimaryActionButton.Enabled = ViewModel.SelectedAlbums.Count > 0;

            // Activating the shared constraints here, rather than in AddContentView, means the
            // collection is laid out only once real content exists.
            NSLayoutConstraint.ActivateConstraints(_albumCollectionViewConstraints);
            _albumCollectionView.Load(currentAlbums);
        }

        /// <summary>
        /// Any existing panel is torn down first, so at most one panel and one set of its
        /// constraints exist at any time.
        /// </summary>
        private void ShowNoContentView(string header, string message)
        {
            // Reload view if already shown
            RemoveNoContentView();

            _noContentView = new AlbumNoContentView
            {
                HeaderText = header,
                MessageText = message,
            };

            View.AddSubview(_noContentView);

            _noContentViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_noContentView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, HeaderViewContainer, NSLayoutAttribute.Bottom, 1.0f, 0),
                NSLayoutConstraint.Create(_noContentView, NSLayoutAttribute.Right, NSLayoutRelation.Equal, View, NSLayoutAttribute.Right, 1.0f, 0),
                NSLayoutConstraint.Create(_noContentView, NSLayoutAttribute.Left, NSLayoutRelation.Equal, View, NSLayoutAttribute.Left, 1.0f, 0),
                NSLayoutConstraint.Create(_noContentView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, FooterViewContainer, NSLayoutAttribute.Top, 1.0f, 0),
            };

            View.AddConstraints(_noContentViewConstraints);
        }

        /// <summary>
        /// Does nothing when no panel is shown, so it can be called unconditionally. The
        /// constraints are removed before the view is detached and disposed.
        /// </summary>
        private void RemoveNoContentView()
        {
            if (_noContentViewConstraints != null)
            {
                View.RemoveConstraints(_noContentViewConstraints);
                _noContentViewConstraints = null;
            }

            if (_noContentView != null)
            {
                _noContentView.RemoveFromSuperview();
                _noContentView.Dispose();
                _noContentView = null;
            }
        }

        /// <summary>
        /// When disposing, it removes the collection constraints, unsubscribes the selection
        /// handler and disposes the owned views and the controller. The references are nulled in
        /// both cases before the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                View.RemoveConstraints(_albumCollectionViewConstraints);

                ViewModel.SelectedAlbums.CollectionChanged -= OnSelectedAlbumsChanged;

                _searchBar?.Dispose();
                _loadingIndicator?.Dispose();
                _noContentView?.Dispose();
                _albumCollectionView?.Dispose();
                _albumCollectionViewController?.Dispose();
                _albumCollectionContainer?.Dispose();
            }

            _albumCollectionViewConstraints = null;

            _searchBar = null;
            _loadingIndicator = null;
            _noContentView = null;
            _albumCollectionView = null;
            _albumCollectionViewController = null;
            _albumCollectionContainer = null;

            base.Dispose(disposing);
        }

        #endregion Instance Methods

        /// <summary>
        /// Placeholder panel showing an image, a header line and a message line stacked and
        /// horizontally centered on the tab background color.
        /// </summary>
        private class AlbumNoContentView : NSView
        {
            #region Static Fields

            private static readonly NSImage NoContentFoundIcon = NSImage.ImageNamed("no-results-image");

            #endregion Static Fields

            #region Instance Fields

            private NSImageView _noResultsImageView;
            private NSTextField _headerTextView;
            private NSTextField _messageTextView;

            #endregion Instance Fields

            #region Constructors

            public AlbumNoContentView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false;
                this.SetBackgroundColor(UIExtensions.TabContentBackgroundColor);
                CreateAndAddViews();
            }

            #endregion Constructors

            #region Instance Methods

            private void CreateAndAddViews()
            {
                _noResultsImageView = new NSImageView
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Image = NoContentFoundIcon,
                    ImageScaling = NSImageScale.ProportionallyDown,
                    Identifier = "_noResultsImageView",
                };

                _headerTextView = new NSTextField
                {
                    Bordered = false,
                    Editable = false,
                    DrawsBackground = false,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = "_headerTextView",
                    Font = NSFont.SystemFontOfSize(14),
                    TextColor = UIExtensions.NormalFontColor,
                };

                _messageTextView = new NSTextField
                {
                    Bordered = false,
                    Editable = false,
                    DrawsBackground = false,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = "_messageTextView",
                    Font = NSFont.SystemFontOfSize(14),
                    TextColor = UIExtensions.LightFontColor,
                };

                AddSubview(_noResultsImageView);
                AddSubview(_headerTextView);
                AddSubview(_messageTextView);

                // The image is fixed at 300x252, 36 points below the top. The header sits 47
                // points below the image and the message 10 points below the header. All three are
                // centered horizontally.
                AddConstraints(new[]
                {
                    NSLayoutConstraint.Create(_noResultsImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 300),
                    NSLayoutConstraint.Create(_noResultsImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 252),
                    NSLayoutConstraint.Create(_noResultsImageView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1.0f, 0),
                    NSLayoutConstraint.Create(_noResultsImageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 36),

                    NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1.0f, 0),
                    NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _noResultsImageView, NSLayoutAttribute.Bottom, 1.0f, 47),

                    NSLayoutConstraint.Create(_messageTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1.0f, 0),
                    NSLayoutConstraint.Create(_messageTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerTextView, NSLayoutAttribute.Bottom, 1.0f, 10)
                });
            }

            #endregion Instance Methods

            #region Instance Properties

            /// <summary>
            /// Write-only. The value is ignored when the text field no longer exists, as after
            /// Dispose nulls it.
            /// </summary>
            public string HeaderText
            {
                set
                {
                    if (_headerTextView != null)
                    {
                        _headerTextView.StringValue = value;
                        NeedsDisplay = true;
                    }
                }
            }

            public string MessageText
            {
                set
                {
                    if (_messageTextView != null)
                    {
                        _messageTextView.StringValue = value;
                        NeedsDisplay = true;
                    }
                }
            }

            #endregion Instance Properties

            /// <summary>
            /// Disposes the three subviews only when disposing is true, but clears the references
            /// in both cases so the text setters become no-ops.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _noResultsImageView?.Dispose();
                    _headerTextView?.Dispose();
                    _messageTextView?.Dispose();
                }

                _noResultsImageView = null;
                _headerTextView = null;
                _messageTextView = null;

                base.Dispose(disposing);
            }
        }
    }
}

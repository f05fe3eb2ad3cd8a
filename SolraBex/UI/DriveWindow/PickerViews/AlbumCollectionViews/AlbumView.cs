/*
 * Draws one album tile: a cover button, with the title and item count on a row beneath it and the
 * creation date below that. The subviews and constraints are built once. Load then refills the
 * tile for whichever album its collection item shows and replaces the subscription that keeps the
 * button's covers current. Selection is shown only on the button, which Load or
 * ToggleSelectionState sets. Dispose releases the subscription, the subviews and the index path.
 */
using System;
using AppKit;
using System.Linq;
using System.Reactive;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.AlbumPicker;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews
{
    public class AlbumView : NSView
    {
        /// <summary>
        /// Holds the Covers subscription for the current album; WireEvents replaces it on each
        /// Load.
        /// </summary>
        private CompositeDisposable _scope;

        private AlbumButton _albumButton;


        private NSTextField _albumTitleView;

        private NSTextField _albumCountView;

        private NSTextField _albumCreatedDateView;

        /// <summary>
        /// Index path given to the last Load, kept until the view is disposed.
        /// </summary>
        private NSIndexPath _itemIndex;

        public AlbumView() : base()
        {
            CreateAndAddViews();
        }

        private void CreateAndAddViews()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;

            // Created disabled; Load and ToggleSelectionState set its covers and selected state.
            _albumButton = new AlbumButton{ Enabled = false};

            _albumTitleView = new NSTextField
            {
                Bordered = false,
                Editable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier="_albumTitleView",
                Font = NSFont.BoldSystemFontOfSize(13),
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.NormalFontColor
            };
            // Priority 1 here against 999 on the count: when the row is too narrow, the title
            // truncates in the middle while the count keeps its full width.
            _albumTitleView.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);

            _albumCountView = new NSTextField
            {
                Bordered = false,
                Editable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier="_albumCountView",
                Font = NSFont.SystemFontOfSize(12),
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.LightFontColor
            };
            _albumCountView.SetContentCompressionResistancePriority(999f, NSLayoutConstraintOrientation.Horizontal);

            _albumCreatedDateView = new NSTextField
            {
                Bordered = false,
                Editable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier="_albumCreatedDateView",
                Font = NSFont.BoldSystemFontOfSize(12),
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.LightFontColor
            };

            AddSubview(_albumButton);
            AddSubview(_albumTitleView);
            AddSubview(_albumCountView);
            AddSubview(_albumCreatedDateView);

            // The title sits 3 points under the button and 4 points in from its leading edge. The
            // count follows the title 2 points to its right on the same top line, and the date
            // sits 3 points under the title. No label's trailing edge may pass the view's.
            AddConstraints(new[]
                           {
                               NSLayoutConstraint.Create(_albumButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                               NSLayoutConstraint.Create(_albumButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                               NSLayoutConstraint.Create(_albumTitleView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _albumButton, NSLayoutAttribute.Bottom, 1, 3),
                               NSLayoutConstraint.Create(_albumTitleView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _albumButton, NSLayoutAttribute.Leading, 1, 4),
                               NSLayoutConstraint.Create(_albumTitleView, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, _albumCountView, NSLayoutAttribute.Leading, 1, -2),
                               NSLayoutConstraint.Create(_albumCountView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _albumTitleView, NSLayoutAttribute.Top, 1, 0),
                               NSLayoutConstraint.Create(_albumCountView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _albumTitleView, NSLayoutAttribute.Trailing, 1, 2),
                               NSLayoutConstraint.Create(_albumCountView, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, this, NSLayoutAttribute.Trailing, 1, 0),
                               NSLayoutConstraint.Create(_albumCreatedDateView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _albumTitleView, NSLayoutAttribute.Bottom, 1, 3),
                               NSLayoutConstraint.Create(_albumCreatedDateView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _albumTitleView, NSLayoutAttribute.Leading, 1, 0),
                               NSLayoutConstraint.Create(_albumCreatedDateView, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, this, NSLayoutAttribute.Trailing, 1, 0)
                           });

        }

        /// <summary>
        /// The previous scope is disposed first, so a reused tile stops following the album it
        /// showed before. ObservableForProperty reports changes only, not the current value, which
        /// is why Load sets Covers itself. Updates move to the main thread before they touch the
        /// button.
        /// </summary>
        private void WireEvents()
        {
            _scope?.Dispose();
            _scope = new CompositeDisposable();

            AlbumMetadataViewModel.ObservableForProperty(x => x.Covers)
                .Select(c => c.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(newCovers =>
                           {
                               _albumButton.Covers = newCovers;
                           })
                .WithScope(_scope);
        }

        /// <summary>
        /// Each get returns a new delegate; calling ToggleSelectionState(true) sets the button's
        /// selected state to true.
        /// </summary>
        public Action<bool> ToggleSelectionState
        {
            get
            {
                return isSelected =>
                {
                    _albumButton.IsSelected = isSelected;
                };
            }
        }

        public AlbumMetadataViewModel AlbumMetadataViewModel { get; private set; }

        /// <summary>
        /// Both arguments are required. The album is stored before WireEvents runs, because
        /// WireEvents subscribes on it.
        /// </summary>
        public void Load(AlbumMetadataViewModel albumMetadataViewModel, NSIndexPath index, bool isSelected)
        {
            if (albumMetadataViewModel == null)
            {
                throw new ArgumentNullException(nameof(albumMetadataViewModel));
            }
            if (index == null)
            {
                throw new ArgumentNullException(nameof(index));
            }

            AlbumMetadataViewModel = albumMetadataViewModel;
            _itemIndex = index;
            WireEvents();

            _albumButton.Covers = albumMetadataViewModel.Covers;
            _albumButton.IsSelected = isSelected;

            _albumTitleView.StringValue = AlbumMetadataViewModel.AlbumMetadata.Title;
            // The singular format is used only when there is exactly one child, so counts of 0 and
            // 5 both use the plural format; the count is passed as its argument.
            _albumCountView.StringValue = string.Format(AlbumMetadataViewModel.AlbumMetadata.ChildrenCount == 1
                                                            ? Strings.clouddrive_desktop_restore_albumcountsingleformat
                                                            : Strings.clouddrive_desktop_restore_albumcountmultiformat,
                AlbumMetadataViewModel.AlbumMetadata.ChildrenCount);
            // The month name and layout follow the current culture's date formatting.
            _albumCreatedDateView.StringValue = AlbumMetadataViewModel.AlbumMetadata.DateCreated.ToString("MMMM dd, yyyy");

            // Requests a redraw now that the content has changed.
            NeedsDisplay = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _albumButton?.Dispose();
                _albumTitleView?.Dispose();
                _albumCountView?.Dispose();
                _albumCreatedDateView?.Dispose();
                _itemIndex?.Dispose();
            }

            // The fields are set to null on both dispose paths.
            _scope = null;
            _albumButton = null;
            _albumTitleView = null;
            _albumCountView = null;
            _albumCreatedDateView = null;
            _itemIndex = null;

            base.Dispose(disposing);
        }
    }
}

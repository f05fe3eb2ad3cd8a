/*
 * Builds a rounded card with a fixed 40-point header (title, a 1-point bottom line and a link
 * button) and switches its body between a photo layout and an empty-state layout. Refresh picks
 * the photo layout when RecentUploads has items and the empty state otherwise. Each layout builder
 * first tears down the other layout, so only one set of body subviews and constraints is attached
 * at a time. Body subviews are created on first use and reused on later refreshes, and their
 * constraint arrays are kept in fields so they can be removed as a group. The header and its link
 * button live until Dispose.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    /// <summary>
    /// Corner, fill, stroke and shadow are set once in Initialize, but the body is decided only by
    /// Refresh, so a new instance shows just the header until Refresh is called.
    /// </summary>
    public class RecentUploadsView : RoundedNSView
    {
        #region Private fields

        NSView _headerView;
        NSBox _headerBox;
        NSTextField _recentUploadsTitle;
        DriveButton _viewRecentPhotosButton;
        /// <summary>
        /// Kept alongside Shadow so Dispose can release the same NSShadow instance.
        /// </summary>
        NSShadow _shadow;

        /// <summary>
        /// Kept so DestroyRecentPhotosView can remove exactly the constraints the photo layout
        /// added; null means they are not attached.
        /// </summary>
        NSLayoutConstraint[] _recentPhotosViewConstraints;
        NSLayoutConstraint[] _lastUploadedViewConstraints;

        /// <summary>
        /// Created with _recentPhotosView on the first refresh that has items, and disposed with it
        /// in DestroyRecentPhotosView.
        /// </summary>
        RecentPhotosViewController _recentPhotosViewController;
        RecentPhotosView _recentPhotosView;
        NSTextField _lastUploadedView;

        /// <summary>
        /// These constraints reference all three empty-state subviews, so they are removed before
        /// those views are rebuilt or torn down.
        /// </summary>
        NSLayoutConstraint[] _emptyViewConstraints;
        NSImageView _emptyViewIllustration;
        NSTextField _dragAndDropTextView;
        NSStackView _browseView;
        DriveButton _browseButton;
        NSTextField _browseButtonTextView;

        #endregion

        /// <summary>
        /// All setup runs here, so the header and _viewRecentPhotosButton already exist before any
        /// caller reads ViewRecentPhotos.
        /// </summary>
        public RecentUploadsView()
        {
            Initialize();
        }

        #region Private methods

        void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = nameof(RecentUploadsView);
            CornerRadius = LayoutParams.FromLTRB(16);
            BackgroundColor = UIExtensions.WindowChromeLightColor;
            StrokeWidth = 0.5f;
            // The shadow is assigned through _shadow as well so the instance can be disposed
            // later.
            Shadow = _shadow = new NSShadow
            {
                ShadowBlurRadius = 2,
                ShadowOffset = new CGSize(0, -4),
                ShadowColor = UIExtensions.DefaultShadowColor
            };

            AddSubviews();
        }

        void AddSubviews()
        {
            _headerView = new RoundedNSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_headerView),
                CornerRadius = new LayoutParams {T = 0, R = 0, L = 16, B = 16},
                BackgroundColor = UIExtensions.WindowChromeDarkColor,
                StrokeWidth = 0
            };

            // The box acts as a 1-point line: the constraints below pin it to the header's
            // leading, trailing and bottom edges with height 1, and its fill and border both use
            // the header color.
            _headerBox = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = UIExtensions.WindowChromeDarkColor,
                BorderColor = UIExtensions.WindowChromeDarkColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom,
                Identifier = nameof(_headerBox)
            };

            _recentUploadsTitle = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(14),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_recentUploadsTitle),
                TextColor = UIExtensions.WhiteButtonColor,
                StringValue = Resources.Strings.clouddrive_desktop_hometab_recentuploads
            };

            // Hover color is set equal to normal color, so hovering leaves the text color
            // unchanged, and underlining is turned off.
            _viewRecentPhotosButton = DriveButton.HyperlinkButton(Resources.Strings.clouddrive_desktop_hometab_viewrecentphotos);
            _viewRecentPhotosButton.FontSize = 12;
            _viewRecentPhotosButton.NormalTextColor = _viewRecentPhotosButton.HoverTextColor = UIExtensions.WhiteButtonColor;
            _viewRecentPhotosButton.TextUnderlineStyle = NSUnderlineStyle.None;

            // Title and line are children of the header, while the link button is a child of the
            // card; it is aligned to the title's bottom edge and sits 10 points in from the card's
            // trailing edge.
            _headerView.AddSubview(_recentUploadsTitle);
            _headerView.AddSubview(_headerBox);

            AddSubview(_headerView);
            AddSubview(_viewRecentPhotosButton);

            // The header spans the full width, is pinned to the top and is 40 points tall, with
            // the title centered in it. Both body layouts later attach to the header's bottom
            // edge.
            AddConstraints(new []
            {
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 40),

                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 1),

                NSLayoutConstraint.Create(_recentUploadsTitle, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_recentUploadsTitle, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_viewRecentPhotosButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _recentUploadsTitle, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_viewRecentPhotosButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -10)
            });
        }

        /// <summary>
        /// Shows the photo layout. It removes the empty state first. The label and the photo view
        /// are created only on the first call, so their constraints are added once, and later calls
        /// just update the label text and reload the photos.
        /// </summary>
        void RefreshRecentPhotosView(RecentUploadsViewModel recentUploadsViewModel)
        {
            DestroyEmptyView();

            if (_lastUploadedView == null)
            {
                _lastUploadedView = new NSTextField
                {
                    Font = NSFont.SystemFontOfSize(10),
                    Editable = false,
                    Bordered = false,
                    Selectable = false,
                    DrawsBackground = false,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = nameof(_lastUploadedView),
                    TextColor = UIExtensions.WhiteButtonColor,
                    AlphaValue = (nfloat) 0.7
                };

                // The label is added and constrained before the photo view exists because the
                // photo view's bottom constraint refers to the label's top.
                AddSubview(_lastUploadedView);
                _lastUploadedViewConstraints = new []
                {
                    NSLayoutConstraint.Create(_lastUploadedView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, -5),
                    NSLayoutConstraint.Create(_lastUploadedView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0)
                };
                AddConstraints(_lastUploadedViewConstraints);
            }

            // Uses the time of the first item in RecentUploads, so the collection order decides
            // which upload is reported; MinValue is used only if that first item is null.
            _lastUploadedView.StringValue = string.Format(
                Resources.Strings.clouddrive_desktop_hometab_recents_lastuploaded,
                (recentUploadsViewModel.RecentUploads.FirstOrDefault()?.UploadTime ?? DateTimeOffset.MinValue).ToAgoShortString());

            // The controller is built with the view model from this first call and is reused
            // afterward, even if a later Refresh passes a different view model.
            if (_recentPhotosView == null)
            {
                _recentPhotosViewController = new RecentPhotosViewController(recentUploadsViewModel);
                _recentPhotosView = _recentPhotosViewController.View;
                AddSubview(_recentPhotosView);
                // Vertical chain: 10 points below the header, a fixed 155-point height, then 7
                // points above the label, which is 5 points above the card bottom. The constrained
                // card height is therefore 40 + 10 + 155 + 7 + label height + 5, with 10-point
                // side insets.
                _recentPhotosViewConstraints = new[]
                {
                    NSLayoutConstraint.Create(_recentPhotosView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1, 10),
                    NSLayoutConstraint.Create(_recentPhotosView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 10),
                    NSLayoutConstraint.Create(_recentPhotosView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -10),
                    NSLayoutConstraint.Create(_recentPhotosView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 155),
                    NSLayoutConstraint.Create(_recentPhotosView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _lastUploadedView, NSLayoutAttribute.Top, 1, -7)
                };
                AddConstraints(_recentPhotosViewConstraints);
            }

            // Runs on every call, so an existing photo view shows the new contents without being
            // rebuilt.
            _recentPhotosView.Load(recentUploadsViewModel.RecentUploads);
        }

        /// <summary>
        /// Shows the empty state. It removes the photo layout first and creates each empty-state
        /// subview only if it is missing. It always replaces the whole constraint set, removing the
        /// old array before adding the new one, so repeated calls never stack duplicate
        /// constraints.
        /// </summary>
        void AddOrRefreshEmptyView()
        {
            DestroyRecentPhotosView();

            if (_emptyViewIllustration == null)
            {
                _emptyViewIllustration = new NSImageView
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = nameof(_emptyViewIllustration),
                    Image = EmptyViewIllustration,
                    ImageScaling = NSImageScale.ProportionallyUpOrDown
                };
                AddSubview(_emptyViewIllustration);
            }

            if (_dragAndDropTextView == null)
            {
                _dragAndDropTextView = new NSTextField
                {
                    Font = NSFont.BoldSystemFontOfSize(14),
                    Editable = false,
                    Bordered = false,
                    Selectable = false,
                    BackgroundColor = NSColor.Clear,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = nameof(_dragAndDropTextView),
                    TextColor = UIExtensions.WhiteButtonColor,
                    StringValue = Resources.Strings.clouddrive_desktop_hometab_emptystate_dragdroptitle
                };
                AddSubview(_dragAndDropTextView);
            }

            // The browse row is a horizontal stack of a link button and a text label 1 point
            // apart. The button is created only here, so BrowseAndBackup stays null until the
            // empty state is shown.
            if (_browseView == null)
            {
                _browseView = new NSStackView
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                    Spacing = 1,
                    Identifier = nameof(_browseView)
                };

                _browseButton = DriveButton.HyperlinkButton(Resources.Strings.clouddrive_desktop_hometab_emptystate_browsebuttontitle);
                _browseButton.FontSize = 12;
                _browseButton.TextUnderlineStyle = NSUnderlineStyle.None;

                _browseButtonTextView = new NSTextField
                {
                    Font = NSFont.BoldSystemFontOfSize(12),
                    Editable = false,
                    Bordered = false,
                    Selectable = false,
                    BackgroundColor = NSColor.Clear,
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = nameof(_browseButtonTextView),
                    TextColor = UIExtensions.WhiteButtonColor,
                    StringValue = Resources.Strings.clouddrive_desktop_hometab_emptystate_browsetitle
                };

                // Leading gravity places the button first and the label right after it.
                _browseView.SetViews(new NSView[] { _browseButton, _browseButtonTextView }, NSStackViewGravity.Leading);

                AddSubview(_browseView);
            }

            if (_emptyViewConstraints != null)
            {
                RemoveConstraints(_emptyViewConstraints);
            }

            // The illustration is fixed at 249 by 94 points directly under the header, the
            // drag-and-drop title sits 20 points below it and the browse row 1 point below that,
            // all centered horizontally.
            _emptyViewConstraints = new []
            {
                NSLayoutConstraint.Create(_emptyViewIllustration, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_emptyViewIllustration, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_emptyViewIllustration, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 94f),
                NSLayoutConstraint.Create(_emptyViewIllustration, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 249f),

                NSLayoutConstraint.Create(_dragAndDropTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_dragAndDropTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _emptyViewIllustration, NSLayoutAttribute.Bottom, 1, 20),

                NSLayoutConstraint.Create(_browseView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_browseView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _dragAndDropTextView, NSLayoutAttribute.Bottom, 1, 1)
            };
            AddConstraints(_emptyViewConstraints);

            NeedsDisplay = true;
        }

        /// <summary>
        /// Removes the constraints before the views, then removes, disposes and clears each
        /// empty-state subview. Every step tolerates null, so calling this when the empty state was
        /// never built changes nothing. Cleared fields make the next AddOrRefreshEmptyView build
        /// fresh views.
        /// </summary>
        void DestroyEmptyView()
        {
            if (_emptyViewConstraints != null)
            {
                RemoveConstraints(_emptyViewConstraints);
            }
            _emptyViewConstraints = null;
            _emptyViewIllustration?.RemoveFromSuperview();
            _dragAndDropTextView?.RemoveFromSuperview();
            _browseView?.RemoveFromSuperview();
            _browseButton?.RemoveFromSuperview();
            _browseButtonTextView?.RemoveFromSuperview();
            _emptyViewIllustration?.Dispose();
            _dragAndDropTextView?.Dispose();
            _browseView?.Dispose();
            _browseButton?.Dispose();
            _browseButtonTextView?.Dispose();
            _emptyViewIllustration = null;
            _dragAndDropTextView = null;
            _browseView = null;
            _browseButton = null;
            _browseButtonTextView = null;
        }

        /// <summary>
        /// Counterpart of DestroyEmptyView for the photo layout. It drops both constraint arrays,
        /// then removes and disposes the photo view, its controller and the label, and clears their
        /// fields so the next refresh with items recreates them.
        /// </summary>
        void DestroyRecentPhotosView()
        {
            if (_recentPhotosViewConstraints != null)
            {
                RemoveConstraints(_recentPhotosViewConstraints);
            }

            if (_lastUploadedViewConstraints != null)
            {
                RemoveConstraints(_lastUploadedViewConstraints);
            }

            _recentPhotosViewConstraints = null;

            _recentPhotosView?.RemoveFromSuperview();
            _recentPhotosView?.Dispose();
            _recentPhotosView = null;

            _recentPhotosViewController?.Dispose();
            _recentPhotosViewController = null;

            _lastUploadedViewConstraints = null;

            _lastUploadedView?.RemoveFromSuperview();
            _lastUploadedView?.Dispose();
            _lastUploadedView = null;
        }

        #endregion

        #region UI Observables

        /// <summary>
        /// Reads _viewRecentPhotosButton, which exists from construction until Dispose.
        /// </summary>
        public IObservable<Unit> ViewRecentPhotos => _viewRecentPhotosButton.AsObservable();

        /// <summary>
        /// Null whenever the empty state is not shown, and a new button is created each time the
        /// empty state is rebuilt, so callers must read this again after every Refresh.
        /// </summary>
        [CanBeNull]
        public IObservable<Unit> BrowseAndBackup => _browseButton?.AsObservable();

        #endregion

        /// <summary>
        /// The layout depends only on the current count, so a change from items to none switches to
        /// the empty state, and a later refresh with items switches back.
        /// </summary>
        public void Refresh(RecentUploadsViewModel recentUploadsViewModel)
        {
            if (recentUploadsViewModel == null) throw new ArgumentNullException(nameof(recentUploadsViewModel), "[NullGuard] recentUploadsViewModel is null.");

            if (recentUploadsViewModel.RecentUploads.Count > 0)
            {
                RefreshRecentPhotosView(recentUploadsViewModel);
            }
            else
            {
                AddOrRefreshEmptyView();
            }
        }

        /// <summary>
        /// Height is 40 + title height + photo view height + label height, with each absent body
        /// part counting as 0. In the empty state this is only 40 plus the title height, because
        /// the empty-state subviews are not counted. Width is the current frame width.
        /// </summary>
        public override CGSize IntrinsicContentSize
        {
            get
            {
                var calculatedWidth = Frame.Width;
                var calculatedHeight = 40 + _recentUploadsTitle.IntrinsicContentSize.Height + (_recentPhotosView?.IntrinsicContentSize.Height ?? 0) + (_lastUploadedView?.IntrinsicContentSize.Height ?? 0);
                return new CGSize(calculatedWidth, calculatedHeight);
            }
        }

        /// <summary>
        /// Header parts are released only when disposing, and the two destroy methods then clear
        /// the swappable body. The fields below are nulled on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _shadow?.Dispose();
                _headerView?.Dispose();
                _headerBox?.Dispose();
                _recentUploadsTitle?.Dispose();
                _viewRecentPhotosButton?.Dispose();
                DestroyEmptyView();
                DestroyRecentPhotosView();
            }
            _shadow = null;
            _headerView = null;
            _headerBox = null;
            _recentUploadsTitle = null;
            _viewRecentPhotosButton = null;
            base.Dispose(disposing);
        }

        #region Static Tools

        /// <summary>
        /// Loaded once and shared by all instances; AddOrRefreshEmptyView assigns it to each newly
        /// created illustration view.
        /// </summary>
        static readonly NSImage EmptyViewIllustration = NSImage.ImageNamed("hanging-pics-small-illo");

        #endregion
    }
}

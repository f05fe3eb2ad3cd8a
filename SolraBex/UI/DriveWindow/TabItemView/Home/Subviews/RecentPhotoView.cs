/*
 * A fixed 150x150 clickable photo tile: an image view with a 35-point loading spinner centered on
 * top of it. LoadImage swaps in an image from a file path and then stops the spinner, while
 * ToggleLoading starts or stops it on request. A tracking area rebuilt in UpdateTrackingAreas
 * delivers enter and exit events. These add or remove a blue 2-point border and switch between
 * hand and arrow cursors. Each mouse-up pushes a Unit to the OnClick stream.
 */
using System;
using System.Reactive;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    public class RecentPhotoView : NSView
    {
        /// <summary>
        /// Edge length of every tile in points. The image constraints, the layout's ItemSize and
        /// the item's PreferredContentSize all read it, so changing it resizes the image box, the
        /// grid cells and the row math together.
        /// </summary>
        public static readonly CGSize FixedContentSize = new CGSize(150, 150);

        #region Fields

        /// <summary>
        /// The image view is sized by this view's constraints; LoadImage replaces its image, and
        /// UpdateHoverState draws the hover border on its layer.
        /// </summary>
        private NSImageView _photoView;
        private ColoredProgressIndicator _loadingIndicator;
        /// <summary>
        /// Rebuilt on every UpdateTrackingAreas so enter and exit events follow the current Bounds.
        /// It is kept so the stale area can be removed before a new one is added.
        /// </summary>
        private NSTrackingArea _trackingArea;
        /// <summary>
        /// MouseUp pushes into this subject, and OnClick hands it out read-only; it is readonly
        /// because subscribers hold on to this one instance.
        /// </summary>
        private readonly SubjectLite<Unit> _onClick;

        #endregion

        public RecentPhotoView()
        {
            _onClick = new SubjectLite<Unit>();

            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "RecentPhotoView";

            AddSubviews();
        }

        private void AddSubviews()
        {
            // ProportionallyUpOrDown keeps the aspect ratio, so a non-square thumbnail is scaled
            // to fit the 150x150 box rather than stretched.
            _photoView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ImageScaling = NSImageScale.ProportionallyUpOrDown
            };

            _loadingIndicator = new ColoredProgressIndicator();
            _loadingIndicator.SetColor(Amazon.CloudDrive.Helpers.UIExtensions.WhiteButtonColor);

            AddSubview(_photoView);
            AddSubview(_loadingIndicator);
            // The image view gets only a fixed width and height taken from FixedContentSize. The
            // spinner is a 35x35 square pinned to this view's center, so it overlays the middle of
            // the photo.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(
                    _photoView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute,
                    1f, (float)FixedContentSize.Width),
                NSLayoutConstraint.Create(
                    _photoView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute,
                    1f, (float)FixedContentSize.Height),
                NSLayoutConstraint.Create(
                    _loadingIndicator, NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.CenterX,
                    1f, 0f),
                NSLayoutConstraint.Create(
                    _loadingIndicator, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.CenterY,
                    1f, 0f),
                NSLayoutConstraint.Create(
                    _loadingIndicator, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute,
                    1f, 35f),
                NSLayoutConstraint.Create(
                    _loadingIndicator, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute,
                    1f, 35f)
            });
        }

        private void UpdateHoverState(bool isHovering)
        {
            // Layer is only usable once WantsLayer is true, so it is switched on before the border
            // is changed.
            _photoView.WantsLayer = true;
            
            if (isHovering)
            {
                _photoView.Layer.BorderWidth = 2;
                _photoView.Layer.BorderColor = Amazon.CloudDrive.Helpers.UIExtensions.CloudDriveBlue.CGColor;
                // A pointing-hand cursor over the whole tile marks it as clickable. On exit that
                // rect is removed and an arrow rect is put in its place.
                AddCursorRect(Bounds, NSCursor.PointingHandCursor);
            }
            else
            {
                _photoView.Layer.BorderWidth = 0;
                _photoView.Layer.BorderColor = NSColor.Clear.CGColor;
                RemoveCursorRect(Bounds, NSCursor.PointingHandCursor);
                AddCursorRect(Bounds, NSCursor.ArrowCursor);
            }

            NeedsDisplay = true;
        }

        /// <summary>
        /// Swaps in the image at the given file path. The old image is disposed and cleared first,
        /// so if building the new one throws, the error is logged and the tile is left blank
        /// instead of showing the previous photo. The finally block stops the spinner on success
        /// and failure alike.
        /// </summary>
        public void LoadImage([NotNull] string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            try
            {
                _photoView.Image?.Dispose();
                _photoView.Image = null;
                _photoView.Image = new NSImage(source);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to load thumbnail at path: {source}");
            }
            finally
            {
                _loadingIndicator.StopAnimation(this);
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Starts or stops the spinner. The item's IsLoading subscription calls this, and LoadImage
        /// also stops the spinner on its own.
        /// </summary>
        public void ToggleLoading(bool isLoading)
        {
            if(isLoading)
            {
                _loadingIndicator.StartAnimation(this);
            }
            else
            {
                _loadingIndicator.StopAnimation(this);
            }

            NeedsDisplay = true;
        }

        public void SetTooltip([NotNull] string tooltip)
        {
            if (tooltip == null)
            {
                throw new ArgumentNullException(nameof(tooltip));
            }

            _photoView.ToolTip = tooltip;
        }

        /// <summary>
        /// Emits one Unit for each mouse-up anywhere in the view. RecentPhotoViewItem subscribes to
        /// it to run its click command.
        /// </summary>
        public IObservable<Unit> OnClick => _onClick;

        /// <summary>
        /// AppKit calls this when bounds or visibility change. The old area is removed before one
        /// matching the new Bounds is added, so only one is ever registered. ActiveAlways lets
        /// hover work even when the window isn't key.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            if (_trackingArea != null)
                RemoveTrackingArea(_trackingArea);

            _trackingArea = new NSTrackingArea(Bounds,
                NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
                this, null);
            AddTrackingArea(_trackingArea);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // Subscribers run synchronously here, before AppKit's default mouse-up handling.
            _onClick.OnNext(Unit.Default);
            base.MouseUp(theEvent);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // The hover border and cursor are applied before the base handler runs.
            UpdateHoverState(true);
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            UpdateHoverState(false);
            base.MouseExited(theEvent);
        }

        /// <summary>
        /// Managed disposal releases the current image and both subviews. The fields are nulled in
        /// both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _photoView?.Image?.Dispose();
                _photoView?.Dispose();
                _loadingIndicator?.Dispose();
            }
            
            _photoView = null;
            _loadingIndicator = null;
            base.Dispose(disposing);
        }
    }
}

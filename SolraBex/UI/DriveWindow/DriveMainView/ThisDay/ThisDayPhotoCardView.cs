/*
 * An image view that shows one photo thumbnail cropped to a card size, with a hover effect and an
 * optional selection border. Refresh sets CardSize and releases the previous image. When the photo
 * info has a NodeId, it loads the thumbnail or a placeholder, crops it and rebuilds the blue
 * overlay used on hover. A tracking area rebuilt on every UpdateTrackingAreas drives MouseEntered
 * and MouseExited, which switch cursor and opacity through RefreshHoverState. CardSize is also
 * reported as the intrinsic content size.
 */
using System;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.Services.Photos.Model;
using Foundation;
using ObjCRuntime;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    public class ThisDayPhotoCardView : NSImageView
    {
        private NSImage _thisDayPhoto;
        private ThisDayPhotoInfo ThisDayPhotoInfo;
        private NSTrackingArea _trackingArea;
        private RoundedNSView _maskOverlayView;

        /// <summary>
        /// Set at the start of each Refresh, before the crop uses it.
        /// </summary>
        protected CGSize CardSize { get; private set; }
        public int PhotoIndex { get; set; }

        public ThisDayPhotoCardView()
        {
            Initialize();
            Identifier = "ThisDayPhotoCardView";
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            // A backing layer is required for the border that the highlight methods draw.
            WantsLayer = true;
        }

        /// <summary>
        /// Hovering gives a pointing-hand cursor, the card at 0.8 opacity and the overlay at 0.5.
        /// Leaving restores the arrow cursor, full opacity and a transparent overlay.
        /// </summary>
        private void RefreshHoverState(bool isHovering)
        {
            if (isHovering)
            {
                AddCursorRect(Bounds, NSCursor.PointingHandCursor);
                AlphaValue = 0.8f;
                // The overlay exists only once ApplyMask has run; a card never refreshed with a
                // NodeId has none to raise.
                if (_maskOverlayView != null)
                {
                    _maskOverlayView.AlphaValue = 0.5f;
                }
            }
            else
            {
                RemoveCursorRect(Bounds, NSCursor.PointingHandCursor);
                AddCursorRect(Bounds, NSCursor.ArrowCursor);
                AlphaValue = 1f;
                if (_maskOverlayView != null)
                {
                    _maskOverlayView.AlphaValue = 0f;
                }
            }

            NeedsDisplay = true;
        }

        /// <summary>
        /// Releases only the photo image. The overlay and tracking area are handled by ApplyMask
        /// and Dispose.
        /// </summary>
        protected void CleanUp()
        {
            _thisDayPhoto?.Dispose();
            _thisDayPhoto = null;
        }

        protected void ApplyMask()
        {
            // The old overlay is removed and disposed first, so repeated refreshes keep a single
            // overlay subview.
            if(_maskOverlayView != null)
            {
                _maskOverlayView.RemoveFromSuperview();
                _maskOverlayView.Dispose();
                _maskOverlayView = null;
            }

            // Starts fully transparent, so it shows only while the card is hovered.
            _maskOverlayView = new RoundedNSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = UIExtensions.CloudDriveBlue,
                AlphaValue = 0f
            };

            AddSubview(_maskOverlayView);

            // Pinned to all four edges, with Plus shifting the top edge by 3 and the trailing edge
            // by -3.
            AddConstraints(new[]
            {
                _maskOverlayView.SameTopAs(this).Plus(3),
                _maskOverlayView.SameBottomAs(this),
                _maskOverlayView.SameLeadingAs(this),
                _maskOverlayView.SameTrailingAs(this).Plus(-3)
            });
        }

        protected void AddOrRefreshViews(ThisDayPhotoInfo thisDayPhotoInfo)
        {
            _thisDayPhoto?.Dispose();
            // A null or empty thumbnail path falls back to the bundled placeholder image.
            _thisDayPhoto = (thisDayPhotoInfo.ThumbnailPath != null && thisDayPhotoInfo?.ThumbnailPath != string.Empty)? new NSImage(thisDayPhotoInfo.ThumbnailPath): NSImage.ImageNamed("album-placeholder-single");
            // CardSize must already be set, which Refresh does before calling here.
            _thisDayPhoto = _thisDayPhoto.CenterCrop(CardSize);
            Image = _thisDayPhoto;
            ApplyMask();
        }

        public void AddHighLightSelected()
        {
            Layer.BorderWidth = 3f;
            Layer.BorderColor = UIExtensions.CloudDriveBlue.CGColor;
        }

        public void RemoveHighLightSelected()
        {
            Layer.BorderWidth = 0f;
            Layer.BorderColor = NSColor.Clear.CGColor;
        }

        public void Refresh(ThisDayPhotoInfo thisDayPhotoInfo, int photoIndex, CGSize cardSize)
        {
            if (thisDayPhotoInfo == null)
            {
                throw new ArgumentNullException("thisDayPhotoInfo", "[NullGuard] thisDayPhotoInfo is null.");
            }

            CardSize = cardSize;

            // The old image is released even when the new info has no NodeId.
            CleanUp();

            // When NodeId is null only CleanUp runs, and ThisDayPhotoInfo and PhotoIndex keep
            // their earlier values.
            if (thisDayPhotoInfo?.NodeId != null)
            {
                AddOrRefreshViews(thisDayPhotoInfo);
                ThisDayPhotoInfo = thisDayPhotoInfo;
                PhotoIndex = photoIndex;
            }
        }

        public override CGSize IntrinsicContentSize
        {
            get { return CardSize; }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Worked: with a 120×120 dirty rect and a 100×100 image, dx = dy = (120 − 100 − 6) / 2
            // = 7. The image is drawn at (7, 7) at its own size, centered on the dirty rect's size
            // rather than on Bounds.
            var borderWidth = 6f;
            nfloat dx = (dirtyRect.Width - Image.Size.Width - borderWidth) / 2;
            nfloat dy = (dirtyRect.Height - Image.Size.Height - borderWidth) / 2;

            Image.Draw(new CGRect(dx, dy, Image.Size.Width, Image.Size.Height));
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // The previous area is removed so only one area, matching the current Bounds, stays
            // registered.
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            AddTrackingArea(_trackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");
            }

            // Only events from this view's current tracking area change the hover state. Base
            // handling runs either way.
            if (theEvent.TrackingArea == _trackingArea)
            {
                RefreshHoverState(true);
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");
            }

            if (theEvent.TrackingArea == _trackingArea)
            {
                RefreshHoverState(false);
            }

            base.MouseExited(theEvent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _trackingArea?.Dispose();
                _maskOverlayView?.Dispose();
            }

            _trackingArea = null;
            _maskOverlayView = null;
            base.Dispose(disposing);
        }
    }
}

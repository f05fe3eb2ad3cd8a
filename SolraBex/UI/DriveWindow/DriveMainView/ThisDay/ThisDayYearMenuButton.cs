/*
 * Draws a year label as a clickable text button in the year menu. Refresh stores the year, its
 * index and the size given by the layout, and IntrinsicContentSize reports that size back to Auto
 * Layout. DrawRect centers the title with the current font and color, while the highlight methods
 * switch between a bold highlighted style and a plain style. A tracking area that follows the
 * bounds feeds MouseEntered and MouseExited, which dim the button and show a pointing-hand cursor
 * while hovering.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using static Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    /// <summary>
    /// Generic Single Button View with a draws text-based button
    /// </summary>
    public class ThisDayYearMenuButton : NSBox
    {
        /// <summary>
        /// Rebuilt whenever tracking areas are updated; the mouse handlers react only to events
        /// from the current instance.
        /// </summary>
        private NSTrackingArea _trackingArea;

        public float FontSize { get; set; } = 16.0f;
        public NSColor TextColor { get; set; } = NSColor.White;

        public ThisDayYearMenuButton()
        {
            Initialize();
            Identifier = "ThisDayYearMenuButton";
            // The font is fixed from FontSize here, so changing FontSize later takes effect only
            // when a highlight method rebuilds the font.
            Font = NSFont.SystemFontOfSize((nfloat)FontSize);
        }

        /// <summary>
        /// Part of data model for NSCollectionViewDataSource delegate object. Each variation
        /// of this object requires a unique implmentation to load view-specific properties.
        /// </summary>
        public int YearIndex { get; set; }

        /// <summary>
        /// To account for non-standard collection view shape (non-squared cards), this property
        /// is to maintain an adjusted card size based on the superview of this btn
        /// </summary>
        protected CGSize CardSize { get; private set; }

        public NSFont Font { get; set; }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true; //needed to override drawRect
        }

        /// <summary>
        /// Hovering shows a pointing-hand cursor and dims the button to 80% opacity; leaving
        /// restores the arrow cursor and full opacity. The button is then redrawn.
        /// </summary>
        private void RefreshHoverState(bool isHovering)
        {
            if (isHovering)
            {
                this.AddCursorRect(this.Bounds, NSCursor.PointingHandCursor);
                AlphaValue = 0.8f;
            }
            else
            {
                this.RemoveCursorRect(this.Bounds, NSCursor.PointingHandCursor);
                this.AddCursorRect(this.Bounds, NSCursor.ArrowCursor);
                AlphaValue = 1.0f;
            }

            NeedsDisplay = true;
        }

        public void Refresh(int year, int yearIndex, CGSize cardSize)
        {
            CardSize = cardSize;
            YearIndex = yearIndex;
            // Title holds the year text that DrawRect paints; an empty title draws nothing.
            this.Title = year.ToString();
        }

        public void AddHighLightSelected()
        {
            TextColor = CloudDriveBlue;
            Font = NSFont.BoldSystemFontOfSize((nfloat)FontSize);
            NeedsDisplay = true;
        }

        public void RemoveHighLightSelected()
        {
            TextColor = WhiteButtonColor;
            Font = NSFont.SystemFontOfSize((nfloat)FontSize);
            NeedsDisplay = true;
        }

        /// <summary>
        /// Stays zero until Refresh supplies the size that the layout computed for the item.
        /// </summary>
        public override CGSize IntrinsicContentSize => CardSize;

        public override void DrawRect(CGRect dirtyRect)
        {
            if (!string.IsNullOrEmpty(Title))
            {
                var stringAttributes = new NSStringAttributes
                {
                    Font = Font,
                    ForegroundColor = TextColor,
                    ParagraphStyle = new NSMutableParagraphStyle
                    {
                        Alignment = NSTextAlignment.Center,
                    }
                };

                var titleSize = new NSString(Title).StringSize(stringAttributes);
                var attributtedString = new NSAttributedString(Title, stringAttributes);
                // Centers the title and rounds the offset up to whole points. For example, a
                // bounds width of 70 and a title width of 35.5 give ceil(17.25) = 18.
                nfloat titlePosX = Bounds.X + (nfloat)NMath.Ceiling((Bounds.Width - titleSize.Width) / 2.0f);
                nfloat titlePosY = Bounds.Y + (nfloat)NMath.Ceiling((Bounds.Height - titleSize.Height) / 2.0f);

                attributtedString.DrawString(new CGRect(titlePosX, titlePosY, titleSize.Width, titleSize.Height));
            }
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                // Removing the old area first keeps areas from piling up each time the bounds
                // change.
                RemoveTrackingArea(_trackingArea);
            }

            // ActiveAlways delivers enter and exit events even when the window is not key.
            _trackingArea = new NSTrackingArea(Bounds,
                (NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited),
                this, null);

            AddTrackingArea(_trackingArea);
        }

        public override void MouseEntered([NullGuard.NotNull] NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // Events from other tracking areas are passed to the base class without changing the
            // hover state.
            if (theEvent.TrackingArea == _trackingArea)
            {
                RefreshHoverState(true);
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited([NullGuard.NotNull] NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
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
            }
            // Cleared on both dispose paths so no stale tracking area reference remains.
            _trackingArea = null;

            base.Dispose(disposing);
        }
    }
}

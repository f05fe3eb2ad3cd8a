/*
 * Extends NSButton with a settable cursor, hover and click colors, a hover image and an optional
 * title underline. Mouse enter and exit events come from a tracking area that is rebuilt to the
 * current bounds. They set the hover flag and are passed on to an optional
 * ViewTrackingAreaDelegate. Every appearance setter and state change goes through
 * updateButtonState, which picks a color by priority, swaps the image, recolors the title and
 * re-registers the cursor rect. Subclasses reuse the protected mouse flags and current color and
 * can replace updateButtonState.
 */
using System;

using AppKit;
using Amazon.CloudDrive.Helpers;
using NullGuard;

using Foundation;

#pragma warning disable CS0618
namespace Amazon.CloudDrive.Controls
{
    [Obsolete("Use DriveButton instead")]
    [Register("CustomCursorButton")]
    public class CustomCursorButton : NSButton
    {
        private NSCursor _cursor;
        protected NSTrackingArea _trackingArea;

        private NSColor _fontColor;
        private NSColor _disabledFontColor;
        private NSColor _normalColor;
        private NSColor _hoverColor;
        private NSColor _clickColor;
        private NSColor _disabledColor;
        private NSImage _normalImage;
        private NSImage _hoverImage;
        private NSUnderlineStyle _underlineStyle;

        /// <summary>
        /// _mouseInside and _mouseDown are the state inputs of updateButtonState. This class sets
        /// only _mouseInside; _mouseDown is set by subclasses such as SolidButton.
        /// </summary>
        protected bool _mouseInside = false;
        protected bool _mouseDown = false;

        /// <summary>
        /// Holds the color chosen by the last updateButtonState call. It is null when the matching
        /// color property was never set.
        /// </summary>
        protected NSColor _currentColor;

        public ViewTrackingAreaDelegate TrackingAreaDelegate { get; set; }

        /// <summary>
        /// Setting a cursor re-registers the cursor rect at once, so the new cursor applies without
        /// waiting for a state change.
        /// </summary>
        public NSCursor Cursor
        {
            get { return _cursor; }
            set
            {
                _cursor = value;
                ResetCursorRects();
            }
        }

        /// <summary>
        /// The getter returns the stored normal image, not what base.Image currently shows, so
        /// reading Image while hovering still gives the normal image.
        /// </summary>
        public override NSImage Image
        {
            get
            {
                return _normalImage;
            }
            set
            {
                _normalImage = value;
                updateButtonState();
            }
        }

        public NSImage HoverImage
        {
            get
            {
                return _hoverImage;
            }
            set
            {
                _hoverImage = value;
                updateButtonState();
            }
        }

        /// <summary>
        /// Changing Enabled re-registers the cursor rect, so a disabled button falls back to the
        /// arrow cursor.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                ResetCursorRects();
            }
        }

        public NSColor FontColor
        {
            get
            {
                return _fontColor;
            }
            set
            {
                _fontColor = value;
                updateButtonState();
            }
        }

        public NSColor DisabledFontColor
        {
            get
            {
                return _disabledFontColor;
            }
            set
            {
                _disabledFontColor = value;
                updateButtonState();
            }
        }

        public NSColor NormalColor
        {
            get
            {
                return _normalColor;
            }
            set
            {
                _normalColor = value;
                updateButtonState();
            }
        }

        public NSColor HoverColor
        {
            get
            {
                return _hoverColor;
            }
            set
            {
                _hoverColor = value;
                updateButtonState();
            }
        }

        public NSColor ClickColor
        {
            get
            {
                return _clickColor;
            }
            set
            {
                _clickColor = value;
                updateButtonState();
            }
        }

        public NSColor DisabledColor
        {
            get
            {
                return _disabledColor;
            }
            set
            {
                _disabledColor = value;
                updateButtonState();
            }
        }

        public NSUnderlineStyle UnderlineStyle
        {
            get
            {
                return _underlineStyle;
            }
            set
            {
                _underlineStyle = value;
                updateButtonState();
            }
        }

        public CustomCursorButton(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public CustomCursorButton([NullGuard(ValidationFlags.Arguments)] NSCoder coder) : base(coder) { }

        public CustomCursorButton() { }

        /// <summary>
        /// Rebuilds the tracking area from the current Bounds each time AppKit asks, so enter and
        /// exit events still match the view after a resize. ActiveAlways delivers them even when
        /// the window is not key. The view itself is the owner, so it receives MouseEntered and
        /// MouseExited.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            _trackingArea = new NSTrackingArea(Bounds,
                (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways),
                this, null);
            AddTrackingArea(_trackingArea);
        }

        public override void AwakeFromNib()
        {
            updateButtonState();
        }

        /// <summary>
        /// With a cursor set, the whole bounds get the custom cursor while enabled and the arrow
        /// while disabled. Without one, NSButton's own cursor rects are kept.
        /// </summary>
        public override void ResetCursorRects()
        {
            if (Cursor != null && NSCursor.ArrowCursor != null)
            {
                AddCursorRect(Bounds, Enabled ? Cursor : NSCursor.ArrowCursor);
            }
            else
            {
                base.ResetCursorRects();
            }
        }

        /// <summary>
        /// The hover state changes only while enabled, but the delegate is told about every entry.
        /// </summary>
        public override void MouseEntered([NullGuard(ValidationFlags.Arguments)] NSEvent theEvent)
        {
            if (Enabled)
            {
                _mouseInside = true;
                updateButtonState();
            }

            if (TrackingAreaDelegate != null)
            {
                TrackingAreaDelegate.OnMouseEntered(theEvent);
            }
        }

        public override void MouseExited([NullGuard(ValidationFlags.Arguments)] NSEvent theEvent)
        {
            if (Enabled)
            {
                _mouseInside = false;
                updateButtonState();
            }

            if (TrackingAreaDelegate != null)
            {
                TrackingAreaDelegate.OnMouseExited(theEvent);
            }
        }

        /// <summary>
        /// Sends a blank exit event so that a button hidden while hovered does not come back in its
        /// hover look. The delegate also receives this synthetic event.
        /// </summary>
        public override void ViewDidUnhide()
        {
            base.ViewDidUnhide();

            MouseExited(new NSEvent());
        }

        /// <summary>
        /// The priority order is disabled, then pressed, then hovering, then normal. For an enabled
        /// button that is pressed with the mouse inside, ClickColor wins. The image changes only in
        /// the hover and normal branches, so a disabled or pressed button keeps whichever image was
        /// set last.
        /// </summary>
        protected virtual void updateButtonState()
        {
            if (!Enabled)
            {
                _currentColor = DisabledColor;
            }
            else if (_mouseDown)
            {
                _currentColor = ClickColor;
            }
            else if (_mouseInside)
            {
                _currentColor = HoverColor;
                base.Image = _hoverImage;
            }
            else
            {
                _currentColor = NormalColor;
                base.Image = _normalImage;
            }

            updateAttributes(_currentColor);

            ResetCursorRects();
        }

        /// <summary>
        /// Copies the cell's title, paints its full length in the given color, and adds the
        /// underline when UnderlineStyle is not None. It then stores the copy back. A null color
        /// returns early, leaving the title and its underline unchanged.
        /// </summary>
        protected void updateAttributes(NSColor color)
        {
            if (color == null)
            {
                return;
            }

            var attrString = new NSMutableAttributedString(Cell.AttributedTitle);
            attrString.AddAttribute(NSStringAttributeKey.ForegroundColor, color,
                new NSRange(0, AttributedTitle.Length));
            if (_underlineStyle != NSUnderlineStyle.None)
            {
                attrString.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32((int)_underlineStyle),
                    new NSRange(0, AttributedTitle.Length));
            }
            Cell.AttributedTitle = attrString;
        }
    }
}

using Amazon.CloudDrive.Controls;
using AppKit;
using Foundation;
using System;

namespace Amazon.CloudDrive.UI.Controls
{
    /// <summary>
    /// This name must match the custom class name used in the nib for the field to be created as
    /// this type.
    /// </summary>
    [Register("HoverableTextField")]
    public class HoverableTextField : NSTextField
    {
        #region Mouse tracking.

        /// <summary>
        /// Gets or sets the mouse tracking area delegate for the view.
        /// </summary>
        /// <value>The tracking area delegate.</value>
        public ViewTrackingAreaDelegate TrackingAreaDelegate { get; set; }

        #region Implementation Details.

        /// <summary>
        /// The current tracking area is kept so it can be removed before a replacement is added.
        /// </summary>
        private NSTrackingArea _trackingArea;

        #endregion

        #endregion

        #region Custom cursor support.

        /// <summary>
        /// The cursor to use when hovering over the text field.
        /// </summary>
        private NSCursor _hoverCursor;

        /// <summary>
        /// Gets or sets the cursor to use when hovering over the text field.
        /// </summary>
        /// <value>The hover cursor.</value>
        public NSCursor HoverCursor
        {
            get => _hoverCursor;
            set
            {
                // Cursor rects are rebuilt right away so the new cursor takes effect. Setting null
                // removes the custom cursor.
                _hoverCursor = value;
                ResetCursorRects();
            }
        }

        #endregion

        #region NSObject implementation.

        public HoverableTextField(IntPtr handle) : base(handle)
        {
        }

		/// <summary>
		/// Called when the field is loaded from a nib or storyboard.
		/// </summary>
		[Export("initWithCoder:")]
        public HoverableTextField(NSCoder coder) : base(coder)
        {
            if (coder is null) throw new ArgumentNullException(nameof(coder));
		}

        public HoverableTextField()
        {
        }

        public override void AwakeFromNib()
        {
            // Applies a HoverCursor that was assigned before the view finished loading.
            ResetCursorRects();
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            // With no delegate assigned, hover events are dropped.
            TrackingAreaDelegate?.OnMouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            TrackingAreaDelegate?.OnMouseExited(theEvent);
        }

        public override void ResetCursorRects()
        {
            // The custom cursor rect is added only when a cursor is set. Otherwise only the base
            // cursor rects apply.
            if (HoverCursor != null) AddCursorRect(Bounds, HoverCursor);
            base.ResetCursorRects();
        }

        public override void UpdateTrackingAreas()
        {
            // Remove any existing tracking area first so we don't have multiple.
            if (_trackingArea != null) RemoveTrackingArea(_trackingArea);

            // Bounds is captured when the area is created, so AppKit calls this method again after
            // a resize. ActiveAlways reports enter and exit even when the window is not key.
            // Because this field is the owner, its MouseEntered and MouseExited receive the
            // events.
            _trackingArea = new NSTrackingArea(
                    Bounds,
                    NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
                    this,
                    null);

            // Adding the area after removing the old one keeps exactly one active area, so each
            // enter and exit is reported only once.
            AddTrackingArea(_trackingArea);
        }

        #endregion
    }
}

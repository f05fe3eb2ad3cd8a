/*
 * Draws a folder-list row with its own selection fill, a hover fill and a one-point divider line,
 * tracking the pointer through one tracking area created on demand. The custom selection and hover
 * fills are drawn only while the window is both main and key; in any other case the default
 * drawing is used.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    using System;
    using System.Linq;

    using CoreGraphics;

    using AppKit;
    using Amazon.CloudDrive.Helpers;

    public class FolderListTableRowView : NSTableRowView
    {
        private bool _mouseInside = false;
        private NSTrackingArea _trackingArea = null;

        public NSColor HighlightColor { get; set; } = UIExtensions.TableSelectionHighlightColor;
        public NSColor HoverColor { get; set; } = UIExtensions.TableHoverHighlightColor;

        public FolderListTableRowView()
        { }

        public FolderListTableRowView(IntPtr handle) : base(handle)
        { }

        /// <summary>
        /// Clears the hover flag without requesting a redraw, unlike SetMouseInside.
        /// </summary>
        public void Reset()
        {
            _mouseInside = false;
        }

        public override void DrawSelection(CGRect dirtyRect)
        {
            // Both checks must pass for the custom fill: a window that is key but not main, or
            // main but not key, gets the default selection drawing.
            if (!Window.IsMainWindow || !Window.IsKeyWindow)
            {
                base.DrawSelection(dirtyRect);
                return;
            }

            Emphasized = true;

            var bounds = Bounds;
            // Grows the fill 2 points past every edge so no unfilled seam shows along the row's
            // border.
            bounds.Inflate(2f, 2f);

            var path = NSBezierPath.FromRect(bounds);

            HighlightColor.SetFill();
            path.Fill();
        }

        public override void DrawBackground(CGRect dirtyRect)
        {
            // Hover fill needs an active window and the pointer inside; a selected row skips it,
            // leaving its look to DrawSelection.
            if (!Window.IsMainWindow || !Window.IsKeyWindow || !_mouseInside)
            {
                base.DrawBackground(dirtyRect);
                return;
            }

            if (!Selected)
            {
                var bounds = Bounds;
                var path = NSBezierPath.FromRect(bounds);

                HoverColor.Set();
                path.Fill();
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);

            // Offsetting by half a point centres a one-point stroke on a pixel row instead of
            // splitting it across two; the ends reach half a point past each side.
            var top = Bounds.GetMaxY() - 0.5;
            var left = Bounds.GetMinX() - 0.5;
            var right = Bounds.GetMaxX() + 0.5;

            UIExtensions.DividerColor.SetStroke();
            NSBezierPath.StrokeLine(new CGPoint(left, top), new CGPoint(right, top));
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));

            SetMouseInside(true);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));

            SetMouseInside(false);
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            EnsureTrackingArea();

            // The area is created once and added again only if it is not already among this view's
            // tracking areas, so repeated calls add no duplicates.
            if (!TrackingAreas().Contains(_trackingArea))
            {
                AddTrackingArea(_trackingArea);
            }

            // Recomputes hover from the pointer's current position so the fill matches where the
            // pointer is after tracking areas update, without waiting for an enter or exit event.
            SetMouseInside(IsMouseInRect(ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null), Bounds));
        }

        private void SetMouseInside(bool isInside)
        {
            if (_mouseInside != isInside)
            {
                _mouseInside = isInside;
                SetNeedsDisplayInRect(Bounds);
            }
        }

        private void EnsureTrackingArea()
        {
            if (_trackingArea == null)
            {
                // An empty rectangle combined with InVisibleRect makes the area follow the visible
                // rectangle, so it needs no resizing when the row changes size.
                _trackingArea = new NSTrackingArea(CGRect.Empty, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
            }
        }
    }
}

/*
 * A table row that swaps its background fill for HoverColor while the pointer is inside, and
 * strokes a divider along its max-Y edge. A tracking area rebuilt on each UpdateTrackingAreas
 * feeds MouseEntered and MouseExited, which set IsMouseInside. Changing that flag requests a
 * redraw, and DrawBackground reads it to pick the fill. PrepareForReuse clears the flag so a
 * recycled row does not keep the hover colour.
 */
using System;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.TableControls
{
    public class TableRowView : NSTableRowView
    {
        public bool DrawsDivider { get; set; } = true;

        public TableRowView()
        {
            // A clear background lets the table behind show through except while hovered.
            BackgroundColor = NSColor.Clear;
        }

        /// <summary>
        /// When null, hovering never changes the fill.
        /// </summary>
        public NSColor HoverColor { get; set; }

        private NSTrackingArea _trackingArea;
        private bool _isMouseInside;
        public bool IsMouseInside
        {
            get
            {
                return _isMouseInside;
            }
            private set
            {
                // Only a real change requests a redraw, so repeated enter or exit events cost
                // nothing.
                if (value != _isMouseInside)
                {
                    _isMouseInside = value;

                    SetNeedsDisplayInRect(Bounds);
                }
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);

            if (DrawsDivider)
            {
                // The half-point offsets centre the line half a point inside the max-Y edge and
                // stretch it past both sides. A 300×24 row at the origin gets a line from (-0.5,
                // 23.5) to (300.5, 23.5).
                var y = Bounds.GetMaxY() - 0.5f;
                var x1 = Bounds.GetMinX() - 0.5f;
                var x2 = Bounds.GetMaxX() + 0.5f;

                UIExtensions.DividerColor.SetStroke();
                NSBezierPath.StrokeLine(new CGPoint(x1, y), new CGPoint(x2, y));
            }
        }

        public override void DrawBackground(CGRect dirtyRect)
        {
            if (_isMouseInside && HoverColor != null)
            {
                HoverColor.SetFill();
            }
            else
            {
                BackgroundColor.SetFill();
            }

            var nsBezierPath = NSBezierPath.FromRect(dirtyRect);
            nsBezierPath.Fill();
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            // ActiveAlways keeps hover working when the window is not key, and rebuilding here
            // keeps the area equal to the current Bounds.
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);
            AddTrackingArea(_trackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), $"[NullGuard] {nameof(theEvent)} is null.");
            }

            IsMouseInside = true;
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), $"[NullGuard] {nameof(theEvent)} is null.");
            }

            IsMouseInside = false;
            base.MouseExited(theEvent);
        }

        public override void PrepareForReuse()
        {
            base.PrepareForReuse();
            // Cleared through the property, so a row that was hovered is redrawn with its plain
            // background before reuse.
            IsMouseInside = false;
        }
    }
}

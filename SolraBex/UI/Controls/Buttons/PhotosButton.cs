using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    // custom button, using the drawing methods on NSButton - simpler subclassing becuase most of the
    // event-driven logic is done at View, not SubView. The only unforunate part about this implementation
    // is that there is no easy way to bind down to spinner or image inside the view.
    public abstract class PhotosButton : NSButton
    {
        private readonly CGSize _size;
        private NSTrackingArea _trackingArea;

        protected NSColor StrokeColor { get; set; } = NSColor.Clear;
        protected NSColor FillColor { get; set; } = NSColor.Clear;
        protected NSColor TextColor { get; set; } = UIExtensions.PrimaryTextColor;
        protected NSCursor Cursor { get; set; } = NSCursor.PointingHandCursor;

        protected PhotosButton(CGSize size)
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            // Fixed size that drives both IntrinsicContentSize and the drawn shape, whatever the
            // actual bounds are.
            _size = size;
            Activated += OnActivated;
        }

        protected float StrokeWidth { get; set; }
        protected float CornerRadius { get; set; }
        protected float ContentPadding { get; set; }

        protected virtual void OnActivated(object sender, EventArgs args)
        {
            // A click is handled like a left mouse-up so subclasses get one code path.
            HandleMouseEvent(NSEventType.LeftMouseUp);
        }

        protected virtual void HandleMouseEvent(NSEventType type)
        {
            // Base only redraws; subclasses override this to change colours by event type before
            // drawing.
            NeedsDisplay = true;
        }

        // When NSView.Layer is active, this property is not needed - constraints are overriden by view bounds. 
        public override CGSize IntrinsicContentSize => _size;

        public override void DrawRect(CGRect dirtyRect)
        {
            var context = NSGraphicsContext.CurrentContext;
            context.SaveGraphicsState();

            // as much as I hate it - if you do not account for the stroke location to be +1/2 from edge, then
            // the stroke does not know where to be - and thus it get's half cut off because it is +/- 1/2
            // from path in BOTH directions. This way +1 height = +1/2 at bottom, -1/2 at top
            var rect = new CGRect(0.5f, 0.5f, IntrinsicContentSize.Width - 1.0f, IntrinsicContentSize.Height - 1.0f);
            // A rounded path is used only for a positive radius.
            var path = CornerRadius > 0.0f
                ? NSBezierPath.FromRoundedRect(rect, CornerRadius, CornerRadius)
                : NSBezierPath.FromRect(rect);          

            FillColor.SetFill();
            path.Fill();

            if (StrokeWidth > 0.0f)
            {
                path.LineWidth = StrokeWidth;
                StrokeColor.SetStroke();
                path.Stroke();
            }

            // The context is still saved, so subclass drawing happens inside the same state and
            // cannot leak changes.
            DrawSubviewInRect(rect);
            context.RestoreGraphicsState();
        }

        // this could be in control supported drawing of border (STILL ANNOYING)
        protected abstract void DrawSubviewInRect(CGRect rect);

        public override void ResetCursorRects()
        {
            AddCursorRect(Bounds, Cursor);
            base.ResetCursorRects();
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            // MouseEnteredAndExited is what delivers the MouseEntered and MouseExited overrides
            // below.
            _trackingArea = new NSTrackingArea(Bounds,
                NSTrackingAreaOptions.ActiveAlways
                | NSTrackingAreaOptions.MouseEnteredAndExited,
                this,
                null);

            AddTrackingArea(_trackingArea);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            HandleMouseEvent(theEvent.Type);
            base.MouseUp(theEvent);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            HandleMouseEvent(theEvent.Type);
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            HandleMouseEvent(theEvent.Type);
            base.MouseExited(theEvent);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _trackingArea?.Dispose();
                // Detached only on the disposing path, and the tracking area is released with it.
                Activated -= OnActivated;
            }

            base.Dispose(disposing);
        }
    }
}

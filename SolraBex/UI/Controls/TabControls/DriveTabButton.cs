/*
 * A tab button that fills whatever area it redraws with one colour, chosen by mouse state.
 * Pressing picks ActiveBackgroundColor, entering or finishing a click picks HoverBackgroundColor,
 * and leaving restores BackgroundColor. Every mouse override and the Activated event pass through
 * OnMouseEvent, which stores the choice in CurrentColor and requests a redraw; DrawRect then fills
 * with it. Enter and exit events come from a tracking area that is rebuilt on each
 * UpdateTrackingAreas so it always matches the current Bounds.
 */
using System;
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Controls.TabControls
{
    public class DriveTabButton : NSButton
    {
        /// <summary>
        /// Holds the installed tracking area so the next UpdateTrackingAreas can remove it before
        /// adding a fresh one; it is null until the first update.
        /// </summary>
        [CanBeNull] private NSTrackingArea _trackingArea;

        /// <summary>
        /// This class's drawing does not read it; IconTabButton uses it as the margin on every
        /// side.
        /// </summary>
        public virtual float OuterPadding { get; set; } = 24;
        public float FontSize { get; set; } = 15;
        public NSColor HoverBackgroundColor { get; set; } = UIExtensions.TabButtonHoverColor;
        public NSColor BackgroundColor { get; set; } = NSColor.Clear;
        public NSColor ActiveBackgroundColor { get; set; } = UIExtensions.TabButtonActiveColor;
        public NSColor TextColor { get; set; } = UIExtensions.TabButtonTextColor;
        /// <summary>
        /// This is the colour the next DrawRect fills with. It starts clear, so an untouched button
        /// paints nothing visible until its first mouse event.
        /// </summary>
        protected NSColor CurrentColor = NSColor.Clear;
        public NSCursor Cursor { get; set; } = NSCursor.PointingHandCursor;

        public DriveTabButton()
        {
            Initialize();
        }

        public DriveTabButton(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Both constructors share this setup. Turning off autoresizing translation leaves the
        /// button sized only by Auto Layout constraints.
        /// </summary>
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Activated += OnActivated;
        }

        private void OnActivated(object sender, EventArgs args)
        {
            // Activated is raised once a click completes, so it is handled as a mouse-up: the
            // pressed colour falls back to the hover colour.
            OnMouseEvent(NSEventType.LeftMouseUp);
        }

        /// <summary>
        /// Event types not listed keep the current colour but still trigger a redraw.
        /// </summary>
        private void OnMouseEvent(NSEventType eventType)
        {
            switch (eventType)
            {
                case NSEventType.LeftMouseDown:
                    CurrentColor = ActiveBackgroundColor;
                    break;
                case NSEventType.LeftMouseUp:
                case NSEventType.MouseEntered:
                    CurrentColor = HoverBackgroundColor;
                    break;
                case NSEventType.MouseExited:
                    CurrentColor = BackgroundColor;
                    break;
            }

            NeedsDisplay = true;
        }

        public virtual float ContentPadding { get; set; }

        /// <summary>
        /// Only stored here; DriveTabView sets it, and this class's drawing does not read it.
        /// </summary>
        public virtual bool Selected { get; set; } = false;

        public override void DrawRect(CGRect dirtyRect)
        {
            // Only the area asked for is repainted, not the whole Bounds.
            var nsBezierPath = NSBezierPath.FromRect(dirtyRect);
            CurrentColor.SetFill();
            nsBezierPath.Fill();
        }

        public override void ResetCursorRects()
        {
            AddCursorRect(Bounds, Cursor);

            base.ResetCursorRects();
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), $"[NullGuard] {nameof(theEvent)} is null.");
            }

            // A disabled button skips the hover colour on entry. MouseExited has no such check, so
            // leaving still restores BackgroundColor.
            if (Enabled)
            {
                OnMouseEvent(theEvent.Type);
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), $"[NullGuard] {nameof(theEvent)} is null.");
            }

            OnMouseEvent(theEvent.Type);

            base.MouseExited(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), $"[NullGuard] {nameof(theEvent)} is null.");
            }

            OnMouseEvent(theEvent.Type);

            base.MouseDown(theEvent);
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            // ActiveAlways delivers enter and exit events even when the window is not key. The
            // rectangle is fixed at this moment's Bounds, which is why it is replaced on every
            // call.
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);
            AddTrackingArea(_trackingArea);
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                // Disabled buttons are dimmed to half opacity rather than recoloured.
                AlphaValue = value ? 1.0f : 0.5f;
                NeedsDisplay = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            _trackingArea?.Dispose();

            base.Dispose(disposing);
        }
    }
}

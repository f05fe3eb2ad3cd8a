/*
 * Holds three AppKit views that turn off autoresizing-mask constraints. ControlledScrollView
 * routes each scroll-wheel event either to itself or to the next responder, depending on which
 * scrollers it has and which delta dominates. BaseDriveButton shows a pointing-hand cursor over
 * its bounds and keeps one enter/exit tracking area in step with its bounds. PhotosSplitView
 * places two panes side by side with the left pane fixed near 38% of the width. Its private
 * delegate sets the frames itself and blocks collapsing and divider dragging.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls
{
    // NSScrollView that only scrolls along the axes that have a scroller and
    // hands the remaining scroll events to the next responder.
    public class ControlledScrollView : NSScrollView
    {
        public ControlledScrollView(CGRect frame) : base(frame)
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        public ControlledScrollView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // A gesture that may begin is shown to both this view and the next responder, so
            // either can react to the gesture start before the dominant axis is known.
            if (theEvent.Phase == NSEventPhase.MayBegin)
            {
                base.ScrollWheel(theEvent);
                NextResponder?.ScrollWheel(theEvent);
                return;
            }

            // With no scrollers the event is dropped outright and is not forwarded.
            if (!HasVerticalScroller && !HasHorizontalScroller)
            {
                return;
            }

            // With both scrollers every event scrolls locally, whatever its direction.
            if (HasVerticalScroller && HasHorizontalScroller)
            {
                base.ScrollWheel(theEvent);
                return;
            }

            // Only one scroller exists past this point, so only the check for that scroller acts,
            // either scrolling locally or forwarding. Ties go to the local axis, e.g. a delta of 3
            // on both axes scrolls vertically.
            if (HasVerticalScroller && Math.Abs(theEvent.ScrollingDeltaY) >= Math.Abs(theEvent.ScrollingDeltaX))
            {
                base.ScrollWheel(theEvent);
            }
            else if (HasVerticalScroller)
            {
                NextResponder?.ScrollWheel(theEvent);
            }

            // With only a vertical scroller this check does nothing; with only a horizontal one
            // the first check did nothing. Either way each event reaches exactly one handler once.
            if (HasHorizontalScroller && Math.Abs(theEvent.ScrollingDeltaX) >= Math.Abs(theEvent.ScrollingDeltaY))
            {
                base.ScrollWheel(theEvent);
            }
            else if (HasHorizontalScroller)
            {
                NextResponder?.ScrollWheel(theEvent);
            }
        }
    }

    // base class for my buttons intended to be used when not wanting to inherit from NSView
    // or adding new views contained in the button
    public abstract class BaseDriveButton : NSButton
    {
        private NSTrackingArea _trackingArea;

        public NSCursor Cursor { get; set; } = NSCursor.PointingHandCursor;

        /// <summary>
        /// Every constructor runs Initialize, so views from code, nibs or native handles all opt
        /// out of autoresizing-mask constraints.
        /// </summary>
        public BaseDriveButton(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        public BaseDriveButton()
        {
            Initialize();
        }

        public BaseDriveButton(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        public override void ResetCursorRects()
        {
            AddCursorRect(Bounds, Cursor);
            base.ResetCursorRects();
        }

        /// <summary>
        /// The old area is removed before the new one is added, so at most one area is registered
        /// and it matches the current bounds. ActiveAlways delivers enter and exit events even when
        /// the window is not key.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            _trackingArea = new NSTrackingArea(Bounds,
                NSTrackingAreaOptions.ActiveAlways
                | NSTrackingAreaOptions.MouseEnteredAndExited,
                this,
                null);

            AddTrackingArea(_trackingArea);
        }
     
        protected override void Dispose(bool disposing)
        {
            // The tracking area is disposed whether or not disposing is true.
            _trackingArea?.Dispose();
            base.Dispose(disposing);
        }
    }

    // Implementation of NSSplitView that is specialized for this app
    public class PhotosSplitView : NSSplitView
    {
        /// <summary>
        /// This is the share of the split view's width that goes to the left pane, before the
        /// divider is taken off.
        /// </summary>
        private const float _dividerCoordinateFactor = 0.38f;

        public PhotosSplitView()
        {
            Initialize();
        }
        
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            IsVertical = true;
            // IsVertical puts the panes side by side. The delegate below takes over pane sizing,
            // collapsing and divider hit-testing.
            Delegate = new SplitViewDelegate();
        }

        public override NSSplitViewDividerStyle DividerStyle => NSSplitViewDividerStyle.Thin;
        public override NSColor DividerColor => UIExtensions.DividerColor;
        public override nfloat DividerThickness => 2.0f;
        
        private class SplitViewDelegate : NSSplitViewDelegate
        {
            public override bool ShouldAdjustSize(NSSplitView splitView, NSView view)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                if (view == null)
                {
                    throw new ArgumentNullException(nameof(view));
                }

                // Returning false here and in CanCollapse keeps AppKit from resizing or collapsing
                // either pane on its own.
                return false;
            }

            public override bool CanCollapse(NSSplitView splitView, NSView subview)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                if (subview == null)
                {
                    throw new ArgumentNullException(nameof(subview));
                }

                return false;
            }

            public override bool ShouldHideDivider(NSSplitView splitView, nint dividerIndex)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                return false;
            }

            public override CGRect GetEffectiveRect(NSSplitView splitView, CGRect proposedEffectiveRect,
                CGRect drawnRect, nint dividerIndex)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                // An empty effective rect leaves the divider with no draggable area, so users
                // cannot move it.
                return CGRect.Empty;
            }

            public override void Resize(NSSplitView splitView, CGSize oldSize)
            {
                if (splitView == null)
                {
                    throw new ArgumentNullException(nameof(splitView));
                }

                // Only the first two subviews are ever sized. A single subview gets just the
                // left-pane width, and three or more subviews or a null Subviews list are left
                // untouched. The out values are not used, because the helpers assign the frames
                // directly.
                switch (splitView.Subviews?.Count())
                {
                    case 0:
                        break;

                    case 1:
                        ComputeLeftPaneFrame(splitView, out var leftPane, out _);
                        break;

                    case 2:
                        ComputeLeftPaneFrame(splitView, out var leftPane2, out _);
                        ComputeRightPaneFrame(splitView, out var rightPane, out _);
                        break;
                }
            }

            private nfloat GetLeftPaneWidth(NSSplitView splitView)
            {
                // For width 1000 and thickness 2, floor(380 - 2) = 378. The right pane then gets
                // 1000 - 378 - 2 = 620 and starts at x = 380, so left pane, divider and right pane
                // fill the width exactly.
                return NMath.Floor(_dividerCoordinateFactor * splitView.Frame.Size.Width - splitView.DividerThickness);
            }

            private nfloat GetRightPaneWidth(NSSplitView splitView)
            {
                return splitView.Frame.Size.Width - GetLeftPaneWidth(splitView) - splitView.DividerThickness;
            }

            private void ComputeLeftPaneFrame(NSSplitView splitView, out NSView leftPane, out CGRect leftPaneRect)
            {
                leftPane = splitView.Subviews[0];
                leftPaneRect = leftPane.Frame;
                leftPaneRect.Width = GetLeftPaneWidth(splitView);
                leftPaneRect.Height = splitView.Frame.Height;
                leftPane.Frame = leftPaneRect;
            }

            private void ComputeRightPaneFrame(NSSplitView splitView, out NSView rightPane, out CGRect rightPaneRect)
            {
                rightPane = splitView.Subviews[1];
                rightPaneRect = rightPane.Frame;
                rightPaneRect.Width = GetRightPaneWidth(splitView);
                rightPaneRect.X = GetLeftPaneWidth(splitView) + splitView.DividerThickness;
                rightPaneRect.Height = splitView.Frame.Height;
                rightPane.Frame = rightPaneRect;
            }
        }
    }
}

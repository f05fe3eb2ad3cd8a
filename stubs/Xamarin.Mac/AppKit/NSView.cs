// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): responders and views.
// Views keep their state (frame, hierarchy, constraints, layers, tracking areas) and draw nothing; a view placed
// by constraints takes its container's size (see Tiles), no constraint is solved.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
        public NSResponder(NSCoder coder) : base(coder) { }
        protected NSResponder(NSObjectFlag t) : base(t) { }

        public virtual NSResponder NextResponder { get; set; }
        public virtual NSMenu Menu { get; set; }

        // Unhandled events travel up the responder chain, as in AppKit.
        public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
        public virtual void MouseUp(NSEvent theEvent) => NextResponder?.MouseUp(theEvent);
        public virtual void MouseEntered(NSEvent theEvent) => NextResponder?.MouseEntered(theEvent);
        public virtual void MouseExited(NSEvent theEvent) => NextResponder?.MouseExited(theEvent);
        public virtual void KeyDown(NSEvent theEvent) => NextResponder?.KeyDown(theEvent);
        public virtual void ScrollWheel(NSEvent theEvent) => NextResponder?.ScrollWheel(theEvent);
        public virtual bool BecomeFirstResponder() => true;
        public virtual bool ValidateProposedFirstResponder(NSResponder responder, NSEvent forEvent) => true;
    }

    public partial class NSView : NSResponder
    {
        readonly List<NSView> subviews = new List<NSView>();
        readonly List<NSLayoutConstraint> constraints = new List<NSLayoutConstraint>();
        readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea>();
        readonly List<NSGestureRecognizer> gestureRecognizers = new List<NSGestureRecognizer>();
        CGRect frame;
        CALayer layer;
        bool wantsLayer;
        NSWindow window;

        public NSView() { }
        public NSView(CGRect frameRect) { frame = frameRect; }
        public NSView(IntPtr handle) : base(handle) { }
        public NSView(NSCoder coder) : base(coder) { }
        protected NSView(NSObjectFlag t) : base(t) { }

        public virtual CGRect Frame
        {
            get => frame;
            set
            {
                bool resized = frame.Size != value.Size;
                frame = value;
                if (resized)
                {
                    NeedsDisplay = true;
                    subviews.ToList().ForEach(Tile);
                }
            }
        }

        /// <summary>
        /// The bounds origin is always zero, and the setter keeps only the size. In AppKit, setting
        /// the bounds can move the origin and so shift what the view shows.
        /// </summary>
        public virtual CGRect Bounds
        {
            get => new CGRect(CGPoint.Empty, Frame.Size);
            set => SetFrameSize(value.Size);
        }

        public virtual void SetFrameOrigin(CGPoint newOrigin) => Frame = new CGRect(newOrigin, Frame.Size);
        public virtual void SetFrameSize(CGSize newSize) => Frame = new CGRect(Frame.Location, newSize);
        public virtual bool IsFlipped => false;

        public virtual bool Hidden
        {
            get => hidden;
            set
            {
                bool unhide = hidden && !value;
                hidden = value;
                if (unhide)
                {
                    ViewDidUnhide();
                }
            }
        }

        bool hidden;

        public virtual nfloat AlphaValue { get => alpha; set => alpha = value < 0 ? 0 : value > 1 ? 1 : value; }
        nfloat alpha = 1;
        public virtual string Identifier { get; set; }
        public virtual nint Tag { get; set; }
        public virtual string ToolTip { get; set; }
        public virtual bool NeedsDisplay { get; set; }
        public virtual bool NeedsUpdateConstraints { get; set; }
        public virtual bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;
        public virtual NSViewResizingMask AutoresizingMask { get; set; }
        public virtual bool CanDrawSubviewsIntoLayer { get; set; }
        public virtual NSShadow Shadow { get; set; }
        public virtual NSAppearance Appearance { get; set; }
        public virtual CoreImage.CIFilter[] ContentFilters { get; set; }
        public virtual NSFocusRingType FocusRingType { get; set; }
        public virtual CGSize FittingSize => Frame.Size;

        public virtual bool WantsLayer
        {
            get => wantsLayer;
            set
            {
                wantsLayer = value;
                if (value && layer == null)
                {
                    layer = new CALayer { Frame = Bounds };
                }
            }
        }

        public virtual CALayer Layer { get => layer; set => layer = value; }

        // Hierarchy.
        public virtual NSView Superview { get; private set; }
        public virtual NSView[] Subviews
        {
            get => subviews.ToArray();
            set
            {
                foreach (NSView v in subviews.ToArray())
                {
                    v.RemoveFromSuperview();
                }

                foreach (NSView v in value ?? new NSView[0])
                {
                    AddSubview(v);
                }
            }
        }

        public virtual NSWindow Window => window ?? Superview?.Window;

        public virtual void AddSubview(NSView aView)
        {
            if (aView == null || aView == this)
            {
                return;
            }

            aView.Superview?.RemoveChild(aView);
            subviews.Add(aView);
            aView.Superview = this;
            aView.NextResponder = this;
            Tile(aView);
        }

        // No constraints are solved here. A view placed by them takes its container's bounds, as most are pinned to
        // their container's edges, less a constant width or height of its own; it follows the container's size.
        internal virtual bool Tiles(NSView subview) => !subview.TranslatesAutoresizingMaskIntoConstraints;

        void Tile(NSView v)
        {
            if (Tiles(v))
            {
                v.SetFrameSize(new CGSize(Fixed(v, NSLayoutAttribute.Width) ?? frame.Width, Fixed(v, NSLayoutAttribute.Height) ?? frame.Height));
            }
        }

        nfloat? Fixed(NSView v, NSLayoutAttribute size) => v.constraints.Concat(constraints).FirstOrDefault(c =>
            c.FirstItem == v && c.FirstAttribute == size && c.SecondItem == null && c.Relation == NSLayoutRelation.Equal)?.Constant;

        public virtual void RemoveFromSuperview() => Superview?.RemoveChild(this);

        void RemoveChild(NSView v)
        {
            if (subviews.Remove(v))
            {
                // Only this superview's constraints that name v are dropped. AppKit also removes
                // constraints on farther ancestors that refer to v or to views inside it.
                constraints.RemoveAll(c => c.Involves(v));
                v.Superview = null;
                v.NextResponder = null;
            }
        }

        internal void SetWindow(NSWindow w)
        {
            window = w;
        }

        public virtual bool IsDescendantOf(NSView aView)
        {
            for (NSView v = this; v != null; v = v.Superview)
            {
                if (v == aView)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual NSView ViewWithTag(nint aTag)
        {
            if (Tag == aTag)
            {
                return this;
            }

            return subviews.Select(v => v.ViewWithTag(aTag)).FirstOrDefault(v => v != null);
        }

        public virtual NSScrollView EnclosingScrollView
        {
            get
            {
                for (NSView v = Superview; v != null; v = v.Superview)
                {
                    if (v is NSScrollView s)
                    {
                        return s;
                    }
                }

                return null;
            }
        }

        // Coordinates: frames are relative to the superview; y grows upwards unless flipped (ignored here).
        public virtual CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView)
        {
            CGPoint a = aView?.OriginInWindow() ?? CGPoint.Empty, b = OriginInWindow();
            return new CGPoint(aPoint.X + a.X - b.X, aPoint.Y + a.Y - b.Y);
        }


        CGPoint OriginInWindow()
        {
            nfloat x = 0, y = 0;
            for (NSView v = this; v != null; v = v.Superview)
            {
                x += v.Frame.X;
                y += v.Frame.Y;
            }

            return new CGPoint(x, y);
        }

        public virtual bool IsMouseInRect(CGPoint aPoint, CGRect aRect) => aRect.Contains(aPoint);

        // Drawing and layout do nothing visual.
        public virtual void DrawRect(CGRect dirtyRect) { }
        public virtual void SetNeedsDisplay() => NeedsDisplay = true;
        public virtual void SetNeedsDisplayInRect(CGRect invalidRect) => NeedsDisplay = true;
        public virtual void ViewWillDraw() { }
        public virtual void LayoutSubtreeIfNeeded() { }
        public virtual CGSize IntrinsicContentSize => new CGSize(-1, -1);
        public virtual void InvalidateIntrinsicContentSize() { }
        public virtual void ViewDidEndLiveResize() { }
        public virtual void ViewWillStartLiveResize() { }
        public virtual void ViewDidUnhide() { }

        // Constraints are kept, not solved.
        public virtual NSLayoutConstraint[] Constraints => constraints.ToArray();
        public virtual void AddConstraint(NSLayoutConstraint constraint)
        {
            if (constraint != null && !constraints.Contains(constraint))
            {
                constraints.Add(constraint);
                constraint.Active = true;
                if (constraint.FirstItem is NSView v && v.Superview != null && (v == this || v.Superview == this))
                {
                    v.Superview.Tile(v);
                }
            }
        }

        public virtual void AddConstraints(params NSLayoutConstraint[] constraints)
        {
            foreach (NSLayoutConstraint c in constraints ?? new NSLayoutConstraint[0])
            {
                AddConstraint(c);
            }
        }

        public virtual void RemoveConstraint(NSLayoutConstraint constraint)
        {
            if (constraints.Remove(constraint))
            {
                constraint.Active = false;
            }
        }

        public virtual void RemoveConstraints(NSLayoutConstraint[] constraints)
        {
            foreach (NSLayoutConstraint c in constraints ?? new NSLayoutConstraint[0])
            {
                RemoveConstraint(c);
            }
        }

        /// <summary>
        /// Both methods are empty, so the priorities are not kept. AppKit stores them and returns
        /// them from the matching getters.
        /// </summary>
        public virtual void SetContentHuggingPriorityForOrientation(float priority, NSLayoutConstraintOrientation orientation) { }
        public virtual void SetContentCompressionResistancePriority(float priority, NSLayoutConstraintOrientation orientation) { }

        // Tracking areas, cursor rects, drag types and gesture recognisers are kept so code can inspect them.
        public virtual NSTrackingArea[] TrackingAreas() => trackingAreas.ToArray();
        public virtual void AddTrackingArea(NSTrackingArea trackingArea)
        {
            if (trackingArea != null)
            {
                trackingAreas.Add(trackingArea);
            }
        }

        public virtual void RemoveTrackingArea(NSTrackingArea trackingArea) => trackingAreas.Remove(trackingArea);
        public virtual void UpdateTrackingAreas() { }
        public virtual void ResetCursorRects() { }
        public virtual void AddCursorRect(CGRect aRect, NSCursor cursor) { }
        public virtual void RemoveCursorRect(CGRect aRect, NSCursor cursor) { }
        public virtual void RegisterForDraggedTypes(string[] newTypes) => DraggedTypes = newTypes ?? new string[0];
        public virtual void UnregisterDraggedTypes() => DraggedTypes = new string[0];
        internal string[] DraggedTypes { get; private set; } = new string[0];
        public virtual void AddGestureRecognizer(NSGestureRecognizer gestureRecognizer)
        {
            gestureRecognizers.Add(gestureRecognizer);
            gestureRecognizer.View = this;
        }


        // NSDraggingDestination (AppKit sends these to views registered for dragged types).
        public virtual NSDragOperation DraggingEntered(NSDraggingInfo sender) => NSDragOperation.None;
        public virtual void DraggingExited(NSDraggingInfo sender) { }
        public virtual void DraggingEnded(NSDraggingInfo sender) { }
        public virtual bool PerformDragOperation(NSDraggingInfo sender) => false;
    }

    public class NSGestureRecognizer : NSObject
    {
        public NSView View { get; internal set; }
        public virtual bool Enabled { get; set; } = true;
    }

    public class NSClickGestureRecognizer : NSGestureRecognizer
    {
        readonly Action action;

        public NSClickGestureRecognizer() { }
        public NSClickGestureRecognizer(Action action) { this.action = action; }
        public NSClickGestureRecognizer(NSObject target, Selector action) { Target = target; Action = action; }

        public virtual nint NumberOfClicksRequired { get; set; } = 1;
        public NSObject Target { get; set; }
        public Selector Action { get; set; }

        // Drives a click as a user would: the recogniser fires its action.
        public void PerformClick()
        {
            if (!Enabled)
            {
                return;
            }

            action?.Invoke();
            if (Target != null && Action != null)
            {
                SelectorDispatch.Invoke(Target, Action, this);
            }
        }
    }

    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
        {
            Rect = rect;
            Options = options;
            Owner = owner;
            UserInfo = userInfo;
        }

        public virtual CGRect Rect { get; }
        public virtual NSTrackingAreaOptions Options { get; }
        public virtual NSObject Owner { get; }
        public virtual NSDictionary UserInfo { get; }
    }

    public class NSLayoutConstraint : NSObject
    {
        public NSLayoutConstraint() { }

        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation,
            NSObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant) =>
            new NSLayoutConstraint
            {
                FirstItem = view1, FirstAttribute = attribute1, Relation = relation,
                SecondItem = view2, SecondAttribute = attribute2, Multiplier = multiplier, Constant = constant
            };

        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, nfloat multiplier, nfloat constant) =>
            Create(view1, attribute1, relation, null, NSLayoutAttribute.NoAttribute, multiplier, constant);

        /// <summary>
        /// Only Active is set. AppKit's ActivateConstraints also installs each constraint on the
        /// nearest common ancestor of its items, so here no view's Constraints list or tiled size
        /// changes.
        /// </summary>
        public static void ActivateConstraints(NSLayoutConstraint[] constraints)
        {
            foreach (NSLayoutConstraint c in constraints ?? new NSLayoutConstraint[0])
            {
                c.Active = true;
            }
        }

        public virtual NSObject FirstItem { get; private set; }
        public virtual NSObject SecondItem { get; private set; }
        public virtual NSLayoutAttribute FirstAttribute { get; private set; }
        public virtual NSLayoutAttribute SecondAttribute { get; private set; }
        public virtual NSLayoutRelation Relation { get; private set; }
        public virtual nfloat Multiplier { get; private set; }
        public virtual nfloat Constant { get; set; }
        public virtual float Priority { get; set; } = (float)NSLayoutPriority.Required;
        public virtual bool Active { get; set; }
        public virtual string Identifier { get; set; }

        internal bool Involves(NSView v) => FirstItem == v || SecondItem == v;
    }

    public class NSEvent : NSObject
    {
        public virtual NSEventType Type { get; set; }
        public virtual NSTrackingArea TrackingArea { get; set; }
        public virtual ushort KeyCode { get; set; }
        public virtual NSEventPhase Phase { get; set; }
        public virtual nfloat ScrollingDeltaX { get; set; }
        public virtual nfloat ScrollingDeltaY { get; set; }

        // Where a click landed (the view under the mouse), and whether a view took the mouse until its release
        // (then no view gets the mouse-up), as a button or a table view does.
        internal NSView Hit { get; set; }
        internal bool Tracked { get; set; }
    }

    public class NSDraggingInfo : NSObject
    {
        public NSDraggingInfo() { }
        public NSDraggingInfo(NSPasteboard pasteboard) { DraggingPasteboard = pasteboard; }

        public virtual NSPasteboard DraggingPasteboard { get; set; }
    }

    public interface INSDraggingDestination : IDisposable
    {
    }

    public class NSAnimationContext : NSObject
    {
        // No animation: the changes run at once, then the completion.
        public static void RunAnimation(Action<NSAnimationContext> changes) => changes?.Invoke(CurrentContext);

        public static void RunAnimation(Action<NSAnimationContext> changes, Action completionHandler)
        {
            changes?.Invoke(CurrentContext);
            completionHandler?.Invoke();
        }

        public static NSAnimationContext CurrentContext { get; } = new NSAnimationContext();
        /// <summary>
        /// Duration starts at 0 here. AppKit's current context defaults to a duration of 0.25
        /// seconds.
        /// </summary>
        public virtual double Duration { get; set; }
        public virtual bool AllowsImplicitAnimation { get; set; }
    }
}

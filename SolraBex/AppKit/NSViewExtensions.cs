/*
 * View helpers that set a layer-backed background colour, remove all subviews, visit descendants
 * children-first, and stroke layout constraints in red for debugging. drawConstraints filters the
 * view's own constraints by first attribute, looks up a drawer for each one in _layoutHash and
 * calls it. Only Leading and Top have drawers, so other constraints are skipped. It strokes into
 * the current graphics context, so it belongs inside a drawing pass, and it saves and restores the
 * state around the red stroke colour.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Linq;

namespace AppKit
{
    public static class NSViewExtensions
    {
        public static void SetBackgroundColor(this NSView nsView, CGColor backgroundColor)
        {
            if(nsView == null)
            {
                throw new ArgumentNullException("nsView", "[NullGuard] nsView is null.");
            }

            if(backgroundColor == null)
            {
                throw new ArgumentNullException("backgroundColor", "[NullGuard] backgroundColor is null.");
            }

            // Turning on WantsLayer makes the view layer-backed, so Layer exists before its colour
            // is set.
            nsView.WantsLayer = true;
            nsView.Layer.BackgroundColor = backgroundColor;
        }

        public static void SetBackgroundColor(this NSView nsView, NSColor backgroundColor)
        {
            if(nsView == null)
            {
                throw new ArgumentNullException("nsView", "[NullGuard] nsView is null.");
            }

            if(backgroundColor == null)
            {
                throw new ArgumentNullException("backgroundColor", "[NullGuard] backgroundColor is null.");
            }

            // Converts to CGColor and delegates, so the layer setup lives in one overload.
            nsView.SetBackgroundColor(backgroundColor.CGColor);
        }

        public static void RemoveAllSubviews(this NSView rootView)
        {
            if(rootView == null)
            {
                throw new ArgumentNullException("rootView", "[NullGuard] rootView is null.");
            }

            foreach(var subview in rootView.Subviews)
            {
                subview.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// An attribute of 0 names no specific attribute and turns the filter off, so every
        /// constraint that has a drawer is drawn.
        /// </summary>
        public static void drawConstraints(this NSView view, NSLayoutAttribute attribute = 0)
        {
            if(view == null)
            {
                throw new ArgumentNullException("view", "[NullGuard] view is null.");
            }

            // Saving before SetStroke keeps the red stroke colour from leaking into the caller's
            // drawing once the state is restored below.
            NSGraphicsContext.CurrentContext?.SaveGraphicsState();
            NSColor.Red.SetStroke();

            foreach(var constraint in view.Constraints
                .Where(c => attribute == 0 || c.FirstAttribute == attribute))
            {
                if(_layoutHash.ContainsKey(constraint.FirstAttribute))
                {
                    _layoutHash[constraint.FirstAttribute].Invoke(view, constraint);
                }
            }

            NSGraphicsContext.CurrentContext?.RestoreGraphicsState();
        }

        public static void PostOrderVisitDescendants(this NSView root, Action<NSView> action)
        {
            if(root == null)
            {
                throw new ArgumentNullException("root", "[NullGuard] root is null.");
            }

            if(action == null)
            {
                throw new ArgumentNullException("action", "[NullGuard] action is null.");
            }

            foreach(var subview in root.Subviews)
            {
                // Recursing before calling action gives post-order. For root A with child B whose
                // child is C, action sees C, then B, and the root itself is never passed.
                subview.PostOrderVisitDescendants(action);
                action(subview);
            }
        }

        private static void drawLeadingConstraint(NSView view, NSLayoutConstraint constraint)
        {
            var second = constraint.SecondItem as NSView;

            // A subview's Frame is in its superview's coordinates, which match this view's Bounds,
            // so both kinds of start point share one space. The line runs from the midpoint of the
            // second item's right edge to the midpoint of the first item's left edge.
            var startX = second.Frame.GetMaxX();
            var startY = second.Frame.GetMidY();

            // Spacing constraint
            if(second == view)
            {
                startX = view.Bounds.GetMinX();
                startY = view.Bounds.GetMidY();
            }

            var first = constraint.FirstItem as NSView;
            var endX = first.Frame.GetMinX();
            var endY = first.Frame.GetMidY();

            NSBezierPath.StrokeLine(new CGPoint(startX, startY), new CGPoint(endX, endY));
        }

        private static void drawTopConstraint(NSView view, NSLayoutConstraint constraint)
        {
            var second = constraint.SecondItem as NSView;

            // Runs from the second item's left edge at its max Y to the first item's min-X, min-Y
            // corner.
            var startX = second.Frame.GetMinX();
            var startY = second.Frame.GetMaxY();

            // Spacing constraint
            if(second == view)
            {
                // When the constraint is against the view itself, the line starts at the view's
                // own min-X, min-Y corner instead of the second item's frame.
                startX = view.Bounds.GetMinX();
                startY = view.Bounds.GetMinY();
            }

            var first = constraint.FirstItem as NSView;
            var endX = first.Frame.GetMinX();
            var endY = first.Frame.GetMinY();

            NSBezierPath.StrokeLine(new CGPoint(startX, startY), new CGPoint(endX, endY));
        }

        /// <summary>
        /// Dispatch table from a constraint's first attribute to its drawer. Adding an entry here
        /// is what makes drawConstraints draw another attribute.
        /// </summary>
        private static Dictionary<NSLayoutAttribute, Action<NSView, NSLayoutConstraint>> _layoutHash =
            new Dictionary<NSLayoutAttribute, Action<NSView, NSLayoutConstraint>>
            {
                { NSLayoutAttribute.Leading, drawLeadingConstraint },
                { NSLayoutAttribute.Top, drawTopConstraint }
            };
    }
}

using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace Amazon.CloudDrive.UI.Utilities
{
    /// <summary>
    /// Contains extension methods that enable a fluent style of working with autolayout constraints.
    /// </summary>
    public static class ConstraintExtensions
    {
        #region Constraints to a fixed size.

        /// <summary>
        /// Constructs a constraint for a given width.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="width">The width specified in device independent pixels.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint WithWidth(this NSView view, nfloat width)
        {
            // Width uses the overload with no second item, so the constant is the absolute width
            // and the multiplier of 1 has nothing to scale.
            if (view is null) throw new ArgumentNullException(nameof(view));

            // The constraint is only built, not activated; the caller decides when to add or
            // activate it.
            return NSLayoutConstraint.Create(view, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, width);
        }

        /// <summary>
        /// Constructs a constraint for a given height.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="height">The height specified in device independent pixels.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint WithHeight(this NSView view, nfloat height)
        {
            // Same shape as WithWidth: there is no second item, so the height is the constant.
            if (view is null) throw new ArgumentNullException(nameof(view));

            return NSLayoutConstraint.Create(view, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, height);
        }

        #endregion

        #region Constraints relative to other views.

        /// <summary>
        /// Constructs a constraint for the top edge of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the top edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint SameTopAs(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Top);
        }

        /// <summary>
        /// Constructs a constraint for the bottom edge of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the bottom edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint SameBottomAs(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Bottom);
        }

        /// <summary>
        /// Constructs a constraint for the left edge of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the left edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint SameLeftAs(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Left);
        }

        /// <summary>
        /// Constructs a constraint for the right edge of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the right edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint SameRightAs(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Right);
        }

        /// <summary>
        /// Constructs a constraint for the leading edge of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the leading edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint SameLeadingAs(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Leading);
        }

        /// <summary>
        /// Constructs a constraint for the trailing edge of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the trailing edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint SameTrailingAs(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Trailing);
        }

        /// <summary>
        /// Constructs constraints for the edges of the view being the same as the view to which the constraints are applied.
        /// </summary>
        /// <param name="view">The view to apply the constraints to.</param>
        /// <param name="otherView">The view to which the constraints should be equal.</param>
        /// <param name="constant">The value to which each constraint should be offset. If positive the view will be inset, otherwise it will be offset.</param>
        /// <returns>Returns the constraints that were created.</returns>
        public static NSLayoutConstraint[] FillingView(this NSView view, NSView otherView, float constant = 0)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            // Bottom and right get the negated constant because those edges must move the other
            // way to inset. For example, with a constant of 8 the top and left are +8 and the
            // bottom and right are -8, so the view is 16 smaller than otherView in each dimension.
            // A negative constant makes it larger.
            return new[]
            {
                SameTopAs(view, otherView).Plus(constant),
                SameBottomAs(view, otherView).Plus(-constant),
                SameLeftAs(view, otherView).Plus(constant),
                SameRightAs(view, otherView).Plus(-constant),
            };
        }

        /// <summary>
        /// Constructs a constraint for the vertical center of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the center should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint CenteredVertically(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.CenterY);
        }

        /// <summary>
        /// Constructs a constraint for the horizontal center of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the center should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint CenteredHorizontally(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.CenterX);
        }

        /// <summary>
        /// Constructs constraints for the center of the view to be the same as the view to which the constraints are applied.
        /// </summary>
        /// <param name="view">The view to apply the constraints to.</param>
        /// <param name="otherView">The view to which the constraints should be equal.</param>
        /// <returns>Returns the constraints that were created.</returns>
        public static NSLayoutConstraint[] CenteredOn(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            // Two separate constraints are returned so the caller can adjust or prioritise each
            // axis on its own.
            return new[]
            {
                CenteredVertically(view, otherView),
                CenteredHorizontally(view, otherView)
            };
        }

        /// <summary>
        /// Constructs a constraint for the width of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the width should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint SameWidthAs(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Width);
        }

        /// <summary>
        /// Constructs a constraint for the height of the view to be the same as the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to which the height should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint SameHeightAs(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Height);
        }

        /// <summary>
        /// Constructs a constraint for the right edge of the view to be the same as the left edge of the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to whose left the right edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint ToTheLeftOf(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            // The view's right edge is tied to otherView's left edge. Add a negative Plus to leave
            // a gap between them.
            return SameRelation(view, otherView, NSLayoutAttribute.Right, NSLayoutAttribute.Left);
        }

        /// <summary>
        /// Constructs a constraint for the left edge of the view to be the same as the right edge of the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to whose right the left edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint ToTheRightOf(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            // The view's left edge is tied to otherView's right edge. Add a positive Plus to leave
            // a gap.
            return SameRelation(view, otherView, NSLayoutAttribute.Left, NSLayoutAttribute.Right);
        }

        /// <summary>
        /// Constructs a constraint for the bottom edge of the view to be the same as the top edge of the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to whose top the bottom edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint Above(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            // In AppKit coordinates this still means visually above, because the attributes name
            // edges, not y values.
            return SameRelation(view, otherView, NSLayoutAttribute.Bottom, NSLayoutAttribute.Top);
        }

        /// <summary>
        /// Constructs a constraint for the top edge of the view to be the same as the bottom edge of the view to which the constraint is applied.
        /// </summary>
        /// <param name="view">The view to apply the constraint to.</param>
        /// <param name="otherView">The view to whose bottom the top edge should be equal.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint Below(this NSView view, NSView otherView)
        {
            if (view is null) throw new ArgumentNullException(nameof(view));
            if (otherView is null) throw new ArgumentNullException(nameof(otherView));

            return SameRelation(view, otherView, NSLayoutAttribute.Top, NSLayoutAttribute.Bottom);
        }

        #endregion

        #region Refine constraints.

        /// <summary>
        /// Constructs a constraint with a given modification applied.
        /// </summary>
        /// <param name="constraint">The constraint to apply a modification to.</param>
        /// <param name="constant">The amount of the modification.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint Plus(this NSLayoutConstraint constraint, nfloat constant)
        {
            // Unlike Times, WithMultiplier, OrLessThan and OrGreaterThan, this changes the given
            // instance and returns it. A constraint shared elsewhere changes too.
            if (constraint is null) throw new ArgumentNullException(nameof(constraint));

            // Adding zero is a no-op, so the same instance comes back untouched.
            if (constant == 0) return constraint;

            // The constant accumulates. Calling Plus(4) and then Plus(6) on a constant of 0 gives
            // 10.
            constraint.Constant += constant;

            return constraint;
        }

        /// <summary>
        /// Constructs a constraint with a given multiplier applied.
        /// </summary>
        /// <param name="constraint">The constraint to apply a multipler to.</param>
        /// <param name="multiplier">The multiplier to apply.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint Times(this NSLayoutConstraint constraint, nfloat multiplier)
        {
            if (constraint is null) throw new ArgumentNullException(nameof(constraint));

            // The multiplier cannot be changed after creation, so a new constraint is built. The
            // existing multiplier is scaled, not replaced: 0.5 times 2 gives 1. Priority is not
            // carried over, so apply WithPriority after this call.
            return NSLayoutConstraint.Create(
                constraint.FirstItem,
                constraint.FirstAttribute,
                constraint.Relation,
                constraint.SecondItem,
                constraint.SecondAttribute,
                constraint.Multiplier * multiplier,
                constraint.Constant);
        }

        /// <summary>
        /// Constructs a constraint with the multiplier replaced.
        /// </summary>
        /// <param name="constraint">The constraint to apply a multipler to.</param>
        /// <param name="multiplier">The multiplier to apply.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint WithMultiplier(this NSLayoutConstraint constraint, nfloat multiplier)
        {
            if (constraint is null) throw new ArgumentNullException(nameof(constraint));

            // A new constraint is built because the multiplier is fixed at creation. The constant
            // is kept, but the priority is not.
            return NSLayoutConstraint.Create(
                constraint.FirstItem,
                constraint.FirstAttribute,
                constraint.Relation,
                constraint.SecondItem,
                constraint.SecondAttribute,
                multiplier,
                constraint.Constant);
        }

        /// <summary>
        /// Constructs a constraint with a given priority applied.
        /// </summary>
        /// <param name="constraint">The constraint to apply a priority to.</param>
        /// <param name="priority">The priority applied to the constraint.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint WithPriority(this NSLayoutConstraint constraint, NSLayoutPriority priority)
        {
            if (constraint is null) throw new ArgumentNullException(nameof(constraint));

            // The enum is forwarded as its numeric value, so it must also fall in the range 1 to
            // 1000.
            return constraint.WithPriority((float)priority);
        }

        /// <summary>
        /// Constructs a constraint with a given priority applied.
        /// </summary>
        /// <param name="constraint">The constraint to apply a priority to.</param>
        /// <param name="priority">The priority applied to the constraint. Must be between 1 and 1,000 inclusive.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint WithPriority(this NSLayoutConstraint constraint, float priority)
        {
            if (constraint is null) throw new ArgumentNullException(nameof(constraint));
            // The range 1 to 1000 matches the layout priority scale; 1000 is required. Values
            // outside it are rejected before anything is set.
            if (priority < 1 || priority > 1000) throw new ArgumentOutOfRangeException(nameof(priority), priority, "Priority must be between 1 and 1,000 inclusive.");

            // Priority is set in place on the given instance. Set it before activation, because
            // switching to or from required on an installed constraint is not allowed.
            constraint.Priority = priority;

            return constraint;
        }

        /// <summary>
        /// Converts a constraint from "equal-to" to "less than or equal-to".
        /// </summary>
        /// <param name="constraint">The constraint to modify.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint OrLessThan(this NSLayoutConstraint constraint)
        {
            if (constraint is null) throw new ArgumentNullException(nameof(constraint));

            // Multiplier and constant are carried over, so an earlier Plus, Times or fixed size is
            // kept.
            return NSLayoutConstraint.Create(
                constraint.FirstItem,
                constraint.FirstAttribute,
                NSLayoutRelation.LessThanOrEqual,
                constraint.SecondItem,
                constraint.SecondAttribute, constraint.Multiplier, constraint.Constant);
        }

        /// <summary>
        /// Converts a constraint from "equal-to" to "greater than or equal-to".
        /// </summary>
        /// <param name="constraint">The constraint to modify.</param>
        /// <returns>Returns the constraint that is created.</returns>
        public static NSLayoutConstraint OrGreaterThan(this NSLayoutConstraint constraint)
        {
            if (constraint is null) throw new ArgumentNullException(nameof(constraint));

            // As with OrLessThan, the multiplier and constant are carried over to the new
            // constraint.
            return NSLayoutConstraint.Create(
                constraint.FirstItem,
                constraint.FirstAttribute,
                NSLayoutRelation.GreaterThanOrEqual,
                constraint.SecondItem,
                constraint.SecondAttribute, constraint.Multiplier, constraint.Constant);
        }

        #endregion

        #region Implementation details.

        /// <summary>
        /// Shared builder for all view-to-view constraints: an Equal relation with multiplier 1 and
        /// constant 0.
        /// </summary>
        private static NSLayoutConstraint SameRelation(NSView view1, NSView view2, NSLayoutAttribute attribute1, NSLayoutAttribute? attribute2 = null)
        {
            // When no second attribute is given, the same attribute is used on both views, for
            // example Top to Top.
            attribute2 = attribute2 ?? attribute1;

            return NSLayoutConstraint.Create(view1, attribute1, NSLayoutRelation.Equal, view2, attribute2.Value, 1, 0);
        }

        #endregion
    }
}

/*
 * Abstract cell that lays out a fixed-size icon followed by a view supplied by a subclass, all
 * inside one container that TableCell pins into the cell. Subclasses must create SubView before
 * this InitializeViews runs, because the container adds it right away. The icon sits at the
 * container's leading edge, is IconSize square and is centred vertically. The subview starts
 * IconViewPadding after the icon, is centred on it, and cannot extend past the container's
 * trailing edge.
 */
using System;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class IconWithViewTableCell : TableCell
    {
        protected IconWithViewTableCell(nfloat? horizontalPadding = null)
        : base(horizontalPadding)
        {
        }
        protected NSImageView IconView { get; private set; }

        protected abstract NSView SubView { get; }

        /// <summary>
        /// IconViewPadding and IconSize are read only when CreateConstraints builds the constraints
        /// during construction. Changing either afterwards does not alter constraints already
        /// added.
        /// </summary>
        protected nfloat IconViewPadding { get; set; } = 10;

        protected nfloat IconSize { get; set; } = 22;

        /// <summary>
        /// Write-only. The value is ignored once IconView has been cleared by Dispose.
        /// </summary>
        public virtual NSImage Icon
        {
            set
            {
                if (IconView != null)
                {
                    IconView.Image = value;
                }
            }
        }

        protected override NSView TableCellView => _iconAndViewContainer;

        protected override void InitializeViews()
        {
            _iconAndViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "IconWithViewTableCell"
            };

            IconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _iconAndViewContainer.AddSubview(SubView);
            // SubView is added before IconView, so the icon comes later in the subview order and
            // is drawn on top wherever the two overlap.
            _iconAndViewContainer.AddSubview(IconView);

            // The base then adds the container, returned by TableCellView, to the cell itself.
            base.InitializeViews();
        }

        /// <summary>
        /// The base pins the container first. These constraints are then added to the cell, which
        /// is an ancestor of both views. With the defaults, the subview's leading edge sits 22 + 10
        /// = 32 points from the container's leading edge.
        /// </summary>
        protected override void CreateConstraints()
        {
            base.CreateConstraints();

            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _iconAndViewContainer, NSLayoutAttribute.Leading, 1.0f, 0.0f),
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1.0f, IconSize),
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1.0f, IconSize),
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _iconAndViewContainer,
                    NSLayoutAttribute.CenterY, 1.0f, 0.0f),
                NSLayoutConstraint.Create(SubView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    IconView, NSLayoutAttribute.Trailing, 1.0f, IconViewPadding),
                NSLayoutConstraint.Create(SubView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.LessThanOrEqual, _iconAndViewContainer, NSLayoutAttribute.Trailing, 1.0f, 0.0f),
                NSLayoutConstraint.Create(SubView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    IconView,
                    NSLayoutAttribute.CenterY, 1.0f, 0.0f),
            });
        }

        /// <summary>
        /// SubView is read through the subclass's property, which may already return null if the
        /// subclass cleared its field. The container field is cleared before base.Dispose, so
        /// TableCell's TableCellView?.Dispose finds null and does not dispose the container a
        /// second time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SubView?.Dispose();
                IconView?.Dispose();
                _iconAndViewContainer?.Dispose();
            }

            IconView = null;
            _iconAndViewContainer = null;
            base.Dispose(disposing);
        }

        private NSView _iconAndViewContainer;
    }
}

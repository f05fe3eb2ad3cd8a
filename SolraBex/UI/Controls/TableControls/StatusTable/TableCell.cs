/*
 * Abstract NSView used as a table cell. It hosts a single content view from TableCellView, inset
 * by HorizontalPadding on both sides and matching the cell's height. The constructor calls
 * InitializeViews, CreateConstraints and WireEvents in that order. All three are virtual, so
 * subclass overrides run before any subclass constructor body and cannot rely on values set there.
 */
using System;
using Amazon.CloudDrive.Helpers;
using AppKit;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class TableCell : NSView
    {
        /// <summary>
        /// A padding passed here replaces the default of 10 by assigning the auto-property's
        /// backing field. A subclass that overrides HorizontalPadding does not see this value.
        /// </summary>
        protected TableCell(nfloat? horizontalPadding = null)
        {
            if (horizontalPadding.HasValue)
            {
                HorizontalPadding = horizontalPadding.Value;
            }

            TranslatesAutoresizingMaskIntoConstraints = false;

            Initialize();
        }

        private void Initialize()
        {
            InitializeViews();

            CreateConstraints();

            WireEvents();
        }

        protected virtual nfloat HorizontalPadding { get; } = 10;

        protected abstract NSView TableCellView { get; }

        protected virtual void InitializeViews()
        {
            AddSubview(TableCellView);
        }

        /// <summary>
        /// Example: with padding 10, a cell 200 points wide gives a content view 180 points wide,
        /// starting 10 points in from the leading edge.
        /// </summary>
        protected virtual void CreateConstraints()
        {
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(TableCellView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.Leading, 1, HorizontalPadding),
                NSLayoutConstraint.Create(TableCellView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.Trailing, 1, -HorizontalPadding),
                NSLayoutConstraint.Create(TableCellView, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.Height, 1, 0),
            });
        }

        protected virtual void WireEvents()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TableCellView?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

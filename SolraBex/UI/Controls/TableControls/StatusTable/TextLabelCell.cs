/*
 * Table cell showing one non-editable, middle-truncating text label inside a container. TableCell
 * pins the container into the cell, and this class centres the label vertically within it. A null
 * or empty string shows "--", and both setters do nothing once the label has been disposed.
 */
using System;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class TextLabelCell : TableCell
    {
        public TextLabelCell(nfloat? horizontalPadding = null)
        : base(horizontalPadding)
        {
        }

        public string StringValue
        {
            get => _labelView?.StringValue;
            set
            {
                if (_labelView != null)
                {
                    _labelView.StringValue = string.IsNullOrEmpty(value)
                        ? _defaultStringValue
                        : value;
                }
            }
        }

        public NSColor TextColor
        {
            get => _labelView.TextColor;
            set
            {
                if (_labelView != null)
                {
                    _labelView.TextColor = value;
                }
            }
        }

        /// <summary>
        /// The base runs first, so the container is already pinned to the cell. Only the label's
        /// vertical position is constrained here.
        /// </summary>
        protected override void CreateConstraints()
        {
            base.CreateConstraints();
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_labelView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _labelContainer,
                    NSLayoutAttribute.CenterY, 1, 0),
            });
        }

        /// <summary>
        /// The label is put into its container before base.InitializeViews adds that container, as
        /// TableCellView, to the cell. All of this runs from the TableCell constructor.
        /// </summary>
        protected override void InitializeViews()
        {
            _labelContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_labelContainer"
            };

            _labelView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Identifier = "_labelView"
            };

            _labelView.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            _labelContainer.AddSubview(_labelView);

            base.InitializeViews();
        }

        protected override NSView TableCellView => _labelContainer;

        /// <summary>
        /// Only the label is disposed here. _labelContainer is never cleared, so TableCell disposes
        /// it through TableCellView.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _labelView?.Dispose();
            }

            _labelView = null;
            base.Dispose(disposing);
        }

        private NSView _labelContainer;
        private NSTextField _labelView;
        private const string _defaultStringValue = "--";
    }
}

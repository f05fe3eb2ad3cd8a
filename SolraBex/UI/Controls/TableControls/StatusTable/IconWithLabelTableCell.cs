/*
 * Table cell showing an icon followed by one non-editable, middle-truncating text label.
 * IconWithViewTableCell lays the label out next to the icon through SubView.
 */
using System;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class IconWithLabelTableCell : IconWithViewTableCell
    {
        public IconWithLabelTableCell(nfloat? horizontalPadding = null)
        : base(horizontalPadding)
        {
        }

        /// <summary>
        /// A null or empty value shows "--". The setter does nothing once the label has been
        /// disposed.
        /// </summary>
        public string StringValue
        {
            get => _labelView.StringValue;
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
        /// The label must exist before base.InitializeViews runs, because the base adds SubView to
        /// its container there. All of this happens from the TableCell constructor, before this
        /// class's constructor body.
        /// </summary>
        protected override void InitializeViews()
        {
            _labelView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left
            };

            _labelView.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            base.InitializeViews();
        }

        protected override NSView SubView => _labelView;

        /// <summary>
        /// _labelView is cleared before the base runs, so the base's SubView?.Dispose sees null.
        /// The label is therefore disposed only here.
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

        private const string _defaultStringValue = "--";

        private NSTextField _labelView;
    }
}

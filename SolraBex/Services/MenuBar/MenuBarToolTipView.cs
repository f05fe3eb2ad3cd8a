/*
 * Draws a tooltip as an ordinary view: it holds one borderless, read-only, 11-point label with a
 * clear background and the app's normal font color, and the Tooltip property reads and writes that
 * label's text.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.Services.MenuBar
{
    /// <summary>
    /// A view for custom tooltips as ToolTips do not render on AppKits.
    /// </summary>
    public class MenuBarToolTipView : NSView
    {
        private NSTextField _tooltip;

        public MenuBarToolTipView()
        {
            Initialize();
        }

        public string Tooltip
        {
            get { return _tooltip.StringValue; }
            set { _tooltip.StringValue = value; }
        }

        private void Initialize()
        {
            // Autoresizing-mask translation is turned off so that only the constraints added below
            // position the label.
            _tooltip = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_tooltip",
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Font = NSFont.SystemFontOfSize(11),
                TextColor = UIExtensions.NormalFontColor 
            };

            AddSubview(_tooltip);
            // Top and leading pin the label 3 points inside the view. Trailing and bottom only
            // require at least 3 points of margin, so the view can grow wider than the label, and
            // the view's height is capped at 20 points.
            AddConstraints(
                NSLayoutConstraint.Create(_tooltip, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 3),
                NSLayoutConstraint.Create(_tooltip, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 3),
                NSLayoutConstraint.Create(this, NSLayoutAttribute.Trailing, NSLayoutRelation.GreaterThanOrEqual, _tooltip, NSLayoutAttribute.Trailing, 1, 3),
                NSLayoutConstraint.Create(this, NSLayoutAttribute.Bottom, NSLayoutRelation.GreaterThanOrEqual, _tooltip, NSLayoutAttribute.Bottom, 1, 3),
                NSLayoutConstraint.Create(this, NSLayoutAttribute.Height, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, 20));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the native label and clears the field before the base view disposes
                // itself.
                _tooltip?.Dispose();
                _tooltip = null;
            }

            base.Dispose(disposing);
        }
    }
}

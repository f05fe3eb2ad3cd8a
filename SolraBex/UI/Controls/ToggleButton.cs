/*
 * Extends DriveButton into a two-state button that flips its Selected flag on each click. It swaps
 * its normal text and background colors between a selected and a deselected set. While it is
 * selected, it also adds extra vertical padding and asks for a new intrinsic size.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls
{
    // ToggleButton a modified DriveButton for treating selection seperately and an additional padding property
    [Register("ToggleButton")]
    public class ToggleButton : DriveButton
    {
        private bool _selected;
        public NSColor SelectedTextColor { get; set; } = UIExtensions.WhiteButtonColor;
        public NSColor SelectedBackgroundColor { get; set; } = UIExtensions.WindowChromeColor;
        public NSColor DeSelectedTextColor { get; set; } = UIExtensions.WindowChromeColor;
        public NSColor DeSelectedBackgroundColor { get; set; } = UIExtensions.WhiteButtonColor;

        public ToggleButton()
        {
            HoverCursor = NSCursor.PointingHandCursor;
            TranslatesAutoresizingMaskIntoConstraints = false;
            Activated += OnClick;
            SetDefaultToggleStyle();
        }

        /// <summary>
        /// This constructor only turns off autoresizing-mask constraints. Click toggling and the
        /// default colors are set up by the parameterless constructor alone.
        /// </summary>
        public ToggleButton(IntPtr handle) : base(handle)
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    ToggleSelectionState(value);
                }
            }
        }
        public float ExtraSelectedVerticalPadding { get; set; }

        private void SetDefaultToggleStyle()
        {
            // Hover and active colors match the selected set. The deselected background is
            // overwritten here with the light gray color, replacing its initializer value.
            HoverTextColor = ActiveTextColor = SelectedTextColor = UIExtensions.WhiteButtonColor;
            HoverBackgroundColor = ActiveBackgroundColor = SelectedBackgroundColor = UIExtensions.WindowChromeColor;
            NormalTextColor = DeSelectedTextColor = UIExtensions.WindowChromeColor;
            NormalBackgroundColor = DeSelectedBackgroundColor = UIExtensions.LightGrayButtonColor;
        }

        private void ToggleSelectionState(bool isSelected)
        {
            if (isSelected)
            {
                NormalTextColor = SelectedTextColor;
                NormalBackgroundColor = SelectedBackgroundColor;
                // The Selected setter calls this only on an actual change, so additions and
                // subtractions alternate. For example, padding 4 with extra 2 becomes 6 when
                // selected and returns to 4 when deselected.
                VerticalPadding += ExtraSelectedVerticalPadding;
            }
            else
            {
                NormalTextColor = DeSelectedTextColor;
                NormalBackgroundColor = DeSelectedBackgroundColor;
                VerticalPadding -= ExtraSelectedVerticalPadding;
            }

            NeedsDisplay = true;
            InvalidateIntrinsicContentSize();
        }

        private void OnClick(object sender, EventArgs args)
        {
            Selected = !Selected;
            // Toggles first, then clears MouseHover.
            MouseHover = false;
        }
    }
}

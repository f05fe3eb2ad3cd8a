/*
 * Shows a borderless, image-only checkbox whose image is whichever of the two images matches
 * Selected. Setting Selected or either image picks the image again and redraws. Layout sees the
 * control as a square of Dimension points.
 */
using System;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls.Buttons
{
    /// <summary>
    /// A checkbox drawn with two images. A click only reports itself (AsObservable); the owner
    /// sets Selected.
    /// </summary>
    public class ImageCheckboxButton : NSButton
    {
        private bool _selected;
        private NSImage _trueImage;
        private NSImage _falseImage;

        /// <summary>
        /// The empty title and ImageOnly leave only the image visible. Turning off
        /// autoresizing-mask translation lets Auto Layout constraints place the button.
        /// </summary>
        public ImageCheckboxButton()
        {
            Title = string.Empty;
            Bordered = false;
            ImagePosition = NSCellImagePosition.ImageOnly;
            ImageScaling = NSImageScale.ProportionallyUpOrDown;
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        /// <summary>
        /// The handle constructor skips the styling above and leaves the properties as they were.
        /// </summary>
        public ImageCheckboxButton(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Width and height of the drawn image, in points.
        /// </summary>
        public nfloat Dimension { get; set; }

        public CheckboxStyle Style { get; set; }

        public NSImage TrueImage
        {
            get => _trueImage;
            set { _trueImage = value; UpdateImage(); }
        }

        public NSImage FalseImage
        {
            get => _falseImage;
            set { _falseImage = value; UpdateImage(); }
        }

        public bool Selected
        {
            get => _selected;
            set { _selected = value; UpdateImage(); }
        }

        /// <summary>
        /// Auto Layout reads this as a square. Dimension starts at 0, so the size is zero until
        /// Dimension is set.
        /// </summary>
        public override CGSize IntrinsicContentSize => new CGSize(Dimension, Dimension);

        private void UpdateImage()
        {
            // When the image for the current state is null, the button shows no image.
            Image = _selected ? _trueImage : _falseImage;
            NeedsDisplay = true;
        }
    }
}

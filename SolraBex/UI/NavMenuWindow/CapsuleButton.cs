/*
 * Draws a custom button as a colored, rounded capsule holding an image and a bold title placed by
 * ImagePosition. IntrinsicContentSize and DrawRect use the same padding, image size and font size,
 * so the size reported to layout matches what is painted. The fill color lives in _currentColor:
 * the Selected setter sets it, and the mouse handlers switch it between hover, pressed and normal
 * colors while the button is not selected. Setting Collapsed switches the button to image-only,
 * and clearing it restores ImagePos.
 */
using AppKit;
using CoreGraphics;
using Foundation;

using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;

namespace Amazon.CloudDrive.UI.NavMenuWindow
{
    public class CapsuleButton : BaseDriveButton
    {
        private bool _isSelected = false;
        private bool _isCollapsed = false;
        /// <summary>
        /// Height from the last title measurement, reused when the button is image-only so a
        /// collapsed button keeps the height it had with a title. Starting at MinValue makes the
        /// Max in the image-only case fall back to ImageSize when no title was ever measured.
        /// </summary>
        private nfloat _titleHeight = nfloat.MinValue;
        /// <summary>
        /// Fill color that DrawRect paints; it starts clear until Selected or a mouse event sets
        /// it.
        /// </summary>
        private NSColor _currentColor = NSColor.Clear; public NSColor SelectedBackgroundColor { get; set; } = UIExtensions.CloudDriveBlue;
        public NSColor HoverBackgroundColor { get; set; } = UIExtensions.TabButtonHoverColor;
        public NSColor BackgroundColor { get; set; } = NSColor.Clear;
        public NSColor ActiveBackgroundColor { get; set; } = UIExtensions.TabButtonActiveColor;
        public NSColor TextColor { get; set; } = UIExtensions.TabButtonTextColor;

        public float ContentPadding { get; set; } = 14f;  // Gap between image and text
        public float OuterPadding { get; set; } = 10f;    // Outer padding from edge of button
        public float FontSize { get; set; } = 15f;
        public float ImageSize { get; set; } = 22f;
        /// <summary>
        /// Position restored when Collapsed is cleared; the constructor sets ImageLeft to match
        /// this default.
        /// </summary>
        public NSCellImagePosition ImagePos { get; set; } = NSCellImagePosition.ImageLeft;


        public CapsuleButton()
        {
            this.ImagePosition = NSCellImagePosition.ImageLeft;
        }

        public bool Selected
        {
            get => _isSelected;
            set
            {
                // Clearing selection resets to BackgroundColor even if the pointer is over the
                // button; the hover color comes back only on the next mouse event.
                _isSelected = value;
                if (value)
                {
                    _currentColor = SelectedBackgroundColor;
                }
                else
                {
                    _currentColor = BackgroundColor;
                }

                this.NeedsDisplay = true;
            }
        }

        public bool Collapsed
        {
            get { return _isCollapsed; }
            set
            {
                _isCollapsed = value;
                // Collapsing forces ImageOnly, and expanding restores ImagePos, not whatever
                // ImagePosition held before collapsing.
                if (_isCollapsed)
                {
                    this.ImagePosition = NSCellImagePosition.ImageOnly;
                }
                else
                {
                    this.ImagePosition = ImagePos;
                }

                this.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Example with defaults, a 60×18 title and ImageLeft: the title gives width 60 and height
        /// Max(22, 18) = 22, the image adds 22 + 14 for width 96, and padding adds 20 to each
        /// dimension, giving 116×42. Collapsed afterwards, it becomes Max(22, 22) = 22 plus 20 =
        /// 42×42.
        /// </summary>
        public override CGSize IntrinsicContentSize
        {
            get
            {
                // A hidden button reports no size, so layout gives it no space.
                if (Hidden) return CGSize.Empty;

                nfloat width = 0;
                nfloat height = 0;

                // Calculate text size if present
                if (!string.IsNullOrEmpty(Title) && ImagePosition != NSCellImagePosition.ImageOnly)
                {
                    var attr = new NSStringAttributes()
                    {
                        Font = NSFont.BoldSystemFontOfSize(FontSize),
                        ForegroundColor = TextColor,
                        ParagraphStyle = new NSMutableParagraphStyle() { Alignment = NSTextAlignment.Center }
                    };
                    var textSize = new NSString(Title).StringSize(attr); // Get text dimensions
                    width = textSize.Width;
                    // The row is at least ImageSize tall so a side image is not clipped by a
                    // shorter title.
                    height = _titleHeight = NMath.Max(ImageSize, textSize.Height);
                }

                // Calculate image size if present
                if (Image != null && ImagePosition != NSCellImagePosition.NoImage)
                {
                    switch (ImagePosition)
                    {
                        case NSCellImagePosition.ImageOnly:
                            // Image-only overwrites the title measurements with a square sized
                            // from the image or the remembered title height.
                            width = height = NMath.Max(ImageSize, _titleHeight);
                            break;
                        case NSCellImagePosition.ImageLeft:
                        case NSCellImagePosition.ImageRight:
                            width += ImageSize + ContentPadding; // Horizontal spacing
                            break;
                        case NSCellImagePosition.ImageBelow:
                        case NSCellImagePosition.ImageAbove:
                            height += ImageSize + ContentPadding; // Vertical spacing
                            break;
                    }
                }

                // Add outer padding
                width += OuterPadding * 2;
                // OuterPadding applies to both sides, hence the doubling.
                height += OuterPadding * 2;

                return new CGSize(width, height);
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Capsule background
            NSBezierPath bg = NSBezierPath.FromRect(this.Bounds);
            // With defaults the radius is 10 + 11 = 21, half of the 42-point default height, which
            // rounds the ends into a capsule; the whole bounds are filled and the layer mask clips
            // the corners.
            this.Layer.CornerRadius = OuterPadding + (ImageSize / 2);
            this.Layer.MasksToBounds = true;
            _currentColor.SetFill();
            bg.Fill();

            // Image rendering
            nfloat imageX = 0, imageY = 0;
            if (Image != null && ImagePosition != NSCellImagePosition.NoImage)
            {
                switch (ImagePosition)
                {
                    case NSCellImagePosition.ImageOnly:
                        // Ceiling keeps centered offsets on whole points; for bounds 116 wide the
                        // image starts at Ceiling(94 / 2) = 47.
                        imageX = Bounds.X + NMath.Ceiling((Bounds.Width - ImageSize) / 2f);
                        imageY = Bounds.Y + NMath.Ceiling((Bounds.Height - ImageSize) / 2f);
                        break;
                    case NSCellImagePosition.ImageLeft:
                        imageX = Bounds.X + OuterPadding;
                        imageY = Bounds.Y + NMath.Ceiling((Bounds.Height - ImageSize) / 2f);
                        break;
                    case NSCellImagePosition.ImageRight:
                        imageX = Bounds.X + Bounds.Width - ImageSize - OuterPadding;
                        imageY = Bounds.Y + NMath.Ceiling((Bounds.Height - ImageSize) / 2f);
                        break;
                    case NSCellImagePosition.ImageBelow:
                        imageX = Bounds.X + NMath.Ceiling((Bounds.Width - ImageSize) / 2f);
                        imageY = Bounds.Y + Bounds.Height - ImageSize - OuterPadding;
                        break;
                    case NSCellImagePosition.ImageAbove:
                        imageX = Bounds.X + NMath.Ceiling((Bounds.Width - ImageSize) / 2f);
                        imageY = Bounds.Y + OuterPadding;
                        break;
                    default:
                        break;
                }

                Image.Draw(new CGRect(imageX, imageY, ImageSize, ImageSize));
            }

            // Text rendering
            if (!string.IsNullOrEmpty(Title) && ImagePosition != NSCellImagePosition.ImageOnly && !_isCollapsed)
            {
                TextColor.SetFill();

                var attr = new NSStringAttributes()
                {
                    Font = NSFont.BoldSystemFontOfSize(FontSize),
                    ForegroundColor = TextColor,
                    ParagraphStyle = new NSMutableParagraphStyle() { Alignment = NSTextAlignment.Center }
                };
                var textSize = new NSString(Title).StringSize(attr);
                // Text is placed relative to the image origin computed above; only NoImage
                // positions it from the bounds.
                nfloat textX = imageX, textY = imageY;
                NSAttributedString str;
                switch (ImagePosition)
                {
                    case NSCellImagePosition.NoImage:
                        textX = Bounds.X + NMath.Ceiling((Bounds.Width - textSize.Width) / 2f);
                        textY = Bounds.Y + NMath.Ceiling((Bounds.Height - textSize.Height) / 2f);
                        break;
                    case NSCellImagePosition.ImageLeft:
                        // With defaults the text starts at 10 + 22 + 14 = 46 from the left edge.
                        textX += ImageSize + ContentPadding;
                        textY = Bounds.Y + NMath.Ceiling((Bounds.Height - textSize.Height) / 2f);
                        break;
                    case NSCellImagePosition.ImageRight:
                        // The text ends ContentPadding before the image's left edge.
                        textX -= textSize.Width + ContentPadding;
                        textY = Bounds.Y + NMath.Ceiling((Bounds.Height - textSize.Height) / 2f);
                        break;
                    case NSCellImagePosition.ImageBelow:
                        textX -= NMath.Ceiling((textSize.Width - ImageSize) / 2f);
                        textY -= ImageSize + ContentPadding;
                        break;
                    case NSCellImagePosition.ImageAbove:
                        // Centers the text horizontally on the image column by moving left half
                        // the text width and right half the image width.
                        textX = textX - NMath.Ceiling((textSize.Width / 2f)) + NMath.Ceiling((ImageSize / 2f)); 
                        textY += textSize.Height +ContentPadding;
                        break;
                    default:
                        break;
                }

                str = new NSAttributedString(Title, attr);
                str.DrawString(new CGRect(textX, textY, textSize.Width, textSize.Height));
            }
        }



        public override void MouseEntered(NSEvent theEvent)
        {

            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));

            // Hover coloring is applied only when the button is enabled.
            if(Enabled)
            {
                OnMouseEvent(theEvent.Type);
            }

        
            base.MouseEntered(theEvent);
            
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));
            // Not gated by Enabled, so leaving the button resets the color even when it is
            // disabled.
            OnMouseEvent(theEvent.Type);
            base.MouseExited(theEvent);
       
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));
            OnMouseEvent(theEvent.Type);
            base.MouseDown(theEvent); //pass along Up/Down events otherwise it doesn't get Highlight and Click messages
        }

        protected override void Dispose(bool disposing)
        {
           base.Dispose(disposing);
        }

        private void OnMouseEvent(NSEventType eventType)
        {
            // A selected button keeps SelectedBackgroundColor regardless of hover or press.
            if (Selected)
            {
                return;
            }
            switch (eventType)
            {
                // Pressing shows the active color, entering or releasing shows the hover color,
                // and exiting shows the normal color; other event types keep the color and still
                // trigger a redraw.
                case NSEventType.LeftMouseDown:
                    _currentColor = ActiveBackgroundColor;
                    break;
                case NSEventType.LeftMouseUp:
                case NSEventType.MouseEntered:
                    _currentColor = HoverBackgroundColor;
                    break;
                case NSEventType.MouseExited:
                    _currentColor = BackgroundColor;
                    break;
            }
            this.NeedsDisplay = true;
        }

    }
}

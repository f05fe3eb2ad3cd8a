/*
 * A tab button that lays out its own image and bold title around the base class's state-coloured
 * fill. IntrinsicContentSize adds the title size, the image size and ContentPadding along the axis
 * set by ImagePosition, then OuterPadding on each side. DrawRect lets the base fill first, places
 * the image against a padded edge or in the centre, then positions the title relative to that
 * image. Both members build the same text attributes, so the title is drawn at the size it was
 * measured.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Controls.TabControls
{
    public class IconTabButton : DriveTabButton
    {
        public override CGSize IntrinsicContentSize
        {
            get
            {
                nfloat intrinsicWidth = 0;
                nfloat intrinsicHeight = 0;

                // The title counts unless the button is image-only, and its measured size seeds
                // both dimensions.
                if (!string.IsNullOrEmpty(Title) && ImagePosition != NSCellImagePosition.ImageOnly)
                {
                    var attributes = new NSStringAttributes
                    {
                        Font = NSFont.BoldSystemFontOfSize(FontSize),
                        ForegroundColor = TextColor
                    };
                    attributes.ParagraphStyle = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center };

                    var size = new NSString(Title).StringSize(attributes);
                    intrinsicWidth += size.Width;
                    intrinsicHeight += size.Height;
                }

                if (Image != null && ImagePosition != NSCellImagePosition.NoImage)
                {
                    // ImageOnly replaces the title measurement entirely. Left and right positions
                    // add image width plus ContentPadding but leave the height at the title's.
                    // Above and below add image height plus ContentPadding but leave the width at
                    // the title's.
                    switch (ImagePosition)
                    {
                        case NSCellImagePosition.ImageOnly:
                            intrinsicWidth = (float)Image.Size.Width;
                            intrinsicHeight = (float)Image.Size.Height;
                            break;
                        case NSCellImagePosition.ImageLeft:
                        case NSCellImagePosition.ImageRight:
                            intrinsicWidth += (float) Image.Size.Width + ContentPadding;
                            break;
                        case NSCellImagePosition.ImageAbove:
                        case NSCellImagePosition.ImageBelow:
                            intrinsicHeight += (float)Image.Size.Height + ContentPadding;
                            break;
                    }
                }

                // Example: a 40×18 title with a 16×16 image on the left, ContentPadding 6 and
                // OuterPadding 24 gives width 40 + 16 + 6 + 48 = 110 and height 18 + 48 = 66. The
                // image height does not enter.
                intrinsicWidth += OuterPadding * 2;
                intrinsicHeight += OuterPadding * 2;

                return new CGSize(intrinsicWidth, intrinsicHeight);
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // The base fill runs first so the image and title draw over the state colour.
            base.DrawRect(dirtyRect);

            nfloat imageX = 0;
            nfloat imageY = 0;

            // Positions come from dirtyRect, so they match the button's layout when the whole
            // button is redrawn.
            if (Image != null && ImagePosition != NSCellImagePosition.NoImage)
            {
                // Ceiling rounds centring offsets up to whole points. In a 110-wide rect, a
                // 16-wide image gets offset 47, while a 15-wide image gets ceil(47.5) = 48.
                // ImageBelow sits OuterPadding from the high-Y edge and ImageAbove OuterPadding
                // from the low-Y edge.
                switch (ImagePosition)
                {
                    case NSCellImagePosition.ImageOnly:
                        imageX = (float)dirtyRect.X + (float)NMath.Ceiling((dirtyRect.Width - Image.Size.Width) / 2);
                        imageY = (float)dirtyRect.Y + (float)NMath.Ceiling((dirtyRect.Height - Image.Size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageLeft:
                        imageX = (float)dirtyRect.X + OuterPadding;
                        imageY = (float)dirtyRect.Y + (float)NMath.Ceiling((dirtyRect.Height - Image.Size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageRight:
                        imageX = (float)dirtyRect.X + dirtyRect.Width - Image.Size.Width - OuterPadding;
                        imageY = (float)dirtyRect.Y + (float)NMath.Ceiling((dirtyRect.Height - Image.Size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageBelow:
                        imageX = (float)dirtyRect.X + (float)NMath.Ceiling((dirtyRect.Width - Image.Size.Width) / 2);
                        imageY = (float)dirtyRect.Y + dirtyRect.Height - Image.Size.Height - OuterPadding;
                        break;
                    case NSCellImagePosition.ImageAbove:
                        imageX = (float)dirtyRect.X + (float)NMath.Ceiling((dirtyRect.Width - Image.Size.Width) / 2);
                        imageY = (float)dirtyRect.Y + OuterPadding;
                        break;
                }

                Image.Draw(new CGRect(imageX, imageY, Image.Size.Width, Image.Size.Height));
            }

            if (!string.IsNullOrEmpty(Title) && ImagePosition != NSCellImagePosition.ImageOnly)
            {
                TextColor.SetFill();

                var attributes = new NSStringAttributes
                {
                    Font = NSFont.BoldSystemFontOfSize(FontSize),
                    ForegroundColor = TextColor
                };
                attributes.ParagraphStyle = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center };

                var size = new NSString(Title).StringSize(attributes);

                // Image-relative cases start from the image origin found above; with NoImage the
                // title is centred in the rect instead.
                nfloat textX = imageX; // default to image X
                nfloat textY = imageY; // default to image Y
                NSCellImagePosition position = ImagePosition;
                switch (position)
                {
                    case NSCellImagePosition.NoImage:
                        textX = (float)dirtyRect.X + (float)NMath.Ceiling((dirtyRect.Width - size.Width) / 2);
                        textY = (float)dirtyRect.Y + (float)NMath.Ceiling((dirtyRect.Height - size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageLeft:
                        // The title starts right after the image plus ContentPadding. With imageX
                        // 24, a 16-wide image and padding 6, textX is 46.
                        textX = textX + (float)Image.Size.Width + ContentPadding;
                        textY = (float)dirtyRect.Y + (float)NMath.Ceiling((dirtyRect.Height - size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageRight:
                        // The title ends ContentPadding before the image's left edge.
                        textX = textX - size.Width - ContentPadding;
                        textY = (float)dirtyRect.Y + (float)NMath.Ceiling((dirtyRect.Height - size.Height) / 2);
                        break;
                    case NSCellImagePosition.ImageBelow:
                        // Shifts the title so its centre lines up with the image's, then places it
                        // a full title height plus ContentPadding below the image's Y.
                        textX = textX - (float)NMath.Ceiling((size.Width - Image.Size.Width) / 2);
                        textY = textY - size.Height - ContentPadding;
                        break;
                    case NSCellImagePosition.ImageAbove:
                        // Centres the title on the image. With imageX 47, a 16-wide image and a
                        // 40-wide title, textX = 47 − 20 + 8 = 35.
                        textX = textX - (float)NMath.Ceiling(size.Width / 2) + (float)NMath.Ceiling(Image.Size.Width / 2);
                        textY = textY + Image.Size.Height + ContentPadding;
                        break;
                }

                var attributedString = new NSAttributedString(Title, attributes);
                // The rectangle is exactly the measured size, so the title draws at the computed
                // point without wrapping.
                attributedString.DrawString(new CGRect(textX, textY, size.Width, size.Height));
            }
        }
    }
}

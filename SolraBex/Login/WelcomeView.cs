/*
 * Builds a fixed-size white welcome panel that stacks an illustration, a logo and a wrapped
 * marketing line vertically, centred, with a one-point border along its right edge. The private
 * constructor leaves CreateView as the only way to make one. Every child is placed by explicit
 * Auto Layout constraints.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.Login
{
    public class WelcomeView : NSView
    {
        private WelcomeView()
        {
        }

        public static NSView CreateView()
        {
            var view = new WelcomeView();
            view.SetFrameOrigin(CGPoint.Empty);
            view.SetFrameSize(LoginConstants.AuthPortalWelcomeViewSize);
            view.SetBackgroundColor(NSColor.White);
            
            // The border frame starts one point inside the right edge and spans the full height,
            // so a 500-point-wide view gets a strip at x 499; the frame is computed once here and
            // does not follow later resizing.
            var rightBorderLayer = new CALayer
            {
                BorderColor = LoginConstants.WelcomeScreenRightBorderColor,
                BorderWidth = 1,
                Frame = new CGRect(view.Frame.Width - 1, 0, 1, view.Frame.Height)
            };
            
            view.Layer.AddSublayer(rightBorderLayer);
            
            // With autoresizing-mask translation turned off, only the constraints added below size
            // and place each child.
            var imageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = NSImage.ImageNamed("backup-illustration-login"),
                Identifier = "image"

            };
            var logo = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = NSImage.ImageNamed("logo"),
                Identifier = "logo"
            };
            // Only the foreground colour and the paragraph style, with centred text and 4-point
            // line spacing, are set; every other argument is null, zero or a default.
            var paragraphStyle = new NSMutableParagraphStyle { LineSpacing = 4, Alignment = NSTextAlignment.Center };
            var attributedText = new NSAttributedString(
                Strings.clouddrive_desktop_login_marketing_header,
                null,
                UIExtensions.PrimaryTextColor,
                null,
                null,
                null,
                null, 
                NSUnderlineStyle.None,
                NSUnderlineStyle.None,
                paragraphStyle,
                0, 
                null, 
                null, 
                false, 
                null, 
                NSLigatureType.Default,
                0, 
                0, 
                0, 
                0, 
                null, 
                null, 
                0, 
                null, 
                null, 
                false, 
                NSTextLayoutOrientation.Horizontal, 
                null, 
                NSSpellingState.None);
            
            var marketing = new NSTextField 
            { 
                TranslatesAutoresizingMaskIntoConstraints = false,
                AttributedStringValue = attributedText,
                BackgroundColor = NSColor.Clear, 
                Bordered = false, 
                Editable = false, 
                Selectable = false, 
                Font = NSFont.SystemFontOfSize(16),
                Identifier = "subtitle"
            };
            // Multi-line mode with word wrapping lets the header wrap inside the width cap instead
            // of running on as one line.
            marketing.Cell.UsesSingleLineMode = false;
            marketing.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            view.AddSubview(imageView);
            view.AddSubview(logo);
            view.AddSubview(marketing);

            // Measured from the panel's top, the illustration spans -30 to 376, the logo overlaps
            // its last 45 points at 331 to 396, and the text starts 35 below at 431 and ends by
            // 477 at most. The image and logo sizes are constants with no second item, so they
            // ignore the panel's size. The text may be narrower than 348 and shorter than 46
            // points, but never larger.
            view.AddConstraints(new[]
            {
                // Illustration position and size constrains
                NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, view, NSLayoutAttribute.Top, 1, -30),
                NSLayoutConstraint.Create(imageView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, view, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 428),
                NSLayoutConstraint.Create(imageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 406),
                
                // Logo position constrains
                NSLayoutConstraint.Create(logo, NSLayoutAttribute.Top, NSLayoutRelation.Equal, imageView, NSLayoutAttribute.Bottom, 1, -45 ),
                NSLayoutConstraint.Create(logo, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, view, NSLayoutAttribute.CenterX, 1, 0 ),
                NSLayoutConstraint.Create(logo, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 348),
                NSLayoutConstraint.Create(logo, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 65),

                // Marketing text position and size constrains
                NSLayoutConstraint.Create(marketing, NSLayoutAttribute.Top, NSLayoutRelation.Equal, logo, NSLayoutAttribute.Bottom, 1, 35 ),
                NSLayoutConstraint.Create(marketing, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, view, NSLayoutAttribute.CenterX, 1, 0 ),
                NSLayoutConstraint.Create(marketing, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, 348),
                NSLayoutConstraint.Create(marketing, NSLayoutAttribute.Height, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, 46)
                
            });

            return view;
        }
    }
}

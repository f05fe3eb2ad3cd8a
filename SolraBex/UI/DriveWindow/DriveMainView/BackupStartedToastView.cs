/*
 * Builds a toast with a 24-point icon on the left and one line of bold white text beside it.
 * ToastView's constructor calls InternalAddSubviews and then InternalAddConstraints, so both
 * controls exist before the constraints below refer to them. The message itself is set later
 * through the inherited Refresh methods.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class BackupStartedToastView : ToastView
    {
        /// <summary>
        /// Static, so the image is looked up once and shared by every instance of this toast.
        /// </summary>
        private static readonly NSImage BackupIcon = Images.Assets[ImageType.BackupWhite24];

        protected override void InternalAddSubviews()
        {
            IconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "IconView",
                Image = BackupIcon,
                ImageScaling = NSImageScale.ProportionallyUpOrDown
            };

            ToastTextView = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(15f),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "ToastTextView",
                TextColor = UIExtensions.WhiteButtonColor
            };

            // Horizontal compression resistance of 1 makes the text give way to the leading and
            // trailing constraints first. A long message is then cut in the middle, as its line
            // break mode sets, and does not widen the toast.
            ToastTextView.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);

            AddSubview(IconView);
            AddSubview(ToastTextView);
        }

        protected override void InternalAddConstraints()
        {
            // The icon is 24×24, 6 points from the leading edge. The text starts 6 points after
            // the icon and ends 6 points before the trailing edge. Both are centered vertically.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 24f),
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 24f),
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f),
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 6f),

                NSLayoutConstraint.Create(ToastTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f),
                NSLayoutConstraint.Create(ToastTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, IconView, NSLayoutAttribute.Trailing, 1f,6f),
                NSLayoutConstraint.Create(ToastTextView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f,-6f)
            });
        }
    }
}

/*
 * A text-only toast whose message is centered both ways. No icon is created, so the inherited
 * IconView stays null. ToastView's constructor runs the two overrides below in order, and the text
 * comes from its Refresh methods.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class GlobalToggleToastView : ToastView
    {
        protected override void InternalAddSubviews()
        {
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

            // The lowest horizontal compression resistance lets the field shrink before anything
            // else, cutting a long message in the middle.
            ToastTextView.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);
            AddSubview(ToastTextView);
        }
        protected override void InternalAddConstraints()
        {
            // Only centering is constrained, so the field's width follows the width its text
            // needs.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(ToastTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1f, 0f),
                NSLayoutConstraint.Create(ToastTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f),
            });
        }
    }
}

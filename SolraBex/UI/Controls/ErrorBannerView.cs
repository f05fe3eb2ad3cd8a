/*
 * Builds a horizontal error banner with an icon, a single-line message and a link button on a
 * coloured, layer-backed view. The constructor creates, adds and constrains every subview once, so
 * the layout never changes afterwards. After that, callers change only the text through
 * ErrorMessage and use ViewErrorsButton directly. Dispose releases the child views and nulls every
 * field, so later writes to the message are silently dropped.
 */
using AppKit;
using Foundation;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls
{
    /// <summary>
    /// The class has one parameterless constructor, so the subviews and constraints exist before
    /// any caller can reach ErrorMessage or ViewErrorsButton.
    /// </summary>
    public class ErrorBannerView : NSView
    {
        private NSTextField _errorBannerMessage;
        private NSImageView _errorBannerImageView;
        /// <summary>
        /// The constraints are held in a field so Dispose can drop the array. They are added to
        /// this view rather than activated one by one.
        /// </summary>
        private NSLayoutConstraint[] _errorBannerConstraints;

        public ErrorBannerView()
        {
            Initialize();
        }

        /// <summary>
        /// Setting this only changes the text. The layout is fixed, so a longer message pushes the
        /// link further right.
        /// </summary>
        public string ErrorMessage
        {
            // Reads from the field without a null check, so reading after Dispose throws.
            get => _errorBannerMessage.StringValue;
#pragma warning disable IDE0027
            set
            {
                // Writes after Dispose are ignored.
                if (_errorBannerMessage != null)
                {
                    _errorBannerMessage.StringValue = value;
                }
            }
#pragma warning restore IDE0027
        }

        /// <summary>
        /// The private setter lets Dispose set this to null, so callers reading it after Dispose
        /// get null rather than a disposed button.
        /// </summary>
        public DriveButton ViewErrorsButton { get; private set; }

        private void Initialize()
        {
            // Set before WantsLayer; the helper behaviour with and without a layer is not shown
            // here.
            this.SetBackgroundColor(UIExtensions.ErrorBannerColor);

            TranslatesAutoresizingMaskIntoConstraints = false;
            // The message field below also asks for its own layer, separate from this one.
            WantsLayer = true;

            _errorBannerImageView = new NSImageView
            {
                Image = Images.Assets[ImageType.ErrorCircleFilled],
                ImageAlignment = NSImageAlignment.Center,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_errorBannerImageView)
            };

            // The field is borderless, clear, not editable and not selectable, so it reads as a
            // plain label. TruncatingMiddle shortens an over-long message in the middle instead of
            // wrapping it to more lines.
            _errorBannerMessage = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_errorBannerMessage),
                BackgroundColor = NSColor.Clear,
                TextColor = UIExtensions.PrimaryTextColor,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                Font = NSFont.SystemFontOfSize(12.0f)
            };

            // The button is public so the owner can attach the action that opens the error window.
            ViewErrorsButton = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_errorbannerview_showerrorwindow);
            // Each subview's Identifier is set to its member name, so the views can be told apart
            // by name.
            ViewErrorsButton.Identifier = nameof(ViewErrorsButton);
            ViewErrorsButton.NormalTextColor = UIExtensions.PrimaryTextColor;

            // Subviews must be in this view's hierarchy before the constraints below are added,
            // because AppKit rejects constraints between views that share no common ancestor.
            AddSubview(_errorBannerImageView);
            AddSubview(_errorBannerMessage);
            AddSubview(ViewErrorsButton);

            // Laid out left to right: 12pt margin, 21x21 icon, 8pt gap, message, 4pt gap, link;
            // all are centred vertically. No trailing constraint is set, so the message keeps its
            // intrinsic width.
            _errorBannerConstraints = new NSLayoutConstraint[]
            {
                // errorImage
                NSLayoutConstraint.Create(_errorBannerImageView,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1.0f,
                    12.0f),

                NSLayoutConstraint.Create(_errorBannerImageView,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterY,
                    1.0f,
                    0.0f),

                NSLayoutConstraint.Create(_errorBannerImageView,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1.0f,
                    21.0f),

                NSLayoutConstraint.Create(_errorBannerImageView,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1.0f,
                    21.0f),

                // _errorBannerMessage
                NSLayoutConstraint.Create(_errorBannerMessage,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _errorBannerImageView,
                    NSLayoutAttribute.Trailing,
                    1.0f,
                    8.0f),

                NSLayoutConstraint.Create(_errorBannerMessage,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterY,
                    1.0f,
                    0.0f),

                // _viewErrorsButton
                NSLayoutConstraint.Create(ViewErrorsButton,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _errorBannerMessage,
                    NSLayoutAttribute.Trailing,
                    1,
                    4.0f),

                NSLayoutConstraint.Create(ViewErrorsButton,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterY,
                    1,
                    0.0f)
            };

            // All eight constraints go onto this view in one call, since it is the common ancestor
            // of every view they reference.
            AddConstraints(_errorBannerConstraints);
        }

        protected override void Dispose(bool disposing)
        {
            // Child views are disposed only on the explicit dispose path. A finalizer pass skips
            // them and only drops the references.
            if (disposing)
            {
                _errorBannerMessage?.Dispose();
                _errorBannerImageView?.Dispose();
                ViewErrorsButton?.Dispose();
            }

            // Cleared on both dispose paths so the setter's null check can catch later writes.
            _errorBannerMessage = null;
            _errorBannerImageView = null;
            ViewErrorsButton = null;
            // The constraint array is only released here, not removed from the view, so base
            // disposal handles the constraints themselves.
            _errorBannerConstraints = null;

            // The base class is disposed last, after this class's own references have been
            // cleared.
            base.Dispose(disposing);
        }
    }
}

/*
 * The backup home tab's empty state is a vertical stack, centered in a transparent view, of a bold
 * welcome title, an image, two bold centered messages and a primary "get started" button.
 * Initialize builds every control in the constructor, so GetStarted has a button to draw from once
 * the view exists. Clicks reach the view model only through that observable, which the controller
 * subscribes to.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    using AppKit;
    using Resources;
    using UI.Controls;
    using UI.Helpers;
    using CloudDrive.Helpers;
    using System.Reactive;
    using System;
    using UI.Utilities;

    /// <inheritdoc />
    /// <summary>
    /// NSView that serves as the empty state for back up home tab.
    /// </summary>
    public class EmptyStateView : NSView
    {
        private NSStackView _contentView;

        private NSTextField _welcomeText;

        private NSImageView _image;

        private NSTextField _messageOne;

        private NSTextField _messageTwo;

        private DriveButton _getStartedButton;

        public EmptyStateView()
        {
            this.Initialize();
            // The identifier is set after Initialize; it names only this view, and the subviews
            // keep their own identifiers.
            this.Identifier = nameof(EmptyStateView);
        }

        /// <summary>
        /// Passes on the stream from the button's AsObservable. The button is created in the
        /// constructor, so this is non-null once construction completes.
        /// </summary>
        public IObservable<Unit> GetStarted => this._getStartedButton?.AsObservable();

        private void Initialize()
        {
            // A clear background lets the parent's background show behind the content.
            this.SetBackgroundColor(NSColor.Clear);

            // Initialize
            this._contentView = new NSStackView
                { TranslatesAutoresizingMaskIntoConstraints = false, Orientation = NSUserInterfaceLayoutOrientation.Vertical, Identifier = nameof(this._contentView) };

            this._welcomeText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(this._welcomeText),
                StringValue = Strings.clouddrive_desktop_hometab_emptystate_welcometitle,
                Font = NSFont.BoldSystemFontOfSize(20),
                Alignment = NSTextAlignment.Center,
            }.WithLabelDefaults();

            // The image comes from the shared asset table; no scaling mode is set, so the view's
            // default applies.
            this._image = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(this._image),
                Image = Images.Assets[ImageType.FTUEWelcome],
            };

            this._messageOne = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(this._messageOne),
                StringValue = Strings.clouddrive_desktop_ftuewindow_welcomepage_message_one,
                Font = NSFont.BoldSystemFontOfSize(15),
                Alignment = NSTextAlignment.Center,
                TextColor = UIExtensions.PrimaryTextColor,
            }.WithLabelDefaults();

            this._messageTwo = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(this._messageTwo),
                StringValue = Strings.clouddrive_desktop_ftuewindow_welcomepage_message_two,
                Font = NSFont.BoldSystemFontOfSize(15),
                Alignment = NSTextAlignment.Center,
                TextColor = UIExtensions.PrimaryTextColor,
            }.WithLabelDefaults();

            // The button is built through the DriveButton.PrimaryButton factory with a localized
            // title and becomes the last item in the stack.
            this._getStartedButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_onboarding_getstarted_button);

            // Add
            this._contentView.AddArrangedSubview(this._welcomeText);
            // The order of AddArrangedSubview calls is the top-to-bottom order: title, image,
            // first message, second message, button.
            this._contentView.AddArrangedSubview(this._image);
            this._contentView.AddArrangedSubview(this._messageOne);
            this._contentView.AddArrangedSubview(this._messageTwo);
            this._contentView.AddArrangedSubview(this._getStartedButton);

            // This is required for the stack view to lay its frame center
            // https://stackoverflow.com/questions/11190364/how-to-make-nsview-always-laid-out-in-the-center
            var setCenterXConstraint = NSLayoutConstraint.Create(this._contentView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1f, 0f);
            var setCenterYConstraint = NSLayoutConstraint.Create(this._contentView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f);

            // The constraints refer to _contentView, so it must be in this view's hierarchy before
            // AddConstraints is called below.
            this.AddSubview(this._contentView);

            this.AddConstraints(new[] { setCenterXConstraint, setCenterYConstraint });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The stack and the four text and image views are disposed here; fields are left
                // set.
                this._contentView?.Dispose();
                this._welcomeText?.Dispose();
                this._image?.Dispose();
                this._messageOne?.Dispose();
                this._messageTwo?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

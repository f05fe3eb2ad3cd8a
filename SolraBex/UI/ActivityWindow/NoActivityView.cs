/*
 * Shows a centred message and a single button when there is no activity to list. A header, an info
 * text and the button sit in a vertical stack view that is centred and limited in width, so the
 * text wraps. Each value from the button's observable publishes a new link-launch intent. That
 * subscription is held in a CompositeDisposable, which Dispose releases before tearing down the
 * views.
 */
using System.Reactive.Disposables;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class NoActivityView : NSView
    {
        /// <summary>
        /// Holds the button subscription; disposing it stops intents from being published.
        /// </summary>
        private CompositeDisposable _scope;
        private NSStackView _containerView;
        private NSTextField _noActivityHeaderText;
        private NSTextField _noActivityInfoText;
        private DriveButton _openPhotosOnWebButton;

        public NoActivityView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;

            CreateAndAddViews();
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            _noActivityHeaderText = new NSTextField
            {
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_activitywindow_noactivity_header,
                Editable = false,
                Bordered = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                TextColor = UIExtensions.LightFontColor,
                Font = NSFont.SystemFontOfSize(18f),
                Identifier = nameof(_noActivityHeaderText)
            };
            // Multi-line mode with word wrapping lets the header wrap inside the stack's width
            // limit instead of widening the view.
            _noActivityHeaderText.Cell.UsesSingleLineMode = false;
            _noActivityHeaderText.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            _noActivityInfoText = new NSTextField()
            {
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_activitywindow_noactivity_info,
                Editable = false,
                Bordered = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                TextColor = UIExtensions.LightFontColor,
                Font = NSFont.SystemFontOfSize(18f),
                Identifier = nameof(_noActivityInfoText)
            };
            _noActivityInfoText.Cell.UsesSingleLineMode = false;
            _noActivityInfoText.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            _openPhotosOnWebButton = DriveButton.PrimaryButton(Strings
                .clouddrive_desktop_activitywindow_noactivity_viewuploadsbuttontitle);
            // 13 points, smaller than the 18-point font used by both texts above it.
            _openPhotosOnWebButton.FontSize = 13f;

            _containerView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Identifier = nameof(_containerView),
                Spacing = 36f
            };

            // All three views go in the centre gravity area, stacked top to bottom in array order.
            _containerView.SetViews(new NSView[] { _noActivityHeaderText, _noActivityInfoText, _openPhotosOnWebButton },
                NSStackViewGravity.Center);

            AddSubview(_containerView);

            // The width limit is only an upper bound of 396 points; the stack can be narrower and
            // stays centred both ways.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_containerView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_containerView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this,
                    NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_containerView, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null,
                    NSLayoutAttribute.NoAttribute, 1, 396),
            });
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            _openPhotosOnWebButton.AsObservable()
                .PublishIntent(() => new LaunchCloudDriveLinkIntent(CloudDriveLink.PrimePhotos))
                .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscription is released first so the button cannot publish while the views
                // are being torn down.
                _scope?.Dispose();
                // Subviews are removed from the stack before it and the views themselves are
                // disposed.
                _containerView?.RemoveAllSubviews();
                _containerView?.Dispose();
                _noActivityHeaderText?.Dispose();
                _noActivityInfoText?.Dispose();
                _openPhotosOnWebButton?.Dispose();
            }

            _scope = null;
            _containerView = null;
            _noActivityHeaderText = null;
            _noActivityInfoText = null;
            _openPhotosOnWebButton = null;

            base.Dispose(disposing);
        }
    }
}

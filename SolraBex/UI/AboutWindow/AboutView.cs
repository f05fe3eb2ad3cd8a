using Amazon.CloudDrive.Extensions;
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using System.Reactive;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Resources;
using ObjCRuntime;
using Amazon.CloudDrive.Controls;
using System.Windows.Input;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Controls;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    /// <summary>
    /// Content view for the About window; it owns all of its subviews through the fields below and
    /// releases them in Dispose.
    /// </summary>
    public class AboutView : NSView
    {
        /// <summary>
        /// Read only while the labels are built in CreateAndAddViews. Its values are copied into
        /// label strings at that point, so later changes to the view model do not show up in the
        /// view.
        /// </summary>
        AboutViewModel _viewModel;

        NSImageView _logo;
        /// <summary>
        /// Rounded, bordered container for the version and serial labels; its height comes from the
        /// labels it holds rather than from a fixed constant.
        /// </summary>
        NSView _versionView; 
        NSTextField _versionLabel;
        NSTextField _deviceSerialNumberLabel;

        CustomCursorButton _termsOfUseLink;
        CustomCursorButton _privacyNoticeLink;
        CustomCursorButton _thirdPartyLicenesLink;
        NSTextField _copyrightLabel;
        NSBox _divider;
        CloudDriveButton _closeButton;
        /// <summary>
        /// Holder for the three links. Its width is set by 20 point margins on this view and its
        /// height follows the privacy link, so the row can be centred as one unit.
        /// </summary>
        NSView _centerLinksView;

        NSTextField _sendLogsText;
        CloudDriveButton _sendLogsButton;
        /// <summary>
        /// Sits to the right of the send-logs button and animates only between ToggleSpinner(true)
        /// and ToggleSpinner(false).
        /// </summary>
        ColoredProgressIndicator _sendLogsSpinner;

        /// <summary>
        /// Each property exposes one control's activations as an IObservable of Unit, which carries
        /// no value, so subscribers react only to the fact that the control was clicked.
        /// </summary>
        public IObservable<System.Reactive.Unit> CloseButton => _closeButton.AsObservable();
        public IObservable<System.Reactive.Unit> TermsOfUseLink => _termsOfUseLink.AsObservable();
        public IObservable<System.Reactive.Unit> PrivacyNoticeLink => _privacyNoticeLink.AsObservable();
        public IObservable<System.Reactive.Unit> ThirdPartyLicenesLink => _thirdPartyLicenesLink.AsObservable();
        public IObservable<System.Reactive.Unit> SendLogsButton => _sendLogsButton.AsObservable();

        public AboutView(AboutViewModel viewModel)
        {
            viewModel.ThrowIfNull(nameof(viewModel));

            _viewModel = viewModel;

            Initialize();
        }

        private void Initialize()
        {
            // Lets the host size this view from the fixed width and height constraints in
            // CreateConstraints instead of from an autoresizing mask.
            this.TranslatesAutoresizingMaskIntoConstraints = false;
            // Views must be created and added before CreateConstraints runs. The constraints read
            // these fields, and Auto Layout only accepts constraints between views that have this
            // view as a common ancestor.
            CreateAndAddViews();
            CreateConstraints();
        }

        /// <summary>
        /// These two methods change only the button's Enabled flag; the spinner is controlled
        /// separately through ToggleSpinner.
        /// </summary>
        public void EnableSendLogs()
        {
            _sendLogsButton.Enabled = true;
        }

        public void DisableSendLogs()
        {
            _sendLogsButton.Enabled = false;
        }

        private void CreateAndAddViews()
        {
            // Uses the image registered under the name "logo". Only its width (96) and position
            // are constrained later, so its height is left to the image view's intrinsic size.
            _logo = new NSImageView
            {
                Image = NSImage.ImageNamed("logo"),
                ImageAlignment = NSImageAlignment.Center,
                ImageFrameStyle = NSImageFrameStyle.None,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // Fills the version into a localized format string. The label is selectable so the
            // text can be copied, and it sizes itself from its content because only its top and
            // horizontal centre are constrained.
            _versionLabel = new NSTextField
            {
                StringValue = string.Format(Strings.clouddrive_desktop_aboutwindow_versionformat, _viewModel.AppInfo.Version),
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.NormalFontColor,
                Font = NSFont.SystemFontOfSize(15f),
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // Same styling as the version label; the serial id is also selectable so it can be
            // copied.
            _deviceSerialNumberLabel = new NSTextField
            {
                StringValue = string.Format(Strings.clouddrive_desktop_aboutwindow_deviceSerialNumberformat, _viewModel.AppInfo.DeviceSerialId),
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.NormalFontColor,
                Font = NSFont.SystemFontOfSize(15f),
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // WantsLayer gives the view a backing layer. The border and corner radius below are
            // set on that layer, and without it Layer would be null.
            _versionView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };

            // The fill comes from SetBackgroundColor, while the grey outline, 1 point width and 10
            // point rounding are set directly on the layer.
            _versionView.SetBackgroundColor(UIExtensions.FromHex(211, 211, 211, 100));
            _versionView.Layer.BorderColor = UIExtensions.LightGrey.CGColor;
            _versionView.Layer.BorderWidth = 1f;
            _versionView.Layer.CornerRadius = 10f;

            _sendLogsText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSTextAlignment.Center,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_send_logs_tooltip,
                Font = NSFont.SystemFontOfSize(12f),
                TextColor = UIExtensions.NormalNonTitleTextColor
            };
            // SizeToFit only gives a starting frame: the constraints later fix this text to 380 by
            // 40 points, so its final size is that box and not the fitted one.
            _sendLogsText.SizeToFit();

            _sendLogsButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_send_logs_button_text
            };

            // Set to black here; it stays idle until ToggleSpinner starts it.
            _sendLogsSpinner = new ColoredProgressIndicator();
            _sendLogsSpinner.SetColor(NSColor.Black);

            // The three links share one style: a borderless, underlined title, a separate hover
            // colour and a pointing-hand cursor.
            _termsOfUseLink = new CustomCursorButton
            {
                Title = Strings.clouddrive_desktop_aboutwindow_termsofuse,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                UnderlineStyle = NSUnderlineStyle.Single,
                NormalColor = UIExtensions.NormalFontColor,
                HoverColor = UIExtensions.LightFontColor,
                Cursor = NSCursor.PointingHandCursor,
                Font = NSFont.SystemFontOfSize(13),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Action = new Selector("TermsOfUseLinkClicked:")
            };

            _privacyNoticeLink = new CustomCursorButton
            {
                Title = Strings.clouddrive_desktop_aboutwindow_privacynotice,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                UnderlineStyle = NSUnderlineStyle.Single,
                NormalColor = UIExtensions.NormalFontColor,
                HoverColor = UIExtensions.LightFontColor,
                Cursor = NSCursor.PointingHandCursor,
                Font = NSFont.SystemFontOfSize(13),
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _thirdPartyLicenesLink = new CustomCursorButton
            {
                Title = Strings.clouddrive_desktop_aboutwindow_thirdpartylicenses,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                UnderlineStyle = NSUnderlineStyle.Single,
                NormalColor = UIExtensions.NormalFontColor,
                HoverColor = UIExtensions.LightFontColor,
                Cursor = NSCursor.PointingHandCursor,
                Font = NSFont.SystemFontOfSize(13),
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // Plain container that draws nothing itself; it exists only to group the links for
            // layout.
            _centerLinksView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _copyrightLabel = new NSTextField
            {
                StringValue = _viewModel.CopyrightNotice,
                Editable = false,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.FadedTextColor,
                Font = NSFont.SystemFontOfSize(13f),
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            _copyrightLabel.SizeToFit();

            // A custom NSBox filled and outlined in the divider colour. Pinned to 1 point high and
            // stretched across the view, it draws as a full-width line.
            _divider = new NSBox
            {
                BoxType = NSBoxType.NSBoxCustom,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.LineBorder,
                FillColor = UIExtensions.DividerColor,
                BorderColor = UIExtensions.DividerColor,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // Only the close button is given an Identifier, so it can be located by that string.
            _closeButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_about_close,
                Identifier = "_closeButton"
            };

            // Labels and links are nested inside their containers, and every container is added to
            // this view, before any constraint is created.
            AddSubview(_logo);
            _versionView.AddSubview(_versionLabel);
            _versionView.AddSubview(_deviceSerialNumberLabel);
            AddSubview(_versionView);
            AddSubview(_sendLogsText);
            AddSubview(_sendLogsButton);
            AddSubview(_sendLogsSpinner);

            // Privacy notice is centred in the container. Terms of use ends 30 points left of its
            // leading edge (trailing equals privacy leading minus 30), and third-party licenses
            // starts 30 points right of its trailing edge. The outer two may not cross the
            // container's edges, which sit 20 points in from each side of this view, so the row
            // gets 464 of the 504 points. All three share the container's top, and the container
            // is exactly as tall as the privacy link.
            _centerLinksView.AddSubview(_termsOfUseLink);
            _centerLinksView.AddSubview(_privacyNoticeLink);
            _centerLinksView.AddSubview(_thirdPartyLicenesLink);
            AddSubview(_centerLinksView);

            AddSubview(_copyrightLabel);
            AddSubview(_divider);
            AddSubview(_closeButton);
        }

        private void CreateConstraints()
        {
            // Horizontally almost everything is centred on this 504 point wide view. The version
            // box is 454 wide, leaving 25 points on each side. Inside it the version label sits 10
            // below the top and the serial label 4 below that, and the box ends 10 below the
            // serial label, so its height is the two label heights plus 24. The send-logs text is
            // 380 wide. The spinner is 15 by 15, 10 points right of the button and centred on it
            // vertically. The divider spans the full width because its leading edge is 0 and it is
            // also centred.
            AddConstraints(new[]
            {
                // lhs: AboutView
                NSLayoutConstraint.Create(
                    this,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    504f),
                NSLayoutConstraint.Create(
                    this,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    410f),
  
                // lhs: _logo
                NSLayoutConstraint.Create(
                    _logo,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0f),

                NSLayoutConstraint.Create(
                    _logo,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Top,
                    1f,
                    20f),

                NSLayoutConstraint.Create(
                    _logo,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    96f),

                // lhs: _versionView
                NSLayoutConstraint.Create(
                    _versionView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _logo,
                    NSLayoutAttribute.Bottom,
                    1f,
                    14f),

                NSLayoutConstraint.Create(
                    _versionView,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal, 
                    this, 
                    NSLayoutAttribute.CenterX, 
                    1f, 
                    0f),

                NSLayoutConstraint.Create(
                    _versionView,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    454f),

                // lhs: _versionLabel
                NSLayoutConstraint.Create(
                    _versionLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _versionView,
                    NSLayoutAttribute.Top,
                    1f,
                    10f),

                NSLayoutConstraint.Create(
                    _versionLabel,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    _versionView,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0f),

                // lhs: _deviceSerialNumberLabel
                NSLayoutConstraint.Create(
                    _deviceSerialNumberLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _versionLabel,
                    NSLayoutAttribute.Bottom,
                    1f,
                    4f),

                NSLayoutConstraint.Create(
                    _deviceSerialNumberLabel,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    _versionView,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0f),

                NSLayoutConstraint.Create(
                    _versionView,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    _deviceSerialNumberLabel,
                    NSLayoutAttribute.Bottom,
                    1f,
                    10),

                // lhs: _sendLogsText
                NSLayoutConstraint.Create(
                    _sendLogsText,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _versionView,
                    NSLayoutAttribute.Bottom,
                    1f,
                    18f),

                NSLayoutConstraint.Create(
                    _sendLogsText,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0f),

                NSLayoutConstraint.Create(
                    _sendLogsText,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    40f),

                NSLayoutConstraint.Create(
                    _sendLogsText,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    380f),

                // lhs: _sendLogsButton
                NSLayoutConstraint.Create(
                    _sendLogsButton,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _sendLogsText,
                    NSLayoutAttribute.Bottom,
                    1f,
                    10f),

                NSLayoutConstraint.Create(
                    _sendLogsButton,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0f),

                // lhs: _sendLogsSpinner
                NSLayoutConstraint.Create(
                    _sendLogsSpinner,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _sendLogsButton,
                    NSLayoutAttribute.CenterY,
                    1f,
                    0f),

                NSLayoutConstraint.Create(
                    _sendLogsSpinner,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _sendLogsButton,
                    NSLayoutAttribute.Trailing,
                    1f,
                    10f),

                NSLayoutConstraint.Create(
                    _sendLogsSpinner,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    15f),

                NSLayoutConstraint.Create(
                    _sendLogsSpinner,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    15f),

                // lhs: _centerLinksView
                NSLayoutConstraint.Create(
                    _centerLinksView,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1f,
                    20f),

                NSLayoutConstraint.Create(
                    _centerLinksView,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0),

                NSLayoutConstraint.Create(
                    _centerLinksView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _sendLogsButton,
                    NSLayoutAttribute.Bottom,
                    1f,
                    28f),

                NSLayoutConstraint.Create(
                    _centerLinksView,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    _privacyNoticeLink,
                    NSLayoutAttribute.Height,
                    1f,
                    0),
                // middle horizontal alignment
                NSLayoutConstraint.Create(
                    _privacyNoticeLink,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    _centerLinksView,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0),

                NSLayoutConstraint.Create(
                    _privacyNoticeLink,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _centerLinksView,
                    NSLayoutAttribute.Top,
                    1f,
                    0),

                // left horizontal alignment
                NSLayoutConstraint.Create(
                    _termsOfUseLink,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.GreaterThanOrEqual,
                    _centerLinksView,
                    NSLayoutAttribute.Leading,
                    1f,
                    0),

                // left spacing
                NSLayoutConstraint.Create(
                    _termsOfUseLink,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    _privacyNoticeLink,
                    NSLayoutAttribute.Leading,
                    1f,
                    -30),

                NSLayoutConstraint.Create(
                    _termsOfUseLink,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _centerLinksView,
                    NSLayoutAttribute.Top,
                    1f,
                    0),

                // right horizontal alignment
                NSLayoutConstraint.Create(
                    _thirdPartyLicenesLink,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.LessThanOrEqual,
                    _centerLinksView,
                    NSLayoutAttribute.Trailing,
                    1f,
                    0),
                // right spacing
                NSLayoutConstraint.Create(
                    _thirdPartyLicenesLink,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _privacyNoticeLink,
                    NSLayoutAttribute.Trailing,
                    1f,
                    30),

                NSLayoutConstraint.Create(
                    _thirdPartyLicenesLink,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _centerLinksView,
                    NSLayoutAttribute.Top,
                    1f,
                    0),

                NSLayoutConstraint.Create(
                    _copyrightLabel,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _centerLinksView,
                    NSLayoutAttribute.Bottom,
                    1f,
                    18f),

                NSLayoutConstraint.Create(
                    _copyrightLabel,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    40f),

                NSLayoutConstraint.Create(
                    _copyrightLabel,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0),

                NSLayoutConstraint.Create(
                    _divider,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _copyrightLabel,
                    NSLayoutAttribute.Bottom,
                    1f,
                    6f),

                NSLayoutConstraint.Create(
                    _divider,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1f,
                    0),

                NSLayoutConstraint.Create(
                    _divider,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0),

                NSLayoutConstraint.Create(
                    _divider,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1f,
                    1),

                NSLayoutConstraint.Create(
                    _closeButton,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    _divider,
                    NSLayoutAttribute.Bottom,
                    1f,
                    20f),

                NSLayoutConstraint.Create(
                    _closeButton,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1f,
                    0f),
            });
        }

        /// <summary>
        /// The null argument is the sender parameter of the AppKit animation calls, which this view
        /// has no use for.
        /// </summary>
        public void ToggleSpinner(bool enable)
        {
            if (enable)
            {
                _sendLogsSpinner.StartAnimation(null);
            }
            else
            {
                _sendLogsSpinner.StopAnimation(null);
            }
        }

        /// <summary>
        /// Declared with new, so it runs only when called through an AboutView reference, as
        /// AboutViewController does through its typed View property. A call made through NSView or
        /// IDisposable reaches the base Dispose instead.
        /// </summary>
        public new void Dispose()
        {
            // The null-conditional calls allow a repeat call: after the first pass every field is
            // null, so these lines skip and only base.Dispose is reached.
            _logo?.Dispose();
            _versionLabel?.Dispose();
            _deviceSerialNumberLabel?.Dispose();
            _versionView?.Dispose();
            _sendLogsText?.Dispose();
            _sendLogsButton?.Dispose();
            _sendLogsSpinner?.Dispose();
            _termsOfUseLink?.Dispose();
            _privacyNoticeLink?.Dispose();
            _thirdPartyLicenesLink?.Dispose();
            _centerLinksView?.Dispose();
            _copyrightLabel?.Dispose();
            _divider?.Dispose();
            _closeButton?.Dispose();

            // Fields are cleared so the disposed native controls are no longer reachable through
            // this object.
            _logo = null;
            _versionLabel = null;
            _deviceSerialNumberLabel = null;
            _versionView = null;
            _sendLogsText = null;
            _sendLogsButton = null;
            _sendLogsSpinner = null;
            _termsOfUseLink = null;
            _privacyNoticeLink = null;
            _thirdPartyLicenesLink = null;
            _centerLinksView = null;
            _copyrightLabel = null;
            _divider = null;
            _closeButton = null;

            // Base disposal comes last, after the subviews it contains have been released.
            base.Dispose();
        }
    }
}

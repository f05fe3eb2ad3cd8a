/*
 * Builds the auto-connect prompt as a fixed 540 by 360 view laid out in code with Auto Layout. A
 * centred vertical stack holds the logo, a header that names the device from the view model, and
 * two body labels. A 50-point footer along the bottom holds a link-style button on the left and
 * Skip and Start buttons on the right. The constructor runs Initialize, which adds the stack, then
 * the footer, and only then the constraints, because the constraints refer to views that must
 * already be in the hierarchy. The view exposes the three buttons as observable streams and an
 * IsOneTimeBackup flag for its view controller to read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    public class AutoConnectView : NSView
    {
        /// <summary>
        /// Used only for DeviceName when the header text is built.
        /// </summary>
        private readonly AutoConnectWindowViewModel _viewModel;

        #region View Fields

        private NSStackView _viewContainer;
        private NSImageView _logo;
        private NSTextField _labelAutoConnectHeader;
        private NSTextField _labelAutoConnectBodyBackup;
        private NSTextField _labelAutoConnectBodyKeepPhotosSafe;
        private NSButton _checkboxOneTimeBackupSetting;
        private DriveButton _buttonDoNotAskAgain;
        private NSButton _buttonSkip;
        private NSButton _buttonStart;
        private NSView _viewFooter;

        #endregion

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "NSView inherited methods")]
        [NullGuard.ValidateNotNull]
        public AutoConnectView(
            AutoConnectWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            Initialize();
        }

        /// <summary>
        /// Set by the checkbox's Activated handler and read by the view controller when Start is
        /// pressed; false until that handler runs.
        /// </summary>
        public bool IsOneTimeBackup { get; private set; }

        /// <summary>
        /// Unit carries no data, so subscribers learn only that the button fired; the view
        /// controller reads any state it needs, such as IsOneTimeBackup, on its own.
        /// </summary>
        public IObservable<System.Reactive.Unit> ButtonStart => _buttonStart.AsObservable();

        public IObservable<System.Reactive.Unit> ButtonSkip => _buttonSkip.AsObservable();

        public IObservable<System.Reactive.Unit> ButtonDoNotAskAgain => _buttonDoNotAskAgain.AsObservable();

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Initialization methods")]
        private void Initialize()
        {
            // WindowTitleColor fills the body; AddFooterButtons gives the footer
            // WindowChromeColor, which sets the two areas apart.
            this.SetBackgroundColor(UIExtensions.WindowTitleColor);

            AddLogoAndDescriptions();

            AddFooterButtons();

            // Must come last: the constraints name the stack, the logo, the footer and its
            // buttons, which are created and added as subviews only by the two calls above.
            CreateConstraints();
        }

        private void AddLogoAndDescriptions()
        {
            // TranslatesAutoresizingMaskIntoConstraints is turned off on each view built here, so
            // only the constraints in CreateConstraints place them.
            _viewContainer = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 4.0f
            };

            _logo = new NSImageView()
            {
                Image = NSImage.ImageNamed("logo"),
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                ImageFrameStyle = NSImageFrameStyle.None,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // The localized format string receives DeviceName as its single argument. The labels
            // are not editable but are selectable, so the user can copy the text without changing
            // it. The two body labels below use the same settings at 15 points instead of 20.
            _labelAutoConnectHeader = new NSTextField()
            {
                StringValue = string.Format(Strings.clouddrive_desktop_autoconnectwindow_header, _viewModel.DeviceName),
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.NormalFontColor,
                Font = NSFont.SystemFontOfSize(20),
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _labelAutoConnectBodyBackup = new NSTextField()
            {
                StringValue = Strings.clouddrive_desktop_autoconnectwindow_bodybackup,
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.NormalFontColor,
                Font = NSFont.SystemFontOfSize(15),
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _labelAutoConnectBodyKeepPhotosSafe = new NSTextField()
            {
                StringValue = Strings.clouddrive_desktop_autoconnectwindow_bodysafephotos,
                Editable = false,
                Selectable = true,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                DrawsBackground = false,
                TextColor = UIExtensions.NormalFontColor,
                Font = NSFont.SystemFontOfSize(15),
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _checkboxOneTimeBackupSetting = new NSButton()
            {
                Title = Strings.clouddrive_desktop_autoconnectwindow_onetimebackup,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Font = NSFont.SystemFontOfSize(12),
                Identifier = nameof(_checkboxOneTimeBackupSetting)
            };
            // The Switch type draws this button as a checkbox.
            _checkboxOneTimeBackupSetting.SetButtonType(NSButtonType.Switch);
            _checkboxOneTimeBackupSetting.Activated += (sender, e) => { IsOneTimeBackup = _checkboxOneTimeBackupSetting.Enabled; };

            // All four views go in the Top gravity area in this order, with 4 points between each
            // pair except after the logo, where the next line sets 32.
            _viewContainer.SetViews(new NSView[] { _logo, _labelAutoConnectHeader, _labelAutoConnectBodyBackup, _labelAutoConnectBodyKeepPhotosSafe }, NSStackViewGravity.Top);
            _viewContainer.SetCustomSpacing(32, _logo);
            AddSubview(_viewContainer);
        }

        private void AddFooterButtons()
        {
            // A plain layer-backed view; its colour and the 50-point height set in
            // CreateConstraints make it a band across the bottom.
            _viewFooter = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };
            _viewFooter.SetBackgroundColor(UIExtensions.WindowChromeColor);

            // The hover colour equals the normal colour, so the link does not change colour under
            // the pointer.
            _buttonDoNotAskAgain = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_autoconnectwindow_dontaskagain);
            _buttonDoNotAskAgain.NormalTextColor = UIExtensions.TabButtonTextColor;
            _buttonDoNotAskAgain.HoverTextColor = UIExtensions.TabButtonTextColor;
            _buttonSkip = DriveButton.SecondaryButton(Strings.clouddrive_desktop_skip);
            _buttonStart = DriveButton.PrimaryButton(Strings.clouddrive_desktop_start);

            // The buttons are children of the footer, but several of their constraints are made
            // against this view; that works because the footer is itself a subview of this view.
            _viewFooter.AddSubview(_buttonDoNotAskAgain);
            _viewFooter.AddSubview(_buttonSkip);
            _viewFooter.AddSubview(_buttonStart);
            AddSubview(_viewFooter);
        }

        /// <summary>
        /// Horizontal positions: the don't-ask link starts 8 points in from the leading edge, Start
        /// ends 8 points in from the trailing edge, and Skip ends 16 points before Start begins, so
        /// the right-hand pair reads Skip then Start.
        /// </summary>
        private void CreateConstraints()
        {
            // All constraints are added to this view, the common ancestor of every view they
            // relate. Worked sizes: the view is fixed at 540 by 360, and the stack is as wide as
            // the view, centred horizontally, with its vertical centre offset 25 points from the
            // view's. The logo is fixed at 120 by 70. The footer spans the full width, is 50 high
            // and is pinned to the bottom, so each button's centre sits 25 points above the bottom
            // edge.
            AddConstraints(new[] {
                // Main view
                NSLayoutConstraint.Create(this,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1,
                    540),
                NSLayoutConstraint.Create(this,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1,
                    360),

                // Container view
                NSLayoutConstraint.Create(_viewContainer,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Width,
                    1,
                    0),
                NSLayoutConstraint.Create(_viewContainer,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1,
                    0),
                NSLayoutConstraint.Create(_viewContainer,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterY,
                    1,
                    -25),

                // Logo
                NSLayoutConstraint.Create(_logo,
                    NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1,
                    120),
                NSLayoutConstraint.Create(_logo,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1,
                    70),

                // Footer
                NSLayoutConstraint.Create(_viewFooter,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1,
                    50),
                NSLayoutConstraint.Create(_viewFooter,
                    NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.CenterX,
                    1,
                    0),
                NSLayoutConstraint.Create(_viewFooter,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1,
                    0),
                NSLayoutConstraint.Create(_viewFooter,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Trailing,
                    1,
                    0),
                NSLayoutConstraint.Create(_viewFooter,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Bottom,
                    1,
                    0),

                NSLayoutConstraint.Create(_buttonDoNotAskAgain,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1,
                    8),
                NSLayoutConstraint.Create(_buttonDoNotAskAgain,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _viewFooter,
                    NSLayoutAttribute.CenterY,
                    1,
                    0),

                NSLayoutConstraint.Create(_buttonStart,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Trailing,
                    1,
                    -8),
                NSLayoutConstraint.Create(_buttonStart,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _viewFooter,
                    NSLayoutAttribute.CenterY,
                    1,
                    0),
                NSLayoutConstraint.Create(_buttonSkip,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    _buttonStart,
                    NSLayoutAttribute.Leading,
                    1,
                    -16),
                NSLayoutConstraint.Create(_buttonSkip,
                    NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _viewFooter,
                    NSLayoutAttribute.CenterY,
                    1,
                    0) });
        }

        /// <summary>
        /// Disposes each subview and clears its field before the base Dispose; after the first call
        /// the fields are null, so a repeated call skips them. Because it is declared with new, it
        /// runs only when called through an AutoConnectView reference, as AutoConnectViewController
        /// does.
        /// </summary>
        public new void Dispose()
        {
            _logo?.Dispose();
            _labelAutoConnectHeader?.Dispose();
            _labelAutoConnectBodyBackup?.Dispose();
            _labelAutoConnectBodyKeepPhotosSafe?.Dispose();
            _checkboxOneTimeBackupSetting?.Dispose();
            _viewContainer?.Dispose();
            _buttonDoNotAskAgain?.Dispose();
            _buttonStart?.Dispose();
            _buttonSkip?.Dispose();
            _viewFooter?.Dispose();

            _logo = null;
            _labelAutoConnectHeader = null;
            _labelAutoConnectBodyBackup = null;
            _labelAutoConnectBodyKeepPhotosSafe = null;
            _checkboxOneTimeBackupSetting = null;
            _viewContainer = null;
            _buttonDoNotAskAgain = null;
            _buttonSkip = null;
            _buttonStart = null;
            _viewFooter = null;

            base.Dispose();
        }
    }
}

/*
 * Builds the General tab of a preferences window out of AppKit controls. The top account section
 * shows the signed-in name and identifier, with sign-out and manage-storage buttons, and a
 * separator divides it from a system-settings section of checkboxes with small explanatory
 * subtexts. Both constructors run Initialize, which first creates every control and adds it to the
 * tab item's View, then lays them out with Auto Layout constraints. Owners listen for clicks
 * through the Unit observables and read or write each checkbox's checked state through the bool
 * properties. The two account labels start empty and are filled through SetCustomerName and
 * SetCustomerIdentifier, and Dispose releases the seven buttons before the base item.
 */
using System;
using System.Reactive;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Controls;
using Foundation;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Reactive.Disposables;
using Splat;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// A view that contains the AppKit controls for General Preferences window tab.
    /// </summary>
    public class GeneralPreferencesTabView : NSTabViewItem
    {
        private NSTextField _signedInAsLabel;
        /// <summary>
        /// Starts empty and shows whatever SetCustomerName was last given, on the same line as the
        /// identifier text.
        /// </summary>
        private NSTextField _customerNameText;
        /// <summary>
        /// Starts empty and shows the value last given to SetCustomerIdentifier, wrapped in
        /// parentheses, placed just right of the name.
        /// </summary>
        private NSTextField _customerIdentifierText;
        private NSButton _signoutButton;
        private CustomCursorButton _manageStorageButton;
        private NSBox _divider;        
        private CloudDriveButton _startOnStartupCheck;
        private CloudDriveButton _includeHiddenFilesCheck;
        private NSTextField _systemSettingsLabel;
        private NSTextField _includeHiddenFilesSubText;
        private CloudDriveButton _enableAutoConnectCheck;
        private NSTextField _enableAutoConnectSubText;
        private CloudDriveButton _enableNotificationBadgingCheck;
        private CloudDriveButton _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck;
        private NSTextField _filterOutPotientialDuplicatesFromApplePhotosLibrarySubText;

        #region Constants
        
        /// <summary>
        /// Upper bound in points on the name label's width. Past it, the middle-truncating line
        /// break set in CreateAndAddViews shortens the name instead of pushing the identifier
        /// further right.
        /// </summary>
        private const float CustomerNameTextFieldMaxWidth = 300;
        /// <summary>
        /// Same 300-point cap, applied to the identifier text beside the name rather than to the
        /// name itself.
        /// </summary>
        private const float CustomerNameEmailFieldMaxWidth = 300;

        #endregion

        #region Observables

        /// <summary>
        /// Gets an observable that fires when the user clicks the 'Sign Out' button.
        /// </summary>
        public IObservable<Unit> SignoutButton
        {
            // The button must already exist, which both constructors ensure by running Initialize
            // before any caller can read this property.
            get { return _signoutButton.AsObservable(); }
        }

        /// <summary>
        /// Gets an observable that fires when the user clicks the 'Start on Startup' check box.
        /// </summary>
        public IObservable<Unit> StartOnStartupCheck
        {
            get { return _startOnStartupCheck.AsObservable(); }
        }
        
        /// <summary>
        /// Gets an observable that fires when the user clicks the 'Include Hidden Files' check box.
        /// </summary>
        public IObservable<Unit> IncludeHiddenFilesCheck
        {
            get { return _includeHiddenFilesCheck.AsObservable(); }
        }

        /// <summary>
        /// Fires for the borderless, underlined, link-styled storage button under the sign-out
        /// button.
        /// </summary>
        public IObservable<Unit> ManageStorageButton
        {
            get { return _manageStorageButton.AsObservable(); }
        }

        /// <summary>
        /// Reports clicks on the auto-connect checkbox; the property name differs from the field it
        /// reads.
        /// </summary>
        public IObservable<Unit> EnableExternalDriveCheck
        {
            get { return _enableAutoConnectCheck.AsObservable(); }
        }

        /// <summary>
        /// Reports clicks on the notification-badging checkbox, whose state is read through
        /// EnableNotificationBadging.
        /// </summary>
        public IObservable<Unit> EnableNotificationBadgingCheck
        {
            get { return _enableNotificationBadgingCheck.AsObservable(); }
        }

        /// <summary>
        /// Reports clicks on the duplicate-filtering checkbox, whose state is read through
        /// FilterOutPotientialDuplicatesFromApplePhotosLibrary.
        /// </summary>
        public IObservable<Unit> FilterOutPotientialDuplicatesFromApplePhotosLibraryCheck
        {
            get { return _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.AsObservable(); }
        }
        #endregion Observables

        /// <summary>
        /// Used when a native object already exists and is wrapped by its handle. It still builds
        /// all controls, so both creation paths end with the same layout.
        /// </summary>
        public GeneralPreferencesTabView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Used when the tab item is created from managed code; it runs the same setup as the
        /// handle constructor.
        /// </summary>
        public GeneralPreferencesTabView() 
        {
            Initialize();
        }

        #region Setup and Teardown
                
        /// <summary>
        /// The order is required. Every constraint made in CreateConstraints relates a control to
        /// View or to a sibling, and AppKit only accepts constraints between views that already
        /// share a common ancestor.
        /// </summary>
        private void Initialize()
        {
            CreateAndAddViews();
            CreateConstraints();
        }                
                
        /// <summary>
        /// Plain labels are NSTextFields made non-editable, non-selectable, unbezeled and without a
        /// background, so they draw as flat text. Controls that set
        /// TranslatesAutoresizingMaskIntoConstraints to false get their position only from the
        /// explicit constraints.
        /// </summary>
        private void CreateAndAddViews()
        {
            _signedInAsLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_signed_in_title,
                Font = NSFont.BoldSystemFontOfSize(13.0f),
                TextColor = UIExtensions.NormalFontColor,
                Alignment = NSTextAlignment.Left
            };
            
            _customerNameText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = string.Empty,
                Font = NSFont.SystemFontOfSize(13.0f),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left                
            };

            // Keeps the name on one line and elides the middle, so its start and end stay visible
            // once the 300-point width cap applies.
            _customerNameText.Cell.Wraps = false;
            _customerNameText.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            _customerIdentifierText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = string.Empty,
                Font = NSFont.SystemFontOfSize(13.0f),
                TextColor = UIExtensions.NormalNonTitleTextColor,                
                Alignment = NSTextAlignment.Left                
            };

            // Same single-line, middle-truncating behaviour as the name, for when the identifier
            // reaches its own 300-point cap.
            _customerIdentifierText.Cell.Wraps = false;
            _customerIdentifierText.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            // Standard rounded push button. Its placement under the name comes from
            // CreateConstraints, and its clicks are exposed through SignoutButton.
            _signoutButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_signout,
                Font = NSFont.SystemFontOfSize(12),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center
            };
            // MomentaryPushIn highlights only while pressed and keeps no on/off state, unlike the
            // checkboxes below.
            _signoutButton.SetButtonType(NSButtonType.MomentaryPushIn);

            // Drawn as a link: no border, a single underline, blue text in both the normal and
            // hover colours, and a pointing-hand cursor.
            _manageStorageButton = new CustomCursorButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_manageStorage,
                Font = NSFont.SystemFontOfSize(12),
                NormalColor = UIExtensions.CloudDriveBlue,
                HoverColor = UIExtensions.CloudDriveBlue,
                Cursor = NSCursor.PointingHandCursor,
                Alignment = NSTextAlignment.Center,
                Bordered = false,
                UnderlineStyle = NSUnderlineStyle.Single
            };
            _manageStorageButton.SetButtonType(NSButtonType.MomentaryPushIn);

            // Horizontal separator between the account and system-settings sections.
            // CreateConstraints sets it to 1 point high and insets it 21 points from both edges.
            _divider = new NSBox
            {
                BoxType = NSBoxType.NSBoxSeparator,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.BezelBorder,
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            _systemSettingsLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_system_settings,
                Font = NSFont.BoldSystemFontOfSize(13.0f),
                TextColor = UIExtensions.NormalFontColor,
                Alignment = NSTextAlignment.Left
            };

            // The checkbox title is an attributed string, so font and colour travel with the text
            // rather than being set on the button.
            _startOnStartupCheck = new CloudDriveButton
            {
                // Work around for MonoMac bug, setting it to a new attributed string copies the attributes and fonts
                AttributedTitle =
                    new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_auto_start_application)
                        .AddAttributes(new NSStringAttributes().Font(NSFont.SystemFontOfSize(13.0f))
                            .ForegroundColor(UIExtensions.NormalNonTitleTextColor))
            };
            // Switch makes this a checkbox whose State is what StartOnStartup reads and writes.
            _startOnStartupCheck.SetButtonType(NSButtonType.Switch);

            _includeHiddenFilesCheck = new CloudDriveButton
            {
                // Work around for MonoMac bug, setting it to a new attributed string copies the attributes and fonts
                AttributedTitle =
                    new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_includehiddenfiles)
                        .AddAttributes(new NSStringAttributes().Font(NSFont.SystemFontOfSize(13.0f))
                            .ForegroundColor(UIExtensions.NormalNonTitleTextColor))
            };


            // Smaller 11-point explanatory text under the hidden-files checkbox, indented 20
            // points from it by the constraints.
            _includeHiddenFilesSubText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_uploadhiddenfiles_tooltip,
                Font = NSFont.SystemFontOfSize(11),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };
            // The button type can be set here, after the subtext is built, because nothing reads
            // the checkbox's state before it is shown.
            _includeHiddenFilesCheck.SetButtonType(NSButtonType.Switch);
            // SizeToFit gives an initial frame, but the constraints then fix this subtext at 550
            // by 32 points.
            _includeHiddenFilesSubText.SizeToFit();

            _enableAutoConnectCheck = new CloudDriveButton
            {
                // Work around for MonoMac bug, setting it to a new attributed string copies the attributes and fonts
                AttributedTitle =
                    new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_backup_enable_autoconnect)
                        .AddAttributes(new NSStringAttributes().Font(NSFont.SystemFontOfSize(13.0f))
                            .ForegroundColor(UIExtensions.NormalNonTitleTextColor))
            };
            // Checkbox whose state backs EnableAutoConnect.
            _enableAutoConnectCheck.SetButtonType(NSButtonType.Switch);

            // Explanatory text for auto-connect. It gets the same 20-point indent and 550 by 32
            // size as the hidden-files subtext.
            _enableAutoConnectSubText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_autoconnect_tooltip,
                Font = NSFont.SystemFontOfSize(11),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };
            // The initial size from SizeToFit is overridden by the fixed width and height
            // constraints.
            _enableAutoConnectSubText.SizeToFit();

            _enableNotificationBadgingCheck = new CloudDriveButton
            {
                
                // Work around for MonoMac bug, setting it to a new attributed string copies the attributes and fonts
                AttributedTitle = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_enablenotificationbadges)
                    .AddAttributes(new NSStringAttributes()
                        .Font(NSFont.SystemFontOfSize(13.0f))
                        .ForegroundColor(UIExtensions.NormalNonTitleTextColor))
            };
            // Checkbox whose state backs EnableNotificationBadging. It has no subtext, so the next
            // checkbox sits 4 points under it.
            _enableNotificationBadgingCheck.SetButtonType(NSButtonType.Switch);

            // Unlike the other checkbox titles, this attribute set adds a middle-truncating
            // paragraph style. It pairs with the trailing constraint that keeps the checkbox 20
            // points inside View, so a long title is shortened in the middle instead of running
            // off the tab.
            var nonTitleTextColor = new NSStringAttributes()
                .Font(NSFont.SystemFontOfSize(13.0f))
                .ParagraphStyle(new NSMutableParagraphStyle {LineBreakMode = NSLineBreakMode.TruncatingMiddle})
                .ForegroundColor(UIExtensions.NormalNonTitleTextColor);

            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck = new CloudDriveButton
            {
                AttributedTitle = new NSMutableAttributedString(Strings.clouddrive_desktop_preferences_filter_potentialduplicates_title).AddAttributes(nonTitleTextColor)
            };
            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.SetButtonType(NSButtonType.Switch);
            // Repeats the full title as a tooltip, so the text can still be read when the
            // middle-truncated title is cut short.
            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.ToolTip =
                Strings.clouddrive_desktop_preferences_filter_potentialduplicates_title;

            // Longer description under the duplicate-filtering checkbox, in the same 11-point
            // style as the other subtexts.
            _filterOutPotientialDuplicatesFromApplePhotosLibrarySubText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_filter_potentialduplicates_description,
                Font = NSFont.SystemFontOfSize(11),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };
            // Its width is pinned to 550 points, but unlike the other two subtexts no height
            // constraint is added for it.
            _filterOutPotientialDuplicatesFromApplePhotosLibrarySubText.SizeToFit();

            // Sets the text shown on this item's tab in the tab view.
            Label = Strings.clouddrive_desktop_preferences_general_title;

            // Subviews are added in top-to-bottom visual order. All of them must be in View before
            // CreateConstraints runs.
            View.AddSubview(_signedInAsLabel);
            View.AddSubview(_customerNameText);
            View.AddSubview(_customerIdentifierText);
            View.AddSubview(_signoutButton);
            View.AddSubview(_manageStorageButton);
            View.AddSubview(_divider);
            View.AddSubview(_systemSettingsLabel);
            View.AddSubview(_startOnStartupCheck);
            View.AddSubview(_includeHiddenFilesCheck);
            View.AddSubview(_includeHiddenFilesSubText);
            View.AddSubview(_enableAutoConnectCheck);
            View.AddSubview(_enableAutoConnectSubText);
            View.AddSubview(_enableNotificationBadgingCheck);
            View.AddSubview(_filterOutPotientialDuplicatesFromApplePhotosLibraryCheck);
            View.AddSubview(_filterOutPotientialDuplicatesFromApplePhotosLibrarySubText);
        }

        /// <summary>
        /// Lays out one vertical chain. Each control's top is tied to the bottom of the control
        /// above it, starting 21 points below View's top. Section labels and the divider sit 21
        /// points from View's leading edge, and the other controls line up with the label above
        /// them.
        /// </summary>
        private void CreateConstraints()
        {
            // macOS 10.14 adjusted the layout of NSButton slightly, adding 10pts to the default layout (when height is 18)
            var offset = Locator.Current.GetService<IEnvironment>().OSVersion >= new Version("10.14.0") ? 10f : 0;

            // All constraints go on View, the common ancestor. Gaps are 11 points inside the
            // account section and 25 points around the divider. Checkboxes sit 4 points below the
            // preceding subtext or checkbox, and each subtext sits right under its checkbox,
            // indented 20 points, 550 points wide. The identifier is vertically centred on the
            // name, 8 points past its trailing edge.
            View.AddConstraints(new[] {
                // Signed in as
                NSLayoutConstraint.Create(_signedInAsLabel, NSLayoutAttribute.Top,   NSLayoutRelation.Equal, View, NSLayoutAttribute.Top,   1.0f, 21.0f),
                NSLayoutConstraint.Create(_signedInAsLabel, NSLayoutAttribute.Leading,  NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading,  1.0f, 21.0f),

                // Name
                NSLayoutConstraint.Create(_customerNameText, NSLayoutAttribute.Top,   NSLayoutRelation.Equal, _signedInAsLabel, NSLayoutAttribute.Bottom, 1.0f, 11.0f),
                NSLayoutConstraint.Create(_customerNameText, NSLayoutAttribute.Leading,  NSLayoutRelation.Equal, _signedInAsLabel, NSLayoutAttribute.Leading,   1.0f, 0.0f),
                NSLayoutConstraint.Create(_customerNameText, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1.0f, CustomerNameTextFieldMaxWidth),

                NSLayoutConstraint.Create(_customerIdentifierText, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.CenterY, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_customerIdentifierText, NSLayoutAttribute.Leading,     NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.Trailing,    1.0f, 8.0f),
                NSLayoutConstraint.Create(_customerIdentifierText, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1.0f, CustomerNameEmailFieldMaxWidth),

                // Signout Button
                NSLayoutConstraint.Create(_signoutButton, NSLayoutAttribute.Top,   NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.Bottom, 1.0f, 11.0f),
                NSLayoutConstraint.Create(_signoutButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.Leading,  1.0f, 0.0f),

                // Manage storage button
                NSLayoutConstraint.Create(_manageStorageButton, NSLayoutAttribute.Top,   NSLayoutRelation.Equal, _signoutButton, NSLayoutAttribute.Bottom, 1.0f, 11.0f),
                NSLayoutConstraint.Create(_manageStorageButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _customerNameText, NSLayoutAttribute.Leading,  1.0f, 0.0f),

                // Divider
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Top,   NSLayoutRelation.Equal, _manageStorageButton, NSLayoutAttribute.Bottom, 1.0f, 25.0f),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Leading,  NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading,  1.0f, 21.0f),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1.0f, -21.0f),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 1.0f),

                // System Settings label
                NSLayoutConstraint.Create(_systemSettingsLabel, NSLayoutAttribute.Top,  NSLayoutRelation.Equal, _divider, NSLayoutAttribute.Bottom, 1.0f, 25.0f),
                NSLayoutConstraint.Create(_systemSettingsLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1.0f, 21.0f),

                // Start on Startup checkbox
                NSLayoutConstraint.Create(_startOnStartupCheck, NSLayoutAttribute.Top,  NSLayoutRelation.Equal, _systemSettingsLabel, NSLayoutAttribute.Bottom, 1.0f, 8.0f),
                NSLayoutConstraint.Create(_startOnStartupCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _systemSettingsLabel, NSLayoutAttribute.Leading,   1.0f, 0.0f),

                // Include hidden files checkbox
                NSLayoutConstraint.Create(_includeHiddenFilesCheck, NSLayoutAttribute.Top,  NSLayoutRelation.Equal, _startOnStartupCheck, NSLayoutAttribute.Bottom, 1.0f, offset),
                NSLayoutConstraint.Create(_includeHiddenFilesCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _startOnStartupCheck, NSLayoutAttribute.Leading,   1.0f, 0.0f),

                // Include hidden files subtext
                NSLayoutConstraint.Create(_includeHiddenFilesSubText, NSLayoutAttribute.Top,    NSLayoutRelation.Equal,        _includeHiddenFilesCheck, NSLayoutAttribute.Bottom, 1.0f,  0f),
                NSLayoutConstraint.Create(_includeHiddenFilesSubText, NSLayoutAttribute.Leading,   NSLayoutRelation.Equal,        _includeHiddenFilesCheck, NSLayoutAttribute.Leading,   1.0f, 20f),
                NSLayoutConstraint.Create(_includeHiddenFilesSubText, NSLayoutAttribute.Width,  NSLayoutRelation.Equal, null,                    NSLayoutAttribute.NoAttribute, 1.0f, 550.0f),
                NSLayoutConstraint.Create(_includeHiddenFilesSubText, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null,                    NSLayoutAttribute.NoAttribute, 1.0f,  32.0f),

                // Enable Auto Connect checkbox
                NSLayoutConstraint.Create(_enableAutoConnectCheck, NSLayoutAttribute.Top,  NSLayoutRelation.Equal, _includeHiddenFilesSubText, NSLayoutAttribute.Bottom, 1.0f,  4f),
                NSLayoutConstraint.Create(_enableAutoConnectCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _systemSettingsLabel,        NSLayoutAttribute.Leading,   1.0f, 0.0f),

                // Enable AutoConnect subtext
                NSLayoutConstraint.Create(_enableAutoConnectSubText, NSLayoutAttribute.Top,    NSLayoutRelation.Equal,        _enableAutoConnectCheck, NSLayoutAttribute.Bottom, 1.0f,  0f),
                NSLayoutConstraint.Create(_enableAutoConnectSubText, NSLayoutAttribute.Leading,   NSLayoutRelation.Equal,        _enableAutoConnectCheck, NSLayoutAttribute.Leading,   1.0f, 20f),
                NSLayoutConstraint.Create(_enableAutoConnectSubText, NSLayoutAttribute.Width,  NSLayoutRelation.Equal, null,                    NSLayoutAttribute.NoAttribute, 1.0f, 550.0f),
                NSLayoutConstraint.Create(_enableAutoConnectSubText, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null,                    NSLayoutAttribute.NoAttribute, 1.0f,  32.0f),

                // Enable Notifcation Badges checkbox
                NSLayoutConstraint.Create(_enableNotificationBadgingCheck, NSLayoutAttribute.Top,  NSLayoutRelation.Equal, _enableAutoConnectSubText, NSLayoutAttribute.Bottom, 1.0f,  4f),
                NSLayoutConstraint.Create(_enableNotificationBadgingCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _systemSettingsLabel,        NSLayoutAttribute.Leading,   1.0f, 0.0f),

                // Filter out potential duplicates from Apple Photos Library checkbox
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Top,  NSLayoutRelation.Equal, _enableNotificationBadgingCheck, NSLayoutAttribute.Bottom, 1.0f,  4f),
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _systemSettingsLabel,                  NSLayoutAttribute.Leading,   1.0f, 0.0f),
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, View,                               NSLayoutAttribute.Trailing,   1.0f, -20.0f),

                // Filter out potential duplicates from Apple Photos Library subtext
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibrarySubText, NSLayoutAttribute.Top,    NSLayoutRelation.Equal,        _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Bottom, 1.0f,  0f),
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibrarySubText, NSLayoutAttribute.Leading,   NSLayoutRelation.Equal,        _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck, NSLayoutAttribute.Leading,   1.0f, 20f),
                NSLayoutConstraint.Create(_filterOutPotientialDuplicatesFromApplePhotosLibrarySubText, NSLayoutAttribute.Width,  NSLayoutRelation.Equal, null,                                                     NSLayoutAttribute.NoAttribute, 1.0f, 550.0f)
            });
        }

        #endregion Setup and Teardown
        #region Properties

        /// <summary>
        /// Gets a value indicating whether to start the application on OS startup.
        /// </summary>
        /// <value><c>true</c> to start the application on OS startup; otherwise, <c>false</c>.</value>
        public bool StartOnStartup
        {
            // Only NSCellStateValue.On counts as true, so Off or a mixed state both read as false.
            // The setter only ever writes On or Off.
            get { return this._startOnStartupCheck.State == NSCellStateValue.On; }
            set { this._startOnStartupCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        /// <summary>
        /// Gets a value indicating whether on Include Hidden Files.
        /// </summary>
        /// <value><c>true</c> to Include Hidden Files, <c>false</c> otherwise.</value>
        public bool IncludeHiddenFiles
        {
            // Mirrors the hidden-files checkbox in the same way: true only when its state is On.
            get { return this._includeHiddenFilesCheck.State == NSCellStateValue.On; }
            set { this._includeHiddenFilesCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }
        

        /// <summary>
        /// Gets a value indicating whether to automatically open external drives.
        /// </summary>
        public bool EnableAutoConnect
        {
            // Reads and writes the checkbox whose clicks are reported by EnableExternalDriveCheck.
            get { return this._enableAutoConnectCheck.State == NSCellStateValue.On; }
            set { this._enableAutoConnectCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        public bool EnableNotificationBadging
        {
            // Same On/Off mapping as the other checkbox properties, applied to the badging
            // checkbox.
            get { return this._enableNotificationBadgingCheck.State == NSCellStateValue.On; }
            set { this._enableNotificationBadgingCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        /// <summary>
        /// Gets a value indicating whether to filter out potential duplicates from your Photos app library.
        /// </summary>
        public bool FilterOutPotientialDuplicatesFromApplePhotosLibrary
        {
            // Reads and writes the checkbox with the middle-truncated title. Only the On state
            // reads as true.
            get { return _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.State == NSCellStateValue.On; }
            set { _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }
        #endregion Properties

        /// <summary>
        /// Sets the name of the customer.
        /// </summary>
        /// <param name="customerName">The name of the customer.</param>
        public void SetCustomerName(string customerName)
        {
            // A null name throws ArgumentNullException. An empty string is accepted and leaves the
            // label blank.
            if (customerName == null)
            {
                throw new ArgumentNullException("customerName", "[NullGuard] customerName is null.");
            }

            // The name is shown as given on one line, with the middle elided once it passes 300
            // points.
            _customerNameText.StringValue = customerName ?? string.Empty;
        }

        /// <summary>
        /// Sets the sub text associated with customer name, such as email
        /// </summary>
        /// <param name="customerId">Subtext of customer name</param>
        public void SetCustomerIdentifier(string customerId)
        {
            // A null identifier throws ArgumentNullException before the label is touched.
            if (customerId == null)
            {
                throw new ArgumentNullException("customerId", "[NullGuard] customerId is null.");
            }
            // The value is wrapped in parentheses, so "abc" displays as "(abc)" and an empty
            // string displays as "()".
            _customerIdentifierText.StringValue = $"({customerId})";
        }

        /// <summary>
        /// Declared with new, so it hides the base method. It runs only when called through a
        /// GeneralPreferencesTabView reference; a call through an NSTabViewItem or IDisposable
        /// reference goes straight to the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            _startOnStartupCheck.Dispose();
            _includeHiddenFilesCheck.Dispose();
            _enableAutoConnectCheck.Dispose();
            _signoutButton.Dispose();
            _manageStorageButton.Dispose();
            _enableNotificationBadgingCheck.Dispose();
            _filterOutPotientialDuplicatesFromApplePhotosLibraryCheck.Dispose();
            
            // The base item is disposed last, after the seven buttons have been released.
            base.Dispose();
        }
    }
}

/*
 * Builds the Proxy tab of the preferences window. It shows three radio buttons for no proxy,
 * manual and auto-detect, each with a wrapping grey description. Below the manual option sits a
 * row holding a server label, an address field, a separator label and a port field. Setup creates
 * and adds every view before any constraint is made, because the constraints tie the views to one
 * another. Clicks are exposed as observables, the two fields are handed out directly, and three
 * boolean properties read and set each radio button's on or off state.
 */
using System;
using System.Reactive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using AppKit;
using Foundation;
using NullGuard;
using ObjCRuntime;
using UIExtensions = Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    public class ProxyPreferencesTabView : NSTabViewItem
    {
        #region Fields

        /// <summary>
        /// Radio buttons whose clicks feed the three observables and whose states the three Check
        /// properties map to booleans.
        /// </summary>
        private NSButton _noProxyRadioButton;
        private NSButton _autoDetectRadioButton;
        private NSButton _manualRadioButton;
        private NSTextField _noProxyDescription;
        private NSTextField _autoDetectDescription;
        private NSTextField _manualDescription;
        private NSTextField _proxyServerLabel;
        /// <summary>
        /// Address and port fields are created neither editable nor selectable; callers reach them
        /// through the two field properties.
        /// </summary>
        private NSTextField _proxyServerAddressInputField;
        /// <summary>
        /// Sits between the address and port fields and shows the port label string.
        /// </summary>
        private NSTextField _proxyServerAddressSeperator;
        private NSTextField _proxyServerPortInputField;
        #endregion

        #region Properties

        /// <summary>
        /// Each read calls AsObservable on the button, which exists once either constructor has
        /// run.
        /// </summary>
        public IObservable<Unit> NoProxyRadioButton => _noProxyRadioButton.AsObservable();

        public IObservable<Unit> AutoDetectRadioButton => _autoDetectRadioButton.AsObservable();

        public IObservable<Unit> ManualRadioButton => _manualRadioButton.AsObservable();

        /// <summary>
        /// Returns the field itself rather than its text, so a caller can read or change its value
        /// and settings directly.
        /// </summary>
        public NSTextField ProxyServerAddressInputField => _proxyServerAddressInputField;

        public NSTextField ProxyServerPortInputField => _proxyServerPortInputField;
        #endregion

        #region Constructors

        /// <summary>
        /// Both constructors run Initialize, so an instance created from a native handle gets the
        /// same views and constraints as one created in code.
        /// </summary>
        public ProxyPreferencesTabView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        public ProxyPreferencesTabView()
        {
            Initialize();
        }

        private void Initialize()
        {
            CreateAndAddViews();
            // Has to come after CreateAndAddViews, because the constraints refer to the subviews
            // and are added to View, which must contain them.
            CreateConstraints();
        }
        #endregion

        /// <summary>
        /// Exported to Objective-C as setProxyType: taking one argument. AllowNull stops NullGuard
        /// from adding its own check, so the explicit test is what throws ArgumentNullException for
        /// a null sender; otherwise the method does nothing.
        /// </summary>
        [Export("setProxyType:")]
        public void SetProxyType([AllowNull]NSObject sender)
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
        }

        private void CreateAndAddViews()
        {
            _noProxyRadioButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_proxy_noproxy,
                Action = new Selector("setProxyType")
            };
            // Switches the button to radio style, so clicking it sets its State to On.
            _noProxyRadioButton.SetButtonType(NSButtonType.Radio);

            _noProxyDescription = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_proxy_noproxy_description,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(12.0f),
                TextColor = UIExtensions.FadedTextColor,
                Alignment = NSTextAlignment.Left
            };
            // Word wrapping plus multi-line mode let the description flow onto several lines. Its
            // width comes from the left and right constraints rather than from its text.
            _noProxyDescription.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            _noProxyDescription.Cell.UsesSingleLineMode = false;

            _autoDetectRadioButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_proxy_autodetect,
                Action = new Selector("setProxyType")
            };
            _autoDetectRadioButton.SetButtonType(NSButtonType.Radio);

            _autoDetectDescription = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_proxy_autodetect_description,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(12.0f),
                TextColor = UIExtensions.FadedTextColor,
                Alignment = NSTextAlignment.Left
            };
            _autoDetectDescription.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            _autoDetectDescription.Cell.UsesSingleLineMode = false;

            _manualRadioButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_proxy_manual,
                Action = new Selector("setProxyType")
            };
            _manualRadioButton.SetButtonType(NSButtonType.Radio);

            _manualDescription = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_proxy_manual_description,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(12.0f),
                TextColor = UIExtensions.FadedTextColor,
                Alignment = NSTextAlignment.Left
            };
            _manualDescription.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            _manualDescription.Cell.UsesSingleLineMode = false;

            // Uses the same 13-point size and colour as the separator, so the server row reads as
            // one line of text.
            _proxyServerLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_proxy_serverlabel,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13.0f),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            // Drawn with a white background and right-aligned text but neither editable nor
            // selectable, so it shows whatever value is set on it from code.
            _proxyServerAddressInputField = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = true,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13.0f),
                TextColor = UIExtensions.NonSelectableTextColor,
                BackgroundColor = NSColor.White,
                Alignment = NSTextAlignment.Right
            };

            _proxyServerAddressSeperator = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_preferences_proxy_portlabel,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13.0f),
                TextColor = UIExtensions.NormalNonTitleTextColor,
                Alignment = NSTextAlignment.Left
            };

            // Styled like the address field but constrained to a fixed 60-point width.
            _proxyServerPortInputField = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = true,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13.0f),
                TextColor = UIExtensions.NonSelectableTextColor,
                BackgroundColor = NSColor.White,
                Alignment = NSTextAlignment.Right
            };

            Label = Strings.clouddrive_desktop_preferences_proxy_title;

            // Subview order only decides drawing order; the on-screen arrangement comes entirely
            // from CreateConstraints.
            View.AddSubview(_noProxyRadioButton);
            View.AddSubview(_autoDetectRadioButton);
            View.AddSubview(_manualRadioButton);
            View.AddSubview(_noProxyDescription);
            View.AddSubview(_autoDetectDescription);
            View.AddSubview(_manualDescription);
            View.AddSubview(_proxyServerLabel);
            View.AddSubview(_proxyServerAddressInputField);
            View.AddSubview(_proxyServerAddressSeperator);
            View.AddSubview(_proxyServerPortInputField);
        }

        /// <summary>
        /// Lays the tab out top to bottom as no proxy, then manual with its server row, then
        /// auto-detect, which differs from the order in which the views are created and added.
        /// </summary>
        private void CreateConstraints()
        {
            // The no-proxy button sits 50 points in from the left and top. Every description
            // starts 24 points to its right, so at x = 74, and ends 50 points short of the right
            // edge. The server row sits 10 points under the manual description at x = 74: label,
            // 10 points, the 240-point address field, 10 points, the separator, 10 points, then
            // the 60-point port field, all sharing the label's top. Each radio button sits 30
            // points under the element above it, and each description sits 6 points under its
            // button.
            View.AddConstraints(new[]
            {
                // No proxy options
                NSLayoutConstraint.Create(_noProxyRadioButton, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Left,
                    1, 50),
                NSLayoutConstraint.Create(_noProxyRadioButton, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Top,
                    1, 50),
                NSLayoutConstraint.Create(_noProxyDescription, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _noProxyRadioButton, NSLayoutAttribute.Left,
                    1, 24),
                NSLayoutConstraint.Create(_noProxyDescription, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _noProxyRadioButton, NSLayoutAttribute.Bottom,
                    1, 6),
                NSLayoutConstraint.Create(_noProxyDescription, NSLayoutAttribute.Right,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Right,
                    1, -50),

                // Manual proxy options
                NSLayoutConstraint.Create(_manualRadioButton, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _noProxyRadioButton, NSLayoutAttribute.Left,
                    1, 0),
                NSLayoutConstraint.Create(_manualRadioButton, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _noProxyDescription, NSLayoutAttribute.Bottom,
                    1, 30),
                NSLayoutConstraint.Create(_manualDescription, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _noProxyDescription, NSLayoutAttribute.Left,
                    1, 0),
                NSLayoutConstraint.Create(_manualDescription, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _manualRadioButton, NSLayoutAttribute.Bottom,
                    1, 6),
                NSLayoutConstraint.Create(_manualDescription, NSLayoutAttribute.Right,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Right,
                    1, -50),
                NSLayoutConstraint.Create(_proxyServerLabel, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _manualDescription, NSLayoutAttribute.Bottom,
                    1, 10),
                NSLayoutConstraint.Create(_proxyServerLabel, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _noProxyDescription, NSLayoutAttribute.Left,
                    1, 0),
                NSLayoutConstraint.Create(_proxyServerAddressInputField, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _proxyServerLabel, NSLayoutAttribute.Right,
                    1, 10),
                NSLayoutConstraint.Create(_proxyServerAddressInputField, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _proxyServerLabel, NSLayoutAttribute.Top,
                    1, 0),
                NSLayoutConstraint.Create(_proxyServerAddressInputField, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    1, 240),
                NSLayoutConstraint.Create(_proxyServerAddressSeperator, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _proxyServerAddressInputField, NSLayoutAttribute.Right,
                    1, 10),
                NSLayoutConstraint.Create(_proxyServerAddressSeperator, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _proxyServerAddressInputField, NSLayoutAttribute.Top,
                    1, 0),
                NSLayoutConstraint.Create(_proxyServerPortInputField, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _proxyServerAddressSeperator, NSLayoutAttribute.Right,
                    1, 10),
                NSLayoutConstraint.Create(_proxyServerPortInputField, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _proxyServerAddressSeperator, NSLayoutAttribute.Top,
                    1, 0),
                NSLayoutConstraint.Create(_proxyServerPortInputField, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                    1, 60),

                // Auto Detect proxy options
                NSLayoutConstraint.Create(_autoDetectRadioButton, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _noProxyRadioButton, NSLayoutAttribute.Left,
                    1, 0),
                NSLayoutConstraint.Create(_autoDetectRadioButton, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _proxyServerLabel, NSLayoutAttribute.Bottom,
                    1, 30),
                NSLayoutConstraint.Create(_autoDetectDescription, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _noProxyDescription, NSLayoutAttribute.Left,
                    1, 0),
                NSLayoutConstraint.Create(_autoDetectDescription, NSLayoutAttribute.Right,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Right,
                    1, -50),
                NSLayoutConstraint.Create(_autoDetectDescription, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _autoDetectRadioButton, NSLayoutAttribute.Bottom,
                    1, 6),
            });
        }

        /// <summary>
        /// Declared new, so it runs only when called through a ProxyPreferencesTabView reference.
        /// It disposes the radio buttons and the server-row views before disposing the base tab
        /// item.
        /// </summary>
        public new void Dispose()
        {
            _noProxyRadioButton.Dispose();
            _autoDetectRadioButton.Dispose();
            _manualRadioButton.Dispose();
            _proxyServerLabel.Dispose();
            _proxyServerAddressInputField.Dispose();
            _proxyServerAddressSeperator.Dispose();
            _proxyServerPortInputField.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Each Check property maps the button's State to a bool: On reads as true and any other
        /// state reads as false. Setting writes On or Off.
        /// </summary>
        public bool AutoDetectProxyCheck
        {
            get { return _autoDetectRadioButton.State == NSCellStateValue.On; }
            // The setter changes only this button's State; the class itself has no code that
            // clears the other two buttons.
            set { _autoDetectRadioButton.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        public bool NoProxyCheck
        {
            get { return _noProxyRadioButton.State == NSCellStateValue.On; }
            set { _noProxyRadioButton.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }

        public bool ManualProxyCheck
        {
            get { return _manualRadioButton.State == NSCellStateValue.On; }
            set { _manualRadioButton.State = value ? NSCellStateValue.On : NSCellStateValue.Off; }
        }
    }
}

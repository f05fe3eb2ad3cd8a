/*
 * Builds the content view of a preferences window: a layer-backed view holding a tab view above a
 * row of OK and Cancel buttons. Both constructors run Initialize, which creates and adds the three
 * controls and then adds Auto Layout constraints for the two buttons only. The tab view keeps a
 * fixed frame. Callers get the controls through the read-only properties.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    public class PreferencesView : NSView
    {
        NSTabView _tabControl;
        CloudDriveButton _okButton;
        CloudDriveButton _cancelButton;

        public NSTabView TabControl => _tabControl;

        public NSButton OkButton => _okButton;

        public NSButton CancelButton => _cancelButton;

        public PreferencesView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        public PreferencesView()
        {
            Initialize();
        }

        /// <summary>
        /// Turns on layer backing so the view and its subviews draw into one layer. The views must
        /// be built before the constraints, because the constraints reference the button fields and
        /// need the buttons already inside this view.
        /// </summary>
        void Initialize()
        {
            WantsLayer = true;
            CanDrawSubviewsIntoLayer = true;
            
            CreateAndAddViews();
            CreateConstraints();
        }

        private void CreateAndAddViews()
        {
            // A key equivalent of carriage return lets the Return key press OK.
            _okButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_preferences_okButton,
                KeyEquivalent = "\r"
            };
            _cancelButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_cancel
            };
            // The tab view is placed by a fixed frame, with origin 20,60 and size 660x500 in this
            // view's coordinates, not by the constraints below.
            _tabControl = new NSTabView(new CGRect(20, 60, 660, 500));

            AddSubview(_okButton);
            AddSubview(_cancelButton);
            AddSubview(_tabControl);
        }

        /// <summary>
        /// The three controls are released only when disposing is true. The fields are nulled in
        /// both cases, so later property reads return null. The base view is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tabControl?.Dispose();
                _okButton?.Dispose();
                _cancelButton?.Dispose();
            }
            _tabControl = null;
            _okButton = null;
            _cancelButton = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// OK is pinned 20 points in from the bottom and trailing edges. Cancel is centred on the
        /// same line, with its trailing edge 10 points left of OK's leading edge. Both buttons are
        /// at least 70 points wide and can grow for longer localized titles.
        /// </summary>
        private void CreateConstraints()
        {
            AddConstraints(
                // ok button
                NSLayoutConstraint.Create(_okButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.Bottom, 1, -20),
                NSLayoutConstraint.Create(_okButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    this, NSLayoutAttribute.Trailing, 1, -20),
                NSLayoutConstraint.Create(_okButton, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual,
                    null, NSLayoutAttribute.NoAttribute, 1.0f, 70.0f),
                
                // cancel button
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                    _okButton, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    _okButton, NSLayoutAttribute.Leading, 1, -10),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Width, NSLayoutRelation.GreaterThanOrEqual,
                    null, NSLayoutAttribute.NoAttribute, 1.0f, 70.0f));
        }
    }
}

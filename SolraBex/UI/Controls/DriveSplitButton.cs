/*
 * Combines two DriveButton subviews into a split button: a primary button whose clicks come out
 * through Activated, and a disclosure button 2 points to its right that pops up this view's Menu.
 * InitializeSubViews builds the layout entirely from constraints. WireEvents then subscribes to
 * the disclosure button, so the subviews must exist first. Most style setters are write-only and
 * copy the value onto both buttons by reflection, while Title reaches only the primary button and
 * DisclosureButtonImage only the disclosure one. Dispose releases the subscription and both
 * buttons.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Controls
{
    public class DriveSplitButton : NSView
    {
        CompositeDisposable _scope;
        DriveButton _primaryButton;
        DriveButton _disclosureButton;

        public DriveSplitButton()
        {
            // Lets a parent place this view with constraints instead of its frame.
            TranslatesAutoresizingMaskIntoConstraints = false;
            InitializeSubViews();
            WireEvents();
        }

        void InitializeSubViews()
        {
            _primaryButton = new DriveButton();
            // An empty title and small paddings keep the disclosure button down to little more
            // than its image.
            _disclosureButton = new DriveButton {Title = string.Empty, ImagePadding = 0, HorizontalPadding = 3, VerticalPadding = 0};

            AddSubview(_primaryButton);
            AddSubview(_disclosureButton);

            // The primary button takes the container's top, bottom and leading edge, and the
            // disclosure button matches its top and bottom and ends at the container's trailing
            // edge. No widths are set, so the split between the two is left to the buttons
            // themselves.
            AddConstraints(
                NSLayoutConstraint.Create(_primaryButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_primaryButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_primaryButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),

                NSLayoutConstraint.Create(_disclosureButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _primaryButton, NSLayoutAttribute.Trailing, 1, 2),
                NSLayoutConstraint.Create(_disclosureButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _primaryButton, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_disclosureButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _primaryButton, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_disclosureButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0)
                );
        }

        void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Disclosure clicks are handled on the main thread, and _scope holds the subscription
            // until Dispose.
            _disclosureButton.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(OpenMenu)
                .WithScope(_scope);
        }

        void SetPropertyValue(string propertyName, object value)
        {
            // The property is looked up by name on DriveButton, so each forwarded name must exist
            // there as a public settable property; otherwise propInfo is null and SetValue throws.
            var propInfo = typeof(DriveButton).GetProperty(propertyName);

            propInfo.SetValue(_primaryButton, value);
            propInfo.SetValue(_disclosureButton, value);
        }

        public string Title
        {
            set { _primaryButton.Title = value; }
        }

        public NSColor NormalTextColor
        {
            set => SetPropertyValue(nameof(NormalTextColor), value);
        }

        public NSColor ActiveTextColor
        {
            set => SetPropertyValue(nameof(ActiveTextColor), value);
        }

        public NSColor NormalBackgroundColor
        {
            set => SetPropertyValue(nameof(NormalBackgroundColor), value);
        }

        public NSColor HoverTextColor
        {
            set => SetPropertyValue(nameof(HoverTextColor), value);
        }

        public NSColor DisabledTextColor
        {
            set => SetPropertyValue(nameof(DisabledTextColor), value);
        }

        public NSColor HoverBackgroundColor
        {
            set => SetPropertyValue(nameof(HoverBackgroundColor), value);
        }

        public NSColor ActiveBackgroundColor
        {
            set => SetPropertyValue(nameof(ActiveBackgroundColor), value);
        }

        public NSColor DisabledBackgroundColor
        {
            set => SetPropertyValue(nameof(DisabledBackgroundColor), value);
        }

        public NSImage DisclosureButtonImage
        {
            set => _disclosureButton.Image = value;
        }

        /// <summary>
        /// Each read returns the primary button's observable. Subscriptions made on it are not held
        /// by _scope.
        /// </summary>
        public IObservable<System.Reactive.Unit> Activated => _primaryButton.AsObservable();

        public void OpenMenu(System.Reactive.Unit unit)
        {
            // With no menu assigned nothing happens; otherwise the menu opens at this view's
            // origin. The Unit argument is ignored and only fits Subscribe's signature.
            Menu?.PopUpMenu(null, CGPoint.Empty, this);
        }

        protected override void Dispose(bool disposing)
        {
            // The subscription and buttons are disposed only when disposing is true. The fields
            // are cleared either way, so a second call finds nulls and skips them.
            if (disposing)
            {
                _scope?.Dispose();
                _primaryButton?.Dispose();
                _disclosureButton?.Dispose();
            }

            _scope = null;
            _primaryButton = null;
            _disclosureButton = null;

            base.Dispose(disposing);
        }
    }
}

/*
 * Builds a rounded card for one folder choice, with a dark title bar holding a circular checkbox
 * and an upper-cased name, and a square holder beneath it that frames an icon. The constructor
 * sets the card's own look and then builds the child views and their Auto Layout constraints in
 * one pass, so every field is filled before any property setter can run. The Title, Icon and
 * Selected setters push values into those children and mark the view for redraw.
 * OnSelectionChanged exposes the checkbox's observable to the owner. Dispose releases every child
 * and clears its field.
 */
using System;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using CoreGraphics;
using NullGuard;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class DefaultFolderView : RoundedNSView
    {
        /// <summary>
        /// Kept in a field so Dispose can release the NSShadow that is also assigned to the view's
        /// Shadow property.
        /// </summary>
        [AllowNull]
        private NSShadow _shadow;

        [AllowNull]
        private NSView _titleContainer;

        [AllowNull]
        private NSTextField _folderTitle;

        [AllowNull]
        private ImageCheckboxButton _selectionButton;

        [AllowNull]
        private RoundedNSView _iconHolderView;

        [AllowNull]
        private NSImageView _iconView;

        // Caching these resources to prevent hitting dispose exceptions since they're statically cached images
        // These images are never disposed
        private static readonly NSImage CheckedImage = NSImage.ImageNamed("circle-checkmark-active");

        private static readonly NSImage UncheckedImage = NSImage.ImageNamed("circle-checkmark-inactive");

        public DefaultFolderView()
        {
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "DefaultFolderView";
            CornerRadius = LayoutParams.FromLTRB(16);
            BackgroundColor = UIExtensions.WindowChromeLightColor;
            StrokeWidth = 0.0f;

            _shadow = new NSShadow
            {
                ShadowBlurRadius = 2,
                ShadowOffset = new CGSize(0, -1),
                ShadowColor = UIExtensions.DefaultShadowColor
            };
            Shadow = _shadow;

            // The card's own appearance is set first, then the children are created and pinned to
            // it.
            AddSubviews();
        }

        private void AddSubviews()
        {
            _titleContainer = new RoundedNSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_titleContainer",
                CornerRadius = new LayoutParams { T = 0, R = 0, L = 16, B = 16 },
                BackgroundColor = UIExtensions.WindowChromeDarkColor,
                StrokeWidth = 0.0f
            };

            // The button shows CheckedImage or UncheckedImage according to its state, and the 20
            // by 20 constraints below fix its size on screen.
            _selectionButton = new ImageCheckboxButton
            {
                Dimension = 40,
                Style = CheckboxStyle.Circle,
                TrueImage = CheckedImage,
                FalseImage = UncheckedImage
            };

            // A read-only, non-selectable label with no border or background, so it reads as plain
            // text on the dark bar; a long name is cut in the middle, keeping its start and end
            // visible.
            _folderTitle = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(15),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_folderTitle",
                TextColor = UIExtensions.WhiteButtonColor
            };

            _iconHolderView = new RoundedNSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_iconHolderView",
                CornerRadius = LayoutParams.FromLTRB(16),
                BackgroundColor = UIExtensions.WindowChromeDarkColor,
                StrokeWidth = 0.5f
            };

            _iconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_iconView"
            };

            // Each child is added to its parent before AddConstraints runs, because AppKit
            // requires views tied by a constraint to share an ancestor.
            _titleContainer.AddSubview(_selectionButton);
            _titleContainer.AddSubview(_folderTitle);
            AddSubview(_titleContainer);
            _iconHolderView.AddSubview(_iconView);
            AddSubview(_iconHolderView);

            // Layout trace: the title bar spans the card's full width at the top and is 38 high;
            // the checkbox sits 12 in from the bar's leading edge, centred vertically; the name is
            // centred in the bar; the 100 by 100 icon holder is centred horizontally 25 below the
            // bar, and the 65 by 65 icon is centred inside it.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_titleContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 0),
                NSLayoutConstraint.Create(_titleContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0),
                NSLayoutConstraint.Create(_titleContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0),
                NSLayoutConstraint.Create(_titleContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 38.0f),
                NSLayoutConstraint.Create(_folderTitle, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _titleContainer, NSLayoutAttribute.CenterX, 1.0f, 0),
                NSLayoutConstraint.Create(_folderTitle, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _titleContainer, NSLayoutAttribute.CenterY, 1.0f, 0),
                NSLayoutConstraint.Create(_selectionButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _titleContainer, NSLayoutAttribute.CenterY, 1.0f, 0),
                NSLayoutConstraint.Create(_selectionButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _titleContainer, NSLayoutAttribute.Leading, 1.0f, 12),
                NSLayoutConstraint.Create(_selectionButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 20.0f),
                NSLayoutConstraint.Create(_selectionButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 20.0f),
                NSLayoutConstraint.Create(_iconHolderView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _titleContainer, NSLayoutAttribute.Bottom, 1.0f, 25),
                NSLayoutConstraint.Create(_iconHolderView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1.0f, 0),
                NSLayoutConstraint.Create(_iconHolderView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 100.0f),
                NSLayoutConstraint.Create(_iconHolderView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 100.0f),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _iconHolderView, NSLayoutAttribute.CenterX, 1.0f, 0),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _iconHolderView, NSLayoutAttribute.CenterY, 1.0f, 0),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 65.0f),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 65.0f)
            });
        }

        /// <summary>
        /// Write-only. The name is upper-cased before display, so "Photos" shows as "PHOTOS"; a
        /// null value throws before the label changes.
        /// </summary>
        public string Title
        {
            set
            {
                _folderTitle.StringValue = value.ToUpper();
                NeedsDisplay = true;
            }
        }

        public NSImage Icon
        {
            set
            {
                // The image is resized to 65 by 65, the same size the icon view is constrained to,
                // so it fills the view without further scaling.
                _iconView.Image = value.Resize(new CGSize(65, 65));
                NeedsDisplay = true;
            }
        }

        public bool Selected
        {
            set
            {
                // Forwards the state to the checkbox, which picks the checked or unchecked image.
                _selectionButton.Selected = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Returns null once Dispose has cleared the button, because of the null-conditional
        /// access.
        /// </summary>
        public IObservable<Unit> OnSelectionChanged => _selectionButton?.AsObservable();

        /// <summary>
        /// When disposing is true, each child and the shadow are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _shadow?.Dispose();
                _titleContainer?.Dispose();
                _folderTitle?.Dispose();
                _selectionButton?.Dispose();
                _iconHolderView?.Dispose();
                _iconView?.Dispose();
            }

            // The fields are cleared on both paths, so no reference outlives the view.
            _shadow = null;
            _titleContainer = null;
            _folderTitle = null;
            _selectionButton = null;
            _iconHolderView = null;
            _iconView = null;

            base.Dispose(disposing);
        }
    }
}

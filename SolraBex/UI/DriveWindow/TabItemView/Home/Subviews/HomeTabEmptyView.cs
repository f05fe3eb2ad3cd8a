/*
 * Builds the home tab's empty-state screen: an illustration, a welcome title, a drag-and-drop
 * prompt, and a row with a hyperlink-style browse button next to a short text. The constructor
 * creates every subview once through Initialize and AddSubViews, and it also records a screen-view
 * business metric. Constraints centre each element horizontally and chain them top-down, starting
 * from the illustration. Clicks on the browse button are exposed as an observable, and Dispose
 * releases all the subviews.
 */
using System;
using AppKit;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using CoreGraphics;
using Amazon.CloudDrive.Resources;
using Foundation;
using JetBrains.Annotations;
using System.Reactive;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    public class HomeTabEmptyView : NSView
    {
        private NSImageView _illustrationImageView;
        private NSTextField _welcomeTitleTextView;
        private NSTextField _dragDropTextView;

        private NSStackView _browseView;
        private DriveButton _browsePhotosButton;
        private NSTextField _browsePhotosTextView;

        /// <summary>
        /// Because the field is static readonly, the image is loaded once and shared by every
        /// instance.
        /// </summary>
        private static readonly NSImage EmptyStateIllustration = NSImage.ImageNamed("hanging-pics-big-illo");

        public HomeTabEmptyView()
        {
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "HomeTabEmptyView";
            this.SetBackgroundColor(UIExtensions.WindowChromeColor);

            // Records one screen view, with count 1 and the labels "Empty" and "Home", every time
            // an instance is constructed.
            App.AddBusinessMetric(BusinessMetrics.ScreenView, 1, "Empty", "Home");

            AddSubViews();
        }

        private void AddSubViews()
        {
            // The image scales proportionally up or down to fit the fixed 449 by 169 point box set
            // by the constraints below.
            _illustrationImageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_illustrationImageView),
                Image = EmptyStateIllustration,
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
            };

            // A borderless, non-editable, non-selectable text field with a clear background serves
            // as a plain label; the other two text fields use the same setup.
            _welcomeTitleTextView = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(20f),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_welcomeTitleTextView),
                TextColor = UIExtensions.WhiteButtonColor,
                StringValue = Strings.clouddrive_desktop_hometab_emptystate_welcometitle
            };

            _dragDropTextView = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(14f),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_dragDropTextView),
                TextColor = UIExtensions.WhiteButtonColor,
                StringValue = Strings
                        .clouddrive_desktop_hometab_emptystate_dragdroptitle
            };

            // The hyperlink-style button has its underline removed, so it differs from the text
            // beside it only in style.
            _browsePhotosButton = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_hometab_emptystate_browsebuttontitle);
            _browsePhotosButton.FontSize = 12f;
            _browsePhotosButton.TextUnderlineStyle = NSUnderlineStyle.None;

            _browsePhotosTextView = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(12f),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_browsePhotosTextView),
                TextColor = UIExtensions.SecondaryButtonHoverColor,
                StringValue = Strings
                                .clouddrive_desktop_hometab_emptystate_browsetitle
            };

            // A horizontal stack with 1 point spacing keeps the button and its trailing text on
            // one line, so the two are centred as a single unit.
            _browseView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 1,
                Identifier = nameof(_browseView)
            };

            _browseView.SetViews(
                new NSView[] { _browsePhotosButton, _browsePhotosTextView },
                NSStackViewGravity.Leading
            );
            // Subviews are added before the constraints below, because those constraints refer to
            // them and to each other.
            AddSubview(_illustrationImageView);
            AddSubview(_welcomeTitleTextView);
            AddSubview(_dragDropTextView);
            AddSubview(_browseView);

            // Vertical chain: the illustration's top sits at this view's top, the title 25 points
            // below the illustration, the prompt 47.5 points below the title, and the browse row 1
            // point below the prompt; each element is centred on this view's CenterX.
            AddConstraints(new[] {
                NSLayoutConstraint.Create(_illustrationImageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_illustrationImageView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_illustrationImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 169),
                NSLayoutConstraint.Create(_illustrationImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 449),

                NSLayoutConstraint.Create(_welcomeTitleTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_welcomeTitleTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _illustrationImageView, NSLayoutAttribute.Bottom, 1, 25),

                NSLayoutConstraint.Create(_dragDropTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_dragDropTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _welcomeTitleTextView, NSLayoutAttribute.Bottom, 1, 47.5f),

                NSLayoutConstraint.Create(_browseView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_browseView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _dragDropTextView, NSLayoutAttribute.Bottom, 1, 1)
            });
        }

        /// <summary>
        /// Each read calls AsObservable again on the button; the result is null once Dispose has
        /// cleared the button, hence the CanBeNull mark.
        /// </summary>
        [CanBeNull] public IObservable<Unit> OnBrowseClicked => _browsePhotosButton?.AsObservable();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _illustrationImageView?.Dispose();
                _welcomeTitleTextView?.Dispose();
                _dragDropTextView?.Dispose();
                // The stack view's button and text are removed from it before they and the stack
                // view itself are disposed.
                _browseView?.RemoveAllSubviews();
                _browsePhotosButton?.Dispose();
                _browsePhotosTextView?.Dispose();
                _browseView?.Dispose();
            }

            _illustrationImageView = null;
            _welcomeTitleTextView = null;
            _dragDropTextView = null;
            _browsePhotosButton = null;
            _browsePhotosTextView = null;
            _browseView = null;

            base.Dispose(disposing);
        }
    }
}

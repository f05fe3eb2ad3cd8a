/*
 * Shows one stats entry as a stacked icon, bold value and dimmed title, with a centered spinner
 * that takes their place while data loads and an optional pair of arrow buttons beside the icon.
 * The constructor builds the fixed subviews and their constraints once, and the Icon, ContentText
 * and ContentTitle setters push values straight into those subviews. RefreshingUpdate switches
 * between spinner and content through ToggleSubviews. ToggleNavigationButtons tears down the
 * arrows and their constraints on every call and rebuilds them when asked. Dispose releases the
 * subviews and nulls their fields, after which the setters skip the missing subviews.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    using System;
    using AppKit;
    using CoreGraphics;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.UI.Controls;

    /// <summary>
    /// A view showing a stats entry with an icon, a value and a title, plus optional navigation buttons.
    /// </summary>
    public sealed class YourStatsContentView : NSView
    {
        /// <summary>
        /// Nav icons are loaded once and shared by every instance.
        /// </summary>
        static readonly NSImage BackNavIcon = NSImage.ImageNamed("back-nav-arrow-white22");
        static readonly NSImage ForwardNavIcon = NSImage.ImageNamed("forward-nav-arrow-white22");

        /// <summary>
        /// Created in AddSubviews during construction, so these three fields are null only after
        /// Dispose; the null checks in the setters and in ToggleSubviews cover that case.
        /// </summary>
        DriveButton _iconButton;
        NSTextField _statsContentTextView;
        NSTextField _statsContentTitleView;

        /// <summary>
        /// Keeps the eight constraints added for the arrows so the next ToggleNavigationButtons
        /// call can remove exactly that set.
        /// </summary>
        NSLayoutConstraint[] _navButtonsConstraints;
        /// <summary>
        /// ToggleSubviews never touches this indicator; RefreshingUpdate only starts and stops its
        /// animation.
        /// </summary>
        ColoredProgressIndicator _contentLoadingIndicator;
        /// <summary>
        /// Null until ToggleNavigationButtons(true), and null again after
        /// ToggleNavigationButtons(false) or Dispose.
        /// </summary>
        DriveButton _forwardButton;
        DriveButton _backwardButton;

        /// <summary>
        /// This property is not read anywhere in this class.
        /// </summary>
        public NSCursor HoverCursor { get; set; } = NSCursor.ArrowCursor;

        public YourStatsContentView()
        {
            // The parent must position this view with its own constraints, because no constraints
            // are derived from its frame.
            this.TranslatesAutoresizingMaskIntoConstraints = false;

            this.AddSubviews();
        }

        /// <summary>
        /// Lays out, top to bottom and centered: an 82x82 icon, the bold value 15 points below it,
        /// and the title 5 points below that at full width. The loading indicator sits in the
        /// view's center.
        /// </summary>
        void AddSubviews()
        {
            // With an empty title the button draws only its image, scaled to fit the 82x82 box.
            this._iconButton = new DriveButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_iconButton",
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                Title = string.Empty,
            };
            this._iconButton.SetImageButtonStyle(false);

            // The value label has no width constraint, so it sizes to its text and stays centered
            // through its CenterX constraint.
            this._statsContentTextView = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(15),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_statsContentTextView",
                TextColor = UIExtensions.WhiteButtonColor
            };

            this._contentLoadingIndicator = new ColoredProgressIndicator();
            this._contentLoadingIndicator.SetColor(UIExtensions.WhiteButtonColor);

            // The title label is 70% opaque, centered, and as wide as this view.
            this._statsContentTitleView = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(13),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                Alignment = NSTextAlignment.Center,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_statsContentTitleView",
                TextColor = UIExtensions.WhiteButtonColor,
                AlphaValue = 0.7f
            };
            // Priority 1 lets the title give up width before anything else, so long titles
            // truncate in the middle rather than widen the view.
            this._statsContentTitleView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

            // The subviews are added before the constraints below, because a constraint can only
            // relate views that share a hierarchy.
            this.AddSubview(this._iconButton);
            this.AddSubview(this._statsContentTextView);
            this.AddSubview(this._contentLoadingIndicator);
            this.AddSubview(this._statsContentTitleView);

            // Offsets from this view's top edge: the icon spans 0 to 82, the value starts at 97,
            // and the title starts 5 points below the value's bottom. No constraint ties any
            // subview to this view's bottom, so the view's height must come from outside.
            this.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(this._iconButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(this._iconButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 82),
                NSLayoutConstraint.Create(this._iconButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 82),
                NSLayoutConstraint.Create(this._iconButton, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),

                NSLayoutConstraint.Create(this._statsContentTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this._iconButton, NSLayoutAttribute.Bottom, 1, 15),
                NSLayoutConstraint.Create(this._statsContentTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),

                NSLayoutConstraint.Create(this._contentLoadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(this._contentLoadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(this._contentLoadingIndicator, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 15),
                NSLayoutConstraint.Create(this._contentLoadingIndicator, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 15),

                NSLayoutConstraint.Create(this._statsContentTitleView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this._statsContentTextView, NSLayoutAttribute.Bottom, 1, 5),
                NSLayoutConstraint.Create(this._statsContentTitleView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(this._statsContentTitleView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, this, NSLayoutAttribute.Width, 1, 0),
            });
        }

        /// <summary>
        /// The parameter means "hide": passing true hides the content so only the loading indicator
        /// shows.
        /// </summary>
        void ToggleSubviews(bool show)
        {
            // Each subview is checked for null because Dispose nulls these fields and the arrows
            // exist only while shown.
            if (this._iconButton != null)
            {
                this._iconButton.Hidden = show;
            }

            if (this._statsContentTitleView != null)
            {
                this._statsContentTitleView.Hidden = show;
            }

            if (this._statsContentTextView != null)
            {
                this._statsContentTextView.Hidden = show;
            }

            if (this._forwardButton != null)
            {
                this._forwardButton.Hidden = show;
            }

            if (this._backwardButton != null)
            {
                this._backwardButton.Hidden = show;
            }
        }

        /// <summary>
        /// Write-only. A null subview is skipped, but a redraw is still requested.
        /// </summary>
        public NSImage Icon
        {
            set
            {
                if (this._iconButton != null)
                {
                    this._iconButton.Image = value;
                }

                this.NeedsDisplay = true;
            }
        }

        public string ContentText
        {
            set
            {
                if (this._statsContentTextView != null)
                {
                    this._statsContentTextView.StringValue = value;
                }

                this.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// The text and the tooltip get the same value, so hovering over a title truncated in the
        /// middle shows it in full.
        /// </summary>
        public string ContentTitle
        {
            set
            {
                if (this._statsContentTitleView != null)
                {
                    this._statsContentTitleView.StringValue = value;
                    this._statsContentTitleView.ToolTip = value;
                }

                this.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// These observables are null while the nav buttons don't exist, and callers must subscribe
        /// again after ToggleNavigationButtons makes new buttons.
        /// </summary>
        public IObservable<System.Reactive.Unit> ForwardButtonClick => this._forwardButton?.AsObservable();

        public IObservable<System.Reactive.Unit> BackwardButtonClick => this._backwardButton?.AsObservable();

        /// <summary>
        /// The icon button exists from construction, so this stream is non-null until Dispose.
        /// </summary>
        public IObservable<System.Reactive.Unit> IconButtonClick => this._iconButton?.AsObservable();

        /// <summary>
        /// While refreshing, the spinner runs and the other subviews are hidden; afterwards the
        /// reverse.
        /// </summary>
        public void RefreshingUpdate(bool isRefreshing)
        {
            // The arrows hide and reappear together with the content, but only if they exist at
            // the moment this is called.
            if (isRefreshing)
            {
                this._contentLoadingIndicator.StartAnimation(this);
                this.ToggleSubviews(true);
            }
            else
            {
                this._contentLoadingIndicator.StopAnimation(this);
                this.ToggleSubviews(false);
            }
        }

        /// <summary>
        /// Each call throws away the old buttons and constraints, so calling it again never stacks
        /// duplicates; show builds fresh buttons.
        /// </summary>
        public void ToggleNavigationButtons(bool show)
        {
            // Null before the first call. After that it still holds the last set added, which is
            // removed here whether show is true or false.
            if (this._navButtonsConstraints != null)
            {
                this.RemoveConstraints(this._navButtonsConstraints);
            }

            // The old constraints are removed before the buttons they refer to are taken out of
            // the view and disposed.
            this._forwardButton?.RemoveFromSuperview();
            this._backwardButton?.RemoveFromSuperview();
            this._forwardButton?.Dispose();
            this._backwardButton?.Dispose();
            this._forwardButton = null;
            this._backwardButton = null;

            if (show)
            {
                // DriveButton.ImageButton is given a 10x15 size, while the constraints below fix
                // each button at 15x15.
                this._forwardButton = DriveButton.ImageButton(ForwardNavIcon, new CGSize(10f, 15f));
                this._backwardButton = DriveButton.ImageButton(BackNavIcon, new CGSize(10f, 15f));

                this.AddSubview(this._forwardButton);
                this.AddSubview(this._backwardButton);

                // Both 15x15 arrows sit 5 points above the icon's bottom edge, one against each
                // side of the icon.
                this._navButtonsConstraints = new[]
                {
                    NSLayoutConstraint.Create(this._forwardButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this._iconButton, NSLayoutAttribute.Bottom, 1, -5),
                    NSLayoutConstraint.Create(this._forwardButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this._iconButton, NSLayoutAttribute.Trailing, 1, 0),
                    NSLayoutConstraint.Create(this._forwardButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 15),
                    NSLayoutConstraint.Create(this._forwardButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 15),

                    NSLayoutConstraint.Create(this._backwardButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this._iconButton, NSLayoutAttribute.Bottom, 1, -5),
                    NSLayoutConstraint.Create(this._backwardButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this._iconButton, NSLayoutAttribute.Leading, 1, 0),
                    NSLayoutConstraint.Create(this._backwardButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 15),
                    NSLayoutConstraint.Create(this._backwardButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 15),
                };

                // The constraints are added to this view rather than to the buttons, matching the
                // RemoveConstraints call at the start of this method.
                this.AddConstraints(this._navButtonsConstraints);
            }
            else
            {
                this._forwardButton?.RemoveFromSuperview();
                this._backwardButton?.RemoveFromSuperview();

                this._forwardButton?.Dispose();
                this._backwardButton?.Dispose();

                this._forwardButton = null;
                this._backwardButton = null;
            }

            this.NeedsDisplay = true;
        }

        /// <summary>
        /// The fields are nulled even when disposing is false, so later calls to the setters and
        /// ToggleSubviews skip the released subviews.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._iconButton?.Dispose();
                this._statsContentTextView?.Dispose();
                this._statsContentTitleView?.Dispose();
                this._forwardButton?.Dispose();
                this._backwardButton?.Dispose();
            }

            this._iconButton = null;
            this._statsContentTextView = null;
            this._statsContentTitleView = null;
            this._forwardButton = null;
            this._backwardButton = null;

            base.Dispose(disposing);
        }
    }
}

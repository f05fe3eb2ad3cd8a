/*
 * A clickable "add scheduled backup" call to action: a plus icon and a localized label sit side by
 * side in a horizontal stack that is centered in a light gray view. AppKit calls
 * UpdateTrackingAreas, which keeps one tracking area sized to the bounds. That area delivers
 * MouseEntered and MouseExited, which swap the icon and text color through OnMouseEvent. Each
 * MouseUp pushes a Unit into the OnClicked subject created in Initialize, and subscribers such as
 * the view controller act on it. Dispose tears down the tracking area and subviews, then clears
 * the fields.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    using System;
    using UI.Helpers;
    using UI.Utilities;
    using AppKit;
    using CloudDrive.Helpers;
    using System.Reactive;
    using Resources;

    /// <inheritdoc />
    /// <summary>
    /// NSView that serves as the add backup items call to action.
    /// </summary>
    public class AddBackupItemView : NSView
    {
        /// <summary>
        /// Horizontal stack holding the icon and then the label; it is the only direct subview and
        /// is centered by constraints.
        /// </summary>
        private NSStackView _containerView;

        private NSImageView _iconView;

        private NSTextField _textView;

        /// <summary>
        /// Tracking area currently installed on this view. It is replaced on every
        /// UpdateTrackingAreas call so that it always covers the current bounds.
        /// </summary>
        private NSTrackingArea _trackingArea;

        public AddBackupItemView()
        {
            this.Initialize();
        }

        private void Initialize()
        {
            // OnClicked is typed as IObservable but is created as a SubjectLite, because MouseUp
            // casts it back to push values. It must exist before the first click.
            this.OnClicked = new SubjectLite<Unit>();

            this.TranslatesAutoresizingMaskIntoConstraints = false;
            this.Identifier = nameof(AddBackupItemView);
            this.SetBackgroundColor(UIExtensions.LightGrayBackground);

            this.AddSubviews();
        }

        private void AddSubviews()
        {
            this._iconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false, Image = Images.Assets[ImageType.CirclePlus], ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = nameof(this._iconView),
            };

            this._textView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Alignment = NSTextAlignment.Left,
                StringValue = Strings.clouddrive_desktop_backup_addscheduledbackup,
                ToolTip = Strings.clouddrive_desktop_backup_addscheduledbackup,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.ExtraFadedTextColor,
                Font = NSFont.SystemFontOfSize(13f),
                Identifier = nameof(this._textView),
            }.WithLabelDefaults();

            // Priority 1 is the lowest, so when space is tight the label yields width first and
            // truncates in the middle before the icon or stack is squeezed.
            this._textView.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);

            this._containerView = new NSStackView { TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(this._containerView), Orientation = NSUserInterfaceLayoutOrientation.Horizontal, Spacing = 7 };
            this._containerView.SetViews(new NSView[] { this._iconView, this._textView }, NSStackViewGravity.Center);

            this.AddSubview(this._containerView);

            // Only the centers are pinned; the stack's own size is left to its arranged views.
            var setCenterXConstraint = NSLayoutConstraint.Create(this._containerView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1f, 0f);
            var setCenterYConstraint = NSLayoutConstraint.Create(this._containerView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f);

            this.AddConstraints(new[] { setCenterXConstraint, setCenterYConstraint });
        }

        /// <summary>
        /// The hover branch swaps in the hover icon and blue text. The other branch restores the
        /// same icon and color that AddSubviews sets at creation, so the two places must stay in
        /// step.
        /// </summary>
        private void OnMouseEvent(bool hovering)
        {
            if (hovering)
            {
                this._iconView.Image = Images.Assets[ImageType.CirclePlusHover];
                this._textView.TextColor = UIExtensions.CloudDriveBlue;
            }
            else
            {
                this._iconView.Image = Images.Assets[ImageType.CirclePlus];
                this._textView.TextColor = UIExtensions.ExtraFadedTextColor;
            }
        }

        public IObservable<Unit> OnClicked { get; private set; }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            this.OnMouseEvent(true);
            // The base call comes after the visual change, so the base implementation still sees
            // the event.
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            this.OnMouseEvent(false);
            base.MouseExited(theEvent);
        }

        /// <summary>
        /// A click is reported on release, not on press. The cast never yields null here because
        /// Initialize always assigns a SubjectLite, so every release emits one Unit.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            (this.OnClicked as SubjectLite<Unit>)?.OnNext(Unit.Default);
            base.MouseUp(theEvent);
        }

        public override void ResetCursorRects()
        {
            // The pointing-hand cursor covers the whole bounds. AppKit re-runs this method when
            // cursor rects are invalidated, so the rect follows size changes.
            this.AddCursorRect(this.Bounds, NSCursor.PointingHandCursor);
            base.ResetCursorRects();
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // The old area is removed first, so only one area, matching the current bounds,
            // delivers enter and exit events.
            if (this._trackingArea != null)
            {
                this.RemoveTrackingArea(this._trackingArea);
            }

            // ActiveAlways delivers enter and exit events even when the window is not key. Passing
            // this as owner routes them to MouseEntered and MouseExited here.
            this._trackingArea = new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            this.AddTrackingArea(this._trackingArea);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._trackingArea?.Dispose();
                // Icon and label are detached from the stack before each is disposed on its own.
                this._containerView?.RemoveAllSubviews();
                this._iconView?.Dispose();
                this._textView?.Dispose();
                this._containerView?.Dispose();
            }

            this._trackingArea = null;
            this._containerView = null;
            this._iconView = null;
            this._textView = null;
            this._containerView = null;

            base.Dispose(disposing);
        }
    }
}

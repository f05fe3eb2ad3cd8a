/*
 * Provides the shared base for rounded, shadowed, clickable image cards whose content comes from a
 * view model of type T. Refresh stores the card size, which is also reported as the intrinsic
 * content size. It then runs the subclass's CleanUp and AddOrRefreshViews in that order before
 * rewiring the click handler. Clicks travel from MouseUp into one long-lived subject, and the
 * current subscription runs the caller's action through the main-thread scheduler. A tracking area
 * is rebuilt whenever AppKit updates tracking areas, and its enter and exit events switch the
 * cursor and opacity.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.Delighters
{
    using System;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using AppKit;
    using CoreGraphics;
    using ReactiveUI;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.UI.Controls;

    public abstract class DelightersCardView<T> : NSImageView
    {
        /// <summary>
        /// The tracking area currently installed; hover events are acted on only when they come
        /// from this instance.
        /// </summary>
        NSTrackingArea _trackingArea;
        /// <summary>
        /// Created once in the constructor and kept for the view's lifetime; each Refresh replaces
        /// only the subscription to it, not the subject itself.
        /// </summary>
        readonly Subject<Unit> _onClick;

        /// <summary>
        /// Kept so that a later ApplyMask can remove the previous pinning constraints before adding
        /// a new set.
        /// </summary>
        NSLayoutConstraint[] _maskConstraints;
        RoundedNSView _maskOverlayView;

        IDisposable _scope;

        protected DelightersCardView()
        {
            this._onClick = new Subject<Unit>();
            this.Initialize();
        }

        void Initialize()
        {
            // Layout comes from constraints and IntrinsicContentSize, so the autoresizing mask
            // must not add competing constraints.
            this.TranslatesAutoresizingMaskIntoConstraints = false;
            // A backing layer must exist before Layer can be styled; corners are rounded to 8
            // points and content is clipped to them.
            this.WantsLayer = true;
            this.Layer.CornerRadius = 8f;
            this.Layer.MasksToBounds = true;

            this.Layer.ShadowOpacity = 1f;
            this.Layer.ShadowColor = UIExtensions.DefaultShadowColor.CGColor;
            this.Layer.ShadowOffset = new CGSize(0, -4f);
            this.Layer.ShadowRadius = 2f;
        }

        protected abstract void CleanUp();

        /// <summary>
        /// Applies a mask to dim a card view.
        /// </summary>
        protected void ApplyMask()
        {
            // Any earlier overlay and its constraints are torn down first, so repeated calls leave
            // exactly one overlay on the card.
            if (this._maskConstraints != null)
            {
                this.RemoveConstraints(this._maskConstraints);
            }

            if (this._maskOverlayView != null)
            {
                this._maskOverlayView.RemoveFromSuperview();
                this._maskOverlayView.Dispose();
                this._maskOverlayView = null;
            }

            // A window chrome colored view at 0.3 alpha that dims whatever the card shows beneath
            // it.
            this._maskOverlayView = new RoundedNSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                CornerRadius = LayoutParams.FromLTRB(16f),
                BackgroundColor = UIExtensions.WindowChromeColor,
                AlphaValue = 0.3f,
            };

            // All four edges match the card's with multiplier 1 and offset 0, so the overlay
            // covers the whole card as it resizes.
            this._maskConstraints = new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(this._maskOverlayView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(this._maskOverlayView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(this._maskOverlayView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(this._maskOverlayView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
            };

            // The subview is added before its constraints, because a constraint between two views
            // is only valid once both share a view hierarchy.
            this.AddSubview(this._maskOverlayView);
            this.AddConstraints(this._maskConstraints);
        }

        /// <summary>
        /// Set by Refresh before AddOrRefreshViews runs, so subclasses can size their content to
        /// it.
        /// </summary>
        protected CGSize CardSize { get; private set; }

        protected abstract void AddOrRefreshViews(T cardViewModel);

        /// <summary>
        /// Hovering shows a pointing-hand cursor and drops opacity to 0.8; leaving restores the
        /// arrow cursor and full opacity, then marks the view for redraw.
        /// </summary>
        void RefreshHoverState(bool isHovering)
        {
            if (isHovering)
            {
                this.AddCursorRect(this.Bounds, NSCursor.PointingHandCursor);
                this.AlphaValue = 0.8f;
            }
            else
            {
                this.RemoveCursorRect(this.Bounds, NSCursor.PointingHandCursor);
                this.AddCursorRect(this.Bounds, NSCursor.ArrowCursor);
                this.AlphaValue = 1f;
            }

            this.NeedsDisplay = true;
        }

        void WireEvents(Action clickAction)
        {
            // The previous scope is disposed first, ending the earlier subscription, so a card
            // refreshed several times runs only its newest clickAction per click.
            this._scope?.Dispose();
            this._scope = null;
            var scope = new CompositeDisposable();

            this._onClick.ObserveOn(RxApp.MainThreadScheduler)
                         .Subscribe(_ => { clickAction(); })
                         .WithScope(scope);

            this._scope = scope;
        }

        /// <summary>
        /// Both the view model and the click action are required; a null for either throws before
        /// any view state changes.
        /// </summary>
        public void Refresh(T cardViewModel, CGSize cardSize, Action clickAction)
        {
            if (cardViewModel == null)
            {
                throw new ArgumentNullException(nameof(cardViewModel));
            }

            if (clickAction == null)
            {
                throw new ArgumentNullException(nameof(clickAction));
            }

            // Stored before CleanUp and AddOrRefreshViews because subclasses read CardSize while
            // building views, for example to crop the cover image.
            this.CardSize = cardSize;

            this.CleanUp();
            this.AddOrRefreshViews(cardViewModel);
            this.WireEvents(clickAction);
        }

        public override CGSize IntrinsicContentSize => this.CardSize;

        /// <summary>
        /// AppKit calls this when geometry changes. The old area is removed and a new one is built
        /// from the current Bounds, so hover tracking follows resizes. ActiveAlways keeps it
        /// working even when the window is not key.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            if (this._trackingArea != null)
            {
                this.RemoveTrackingArea(this._trackingArea);
            }

            this._trackingArea = new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            this.AddTrackingArea(this._trackingArea);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // Every mouse-up inside the view emits one click, and the event is still passed on to
            // the base implementation afterwards.
            this._onClick.OnNext(Unit.Default);

            base.MouseUp(theEvent);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // Events from any other tracking area, such as one already replaced, leave the hover
            // state alone but are still forwarded.
            if (theEvent.TrackingArea == this._trackingArea)
            {
                this.RefreshHoverState(true);
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            if (theEvent.TrackingArea == this._trackingArea)
            {
                this.RefreshHoverState(false);
            }

            base.MouseExited(theEvent);
        }

        /// <summary>
        /// Managed objects are disposed only on the disposing path, while references are cleared on
        /// both; the read-only subject is disposed but cannot be cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._scope?.Dispose();
                this._onClick?.Dispose();
                this._trackingArea?.Dispose();
                this._maskOverlayView?.Dispose();
            }

            this._scope = null;
            this._trackingArea = null;
            this._maskOverlayView = null;

            base.Dispose(disposing);
        }
    }
}

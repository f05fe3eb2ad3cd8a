/*
 * Hosts the home tab's content area and swaps between four child views: a centred spinner, an
 * empty-state view, a scrollable main view, and a cold-boot progress view. Each Add method first
 * calls CleanUpSubviews to detach and dispose whatever was shown. It then builds the new child,
 * usually from a new controller, pins it with a stored constraint array, and records the choice in
 * State. Callers compare against State to avoid rebuilding the view already on screen. During a
 * live window resize it listens to the window's DidResize event to force redraws, and before each
 * draw it invalidates the main view's intrinsic content size.
 */
using System;
using System.Dynamic;
using AppKit;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.UI.Controls;
using CoreGraphics;
using ReactiveUI;
using Foundation;
using System.Reactive;
using Amazon.CloudDrive.Helpers;
using Serilog.Events;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews;
using Amazon.CloudDrive.Infrastructure;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home
{
    public class HomeTabView : NSView
    {
        /// <summary>
        /// Each child keeps its own constraint array so that CleanUpSubviews removes exactly those
        /// constraints from this view; a null array means that child's constraints are not
        /// installed.
        /// </summary>
        private NSLayoutConstraint[] _emptyViewConstraints;
        private HomeTabEmptyViewController _homeTabEmptyViewController;
        private HomeTabEmptyView _homeTabEmptyView;

        private NSLayoutConstraint[] _mainViewConstraints;
        /// <summary>
        /// Scroll view whose document view is _homeTabMainView; the scroll view, not the main view
        /// itself, is pinned to this view's edges.
        /// </summary>
        private NSScrollView _mainViewContainer;
        private HomeTabMainViewController _homeTabMainViewController;
        private HomeTabMainView _homeTabMainView;

        private NSLayoutConstraint[] _coldBootViewConstraints;
        private ColdBootingViewController _coldBootingViewController;

        private ColoredProgressIndicator _loadingIndicator;
        private NSLayoutConstraint[] _loadingIndicatorConstraints;

        public HomeTabView()
        {
            // Autoresizing-mask constraints are turned off so that only the edge constraints added
            // by the parent size this view.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "HomeTabView";
            this.SetBackgroundColor(UIExtensions.WindowChromeColor);
            // The view starts in the loading state, so State reads ShowingLoadingView from
            // construction until another Add method runs.
            AddLoadingView();
        }

        /// <summary>
        /// Set only by the Add methods, as their last step, after the new child and its constraints
        /// are in place.
        /// </summary>
        public HomeTabViewState State { get; private set; }

        /// <summary>
        /// A second call rebuilds a fresh indicator, because CleanUpSubviews stops and disposes the
        /// previous one first.
        /// </summary>
        public void AddLoadingView()
        {
            CleanUpSubviews();
            _loadingIndicator = new ColoredProgressIndicator();
            _loadingIndicator.SetColor(UIExtensions.WhiteButtonColor);
            // Centre X and centre Y follow this view; height and width have no second item, so the
            // constant 24 is an absolute size of 24 by 24 points.
            _loadingIndicatorConstraints = new[] {
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1f, 0f),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 24f),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 24f),
            };
            // The subview is added before its constraints, because constraints that refer to a
            // view outside this hierarchy cannot be installed.
            AddSubview(_loadingIndicator);
            AddConstraints(_loadingIndicatorConstraints);
            _loadingIndicator.StartAnimation(this);

            State = HomeTabViewState.ShowingLoadingView;
        }

        public void AddEmptyView(HomeTabViewModel homeTabViewModel)
        {
            // Null is rejected before CleanUpSubviews runs, so a bad call throws and leaves the
            // current view on screen.
            if (homeTabViewModel == null)
            {
                throw new ArgumentNullException(nameof(homeTabViewModel));
            }

            CleanUpSubviews();
            _homeTabEmptyViewController = new HomeTabEmptyViewController(homeTabViewModel);
            _homeTabEmptyView = _homeTabEmptyViewController.View;
            // All four edges use multiplier 1 and constant 0, so the empty view fills this view
            // exactly.
            _emptyViewConstraints = new[] {
                NSLayoutConstraint.Create(_homeTabEmptyView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1f, 0f),
                NSLayoutConstraint.Create(_homeTabEmptyView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 0f),
                NSLayoutConstraint.Create(_homeTabEmptyView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f, 0f),
                NSLayoutConstraint.Create(_homeTabEmptyView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1f, 0f),
            };
            AddSubview(_homeTabEmptyView);
            AddConstraints(_emptyViewConstraints);

            // Marking the view for display also leads to ViewWillDraw running before the next
            // draw.
            NeedsDisplay = true;
            State = HomeTabViewState.ShowingEmptyView;
        }

        public void AddMainView(HomeTabViewModel homeTabViewModel)
        {
            if (homeTabViewModel == null)
            {
                throw new ArgumentNullException(nameof(homeTabViewModel));
            }

            CleanUpSubviews();
            _homeTabMainViewController = new HomeTabMainViewController(homeTabViewModel);
            _homeTabMainView = _homeTabMainViewController.View;
            // The main content scrolls only vertically: the horizontal scroller is off and
            // horizontal elasticity is None, while the vertical scroller uses the overlay style
            // and hides itself automatically.
            _mainViewContainer = new ControlledScrollView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HasHorizontalScroller = false,
                HasVerticalScroller = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                Identifier = "_mainViewContainer",
                DocumentView = _homeTabMainView,
            };
            _mainViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_mainViewContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_mainViewContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_mainViewContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, 0.0f),
                NSLayoutConstraint.Create(_mainViewContainer, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1.0f, 0.0f)
            };

            AddSubview(_mainViewContainer);
            AddConstraints(_mainViewConstraints);

            NeedsDisplay = true;
            State = HomeTabViewState.ShowingMainView;
        }

        public void AddColdBootingView(IColdBootStatus coldBootStatus)
        {
            if (coldBootStatus == null)
            {
                throw new ArgumentNullException(nameof(coldBootStatus));
            }

            CleanUpSubviews();
            _coldBootingViewController = new ColdBootingViewController(coldBootStatus);
            _coldBootViewConstraints = new[] {
                NSLayoutConstraint.Create(_coldBootingViewController.View, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1f, 0f),
                NSLayoutConstraint.Create(_coldBootingViewController.View, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 0f),
                NSLayoutConstraint.Create(_coldBootingViewController.View, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f, 0f),
                NSLayoutConstraint.Create(_coldBootingViewController.View, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1f, 0f),
            };
            AddSubview(_coldBootingViewController.View);
            AddConstraints(_coldBootViewConstraints);

            NeedsDisplay = true;
            State = HomeTabViewState.ShowingColdBootingView;
        }

        /// <summary>
        /// Tears down every child, whatever State says, so any Add method can be called from any
        /// state. For each child it removes the stored constraints first, then detaches and
        /// disposes the view or controller, then clears the fields, so a repeated call finds
        /// nothing left to do.
        /// </summary>
        private void CleanUpSubviews()
        {
            if (_loadingIndicatorConstraints != null)
            {
                RemoveConstraints(_loadingIndicatorConstraints);
                _loadingIndicatorConstraints = null;
            }
            // The spinner is stopped before it is removed from the hierarchy and disposed.
            _loadingIndicator?.StopAnimation(this);
            _loadingIndicator?.RemoveFromSuperview();
            _loadingIndicator?.Dispose();
            _loadingIndicator = null;

            if (_coldBootViewConstraints != null)
            {
                RemoveConstraints(_coldBootViewConstraints);
                _coldBootViewConstraints = null;
            }
            if (_coldBootingViewController != null)
            {
                _coldBootingViewController?.View?.RemoveFromSuperview();
                _coldBootingViewController?.Dispose();
                _coldBootingViewController = null;
            }

            if (_mainViewConstraints != null)
            {
                RemoveConstraints(_mainViewConstraints);
                _mainViewConstraints = null;
            }
            // The main view is taken out of its scroll view and disposed together with its
            // controller; only then is the enclosing scroll view removed and disposed.
            if (_homeTabMainView != null)
            {
                _homeTabMainView?.RemoveFromSuperview();
                _homeTabMainViewController?.Dispose();
                _homeTabMainView?.Dispose();
                _mainViewContainer?.RemoveFromSuperview();
                _mainViewContainer?.Dispose();

                _homeTabMainView = null;
                _mainViewContainer = null;
                _homeTabMainViewController = null;
            }

            if (_emptyViewConstraints != null)
            {
                RemoveConstraints(_emptyViewConstraints);
                _emptyViewConstraints = null;
            }
            if (_homeTabEmptyView != null)
            {
                _homeTabEmptyViewController?.View?.RemoveFromSuperview();
                _homeTabEmptyViewController?.Dispose();
                _homeTabEmptyViewController = null;
            }
        }

        /// <summary>
        /// Requests a redraw of the whole frame on each resize step, which runs ViewWillDraw again.
        /// </summary>
        private void OnWindowResize(object sender, EventArgs args)
        {
            SetNeedsDisplayInRect(Frame);
        }

        /// <summary>
        /// Invalidating the main view's intrinsic content size before every draw makes Auto Layout
        /// ask for its size again, so the scrolled content follows the new window size.
        /// </summary>
        public override void ViewWillDraw()
        {
            _homeTabMainView?.InvalidateIntrinsicContentSize();
            base.ViewWillDraw();
        }

        /// <summary>
        /// The DidResize handler is attached only for the length of a live resize, and
        /// ViewDidEndLiveResize detaches the same handler; the two must stay paired, or the handler
        /// would be attached again on every resize.
        /// </summary>
        public override void ViewWillStartLiveResize()
        {
            Window.DidResize += OnWindowResize;
            base.ViewWillStartLiveResize();
        }

        public override void ViewDidEndLiveResize()
        {
            Window.DidResize -= OnWindowResize;
            base.ViewDidEndLiveResize();
        }

        /// <summary>
        /// Child views are torn down only on the explicit Dispose path; on the finalizer path the
        /// references are simply dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanUpSubviews();
            }

            _homeTabEmptyViewController = null;
            _emptyViewConstraints = null;
            _homeTabMainView = null;
            _mainViewConstraints = null;
            _mainViewContainer = null;

            base.Dispose(disposing);
        }
    }
}

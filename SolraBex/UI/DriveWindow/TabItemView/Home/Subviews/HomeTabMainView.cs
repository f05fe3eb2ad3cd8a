/*
 * Lays out the home tab as a vertical stack of three panels: a horizontally scrolling delighters
 * carousel, a stats panel and a recent-uploads panel. Each panel comes from its own view
 * controller, fed by a part of the shared HomeTabViewModel. Auto Layout constraints place the
 * panels, and IntrinsicContentSize reports a height that is the taller of the three panels
 * combined or the superview. The RefreshDelighters overloads reload the carousel, and the left and
 * right arrow keys scroll it while this view has key focus. Dispose releases the child controllers
 * and views this view created.
 */
using System;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.Helpers;
using NullGuard;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    public class HomeTabMainView : NSView
    {
        /// <summary>
        /// Gap above the carousel and between each pair of stacked panels, used as the constant of
        /// every Top constraint in AddSubviews.
        /// </summary>
        private const float VerticalPadding = 15f;
        /// <summary>
        /// Leading inset shared by all three panels.
        /// </summary>
        private const float HorizontalPadding = 10f;

        private readonly HomeTabViewModel _homeTabViewModel;

        /// <summary>
        /// Scroll view whose document view is the carousel, so the carousel can be wider than this
        /// view and scroll sideways.
        /// </summary>
        private NSScrollView _delightersContainerView;
        private DelightersCarouselViewController _delightersCarouselViewController;
        private DelightersCarouselView _delightersCarouselView;
        private YourStatsViewController _yourStatsViewController;
        private RecentUploadsViewController _recentUploadsViewController;

        /// <summary>
        /// Rejects a null view model before any subview is built, because AddSubviews reads its
        /// delighters, stats, recent-uploads and ColdBootStatus members.
        /// </summary>
        public HomeTabMainView([AllowNull] HomeTabViewModel homeTabViewModel)
        {
            if (homeTabViewModel == null)
            {
                throw new ArgumentNullException(nameof(homeTabViewModel));
            }

            _homeTabViewModel = homeTabViewModel;
            // Position comes from constraints set by the parent, not from an autoresizing mask.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "HomeTabMainView";
            WantsLayer = true;
            this.SetBackgroundColor(UIExtensions.WindowChromeColor);
            AddSubviews();
        }

        /// <summary>
        /// Width follows the superview, and height is the content stack or the superview height,
        /// whichever is larger.
        /// </summary>
        public override CGSize IntrinsicContentSize
        {
            get
            {
                nfloat intrinsicHeight = 0;
                nfloat intrinsicWidth = 0;
                intrinsicWidth += Superview.Frame.Width;
                // Recent uploads count for at least 229 points even when their own intrinsic
                // height is smaller.
                var recentUploadsViewHeight = Math.Max(_recentUploadsViewController.View.IntrinsicContentSize.Height, 229);
                // Carousel and stats heights are read from their current frames, so the result
                // reflects the last layout pass.
                var containerHeight = ((_delightersCarouselView.Frame.Height) + (_yourStatsViewController.View.Frame.Height) + (recentUploadsViewHeight));
                containerHeight += 60;
                // Example: carousel 220 plus stats 220 plus recent uploads 100 raised to 229 is
                // 669, plus 60 gives 729. In a 600-point superview the height is 729, and in a
                // 900-point one it is 900.
                intrinsicHeight += (nfloat)Math.Max(containerHeight, Superview.Frame.Height);
                return new CGSize(intrinsicWidth, intrinsicHeight);
            }
        }

        /// <summary>
        /// The argument is only checked for null. The carousel is loaded from the view model's
        /// StoryInfos collection, which is the same collection the controller passes in.
        /// </summary>
        public void RefreshDelighters([AllowNull] SortedObservableCollection<StoryInfo> storyInfos)
        {
            if (storyInfos == null)
            {
                throw new ArgumentNullException(nameof(storyInfos));
            }

            _delightersCarouselView.Load(_homeTabViewModel.DelightersViewModel.StoryInfos);
        }

        /// <summary>
        /// A null ThisDayInfo is accepted and handed straight to the carousel.
        /// </summary>
        public void RefreshDelighters([CanBeNull] ThisDayInfo thisDayInfo)
        {
            _delightersCarouselView.Load(thisDayInfo);
        }

        /// <summary>
        /// Builds the three child controllers, adds their views, and pins them top to bottom. The
        /// carousel container sits 15 points below the top, stats 15 below the container, and
        /// recent uploads 15 below stats.
        /// </summary>
        private void AddSubviews()
        {
            _delightersCarouselViewController = new DelightersCarouselViewController(_homeTabViewModel.DelightersViewModel);
            _delightersCarouselView = _delightersCarouselViewController.View;

            _delightersContainerView = new ControlledScrollView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ScrollerStyle = NSScrollerStyle.Overlay,
                DrawsBackground = false,
                AutohidesScrollers = true,
                HasHorizontalScroller = true,
                VerticalScrollElasticity = NSScrollElasticity.None,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                HasVerticalScroller = false,
                Identifier = "_delightersContainerView",
                DocumentView = _delightersCarouselView
            };

            _delightersContainerView.BackgroundColor = UIExtensions.WindowChromeColor;

            _yourStatsViewController = new YourStatsViewController(_homeTabViewModel.ColdBootStatus, _homeTabViewModel.YourStatsViewModel);
            var yourStatsView = _yourStatsViewController.View;

            _recentUploadsViewController = new RecentUploadsViewController(_homeTabViewModel.RecentUploadsViewModel);
            var recentUploadsView = _recentUploadsViewController.View;

            // Views are added before the constraints that link them to this view and to each
            // other, since such constraints need a shared ancestor.
            AddSubview(_delightersContainerView);
            AddSubview(yourStatsView);
            AddSubview(recentUploadsView);

            // The carousel container and stats panel get a fixed height of 220. Recent uploads has
            // no height or bottom constraint, so its height comes from its own content, which is
            // what IntrinsicContentSize reads.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_delightersContainerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, VerticalPadding),
                NSLayoutConstraint.Create(_delightersContainerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, HorizontalPadding),
                NSLayoutConstraint.Create(_delightersContainerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_delightersContainerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 220),

                NSLayoutConstraint.Create(yourStatsView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _delightersContainerView, NSLayoutAttribute.Bottom, 1, VerticalPadding),
                NSLayoutConstraint.Create(yourStatsView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, HorizontalPadding),
                NSLayoutConstraint.Create(yourStatsView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -10), // 10 is the width of the scrollbar on the right.
                NSLayoutConstraint.Create(yourStatsView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 220),

                NSLayoutConstraint.Create(recentUploadsView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, yourStatsView, NSLayoutAttribute.Bottom, 1, VerticalPadding),
                NSLayoutConstraint.Create(recentUploadsView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, HorizontalPadding),
                NSLayoutConstraint.Create(recentUploadsView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -10) // 10 is the width of the scrollbar on the right.
            });
        }

        /// <summary>
        /// Flipped coordinates put the origin at the top-left, so y grows downward, matching the
        /// top-down stacking.
        /// </summary>
        public override bool IsFlipped => true;

        /// <summary>
        /// Receives keys only while this view is first responder, which the controller arranges in
        /// ViewDidAppear.
        /// </summary>
        public override void KeyDown([AllowNull] NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            // Left and right arrows scroll the carousel backward or forward and stop there without
            // calling base. Every other key goes to base, which passes it along the responder
            // chain.
            switch ((NSKey)theEvent.KeyCode)
            {
                case NSKey.LeftArrow:
                    _delightersCarouselView?.Scroll(NavDirection.Backward);
                    theEvent?.Dispose();
                    break;
                case NSKey.RightArrow:
                    _delightersCarouselView?.Scroll(NavDirection.Forward);
                    theEvent?.Dispose();
                    break;
                default:
                    base.KeyDown(theEvent);
                    break;
            }
        }

        /// <summary>
        /// Children are disposed only when disposing is true, but the fields are cleared in both
        /// cases. KeyDown's null-conditional calls then do nothing after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _delightersContainerView?.Dispose();
                _delightersCarouselView?.Dispose();
                _delightersCarouselViewController?.Dispose();
                _yourStatsViewController?.Dispose();
                _recentUploadsViewController?.Dispose();
            }

            _delightersCarouselViewController = null;
            _delightersContainerView = null;
            _yourStatsViewController = null;
            _delightersCarouselView = null;
            _recentUploadsViewController = null;

            base.Dispose(disposing);
        }
    }
}

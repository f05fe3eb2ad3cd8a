/*
 * Builds a rounded stats panel with a fixed 40-point header and a centred loading spinner, then
 * fills the area under the header with up to four equal-width cards or a single cold-boot view.
 * Each card method disposes any card of its kind, creates a new one and calls
 * RefreshMainViewConstraints, which rebuilds every card constraint from whichever card properties
 * are non-null. The spinner is shared state: it spins from construction and whenever
 * CleanUpContentViews runs, and stops once a card is laid out or the cold-boot view is added. The
 * card and cold-boot constraints are kept in fields so they can be removed before a rebuild or
 * cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;

using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.Controls;
using static Amazon.CloudDrive.Resources.Strings;
using static Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    public class YourStatsView : RoundedNSView
    {
        public YourStatsView()
        {
            // Builds the header, title and spinner once, so the panel shows a spinning indicator
            // until a card or the cold-boot view is added.
            Initialize();
        }

        /// <summary>
        /// Each card property is null until its Add method runs and is replaced by a new instance
        /// on every Add call, so a reference held by a caller can point at a disposed view.
        /// </summary>
        public YourStatsContentView YourPlanView { get; private set; }
        public YourStatsContentView PhotosCountView { get; private set; }
        public YourStatsContentView VideosCountView { get; private set; }
        public YourStatsContentView FunStatsView { get; private set; }

        /// <summary>
        /// Set only by AddColdBootingView, which first clears all cards; the card Add methods do
        /// not remove it.
        /// </summary>
        public ColdBootingView ColdBootingView { get; private set; }

        /// <summary>
        /// Shared by every instance and loaded once when the type is first used; the Add methods
        /// and AggregationCategoryToImage hand out these same objects instead of loading copies.
        /// </summary>
        private static readonly NSImage PlanIcon = NSImage.ImageNamed("your-plan82");
        private static readonly NSImage PhotosCountIcon = NSImage.ImageNamed("photos82");
        private static readonly NSImage VideosCountIcon = NSImage.ImageNamed("videos82");
        private static readonly NSImage PlacesIcon = NSImage.ImageNamed("places82");
        private static readonly NSImage ThingsIcon = NSImage.ImageNamed("things82");
        private static readonly NSImage CalendarIcon = NSImage.ImageNamed("calendar82");

        public void AddorRefreshPlanView([NotNull] string planCardHeader, [NotNull] string planCardSubHeader)
        {
            if (planCardHeader == null) throw new ArgumentNullException(nameof(planCardHeader));
            if (planCardSubHeader == null) throw new ArgumentNullException(nameof(planCardSubHeader));
            // The old card is detached before it is disposed, so the view hierarchy no longer
            // references it when its native object is released.
            YourPlanView?.RemoveFromSuperview();
            YourPlanView?.Dispose();
            YourPlanView = new YourStatsContentView
            {
                Identifier = nameof(YourPlanView),
                Icon = PlanIcon,
                HoverCursor = NSCursor.PointingHandCursor,
                ContentText = planCardHeader,
                ContentTitle = planCardSubHeader
            };
            AddSubview(YourPlanView);
            // Rebuilds the constraints for every card, not only this one, because each card's
            // width depends on how many cards exist.
            RefreshMainViewConstraints();
        }

        /// <summary>
        /// Same replace-then-relayout sequence as AddorRefreshPlanView, with a fixed title and the
        /// caller's text as the content.
        /// </summary>
        public void AddOrRefreshPhotosCountView([NotNull] string photosCountText)
        {
            if (photosCountText == null) throw new ArgumentNullException(nameof(photosCountText));
            PhotosCountView?.RemoveFromSuperview();
            PhotosCountView?.Dispose();
            PhotosCountView = new YourStatsContentView
            {
                Identifier = nameof(PhotosCountView),
                Icon = PhotosCountIcon,
                HoverCursor = NSCursor.PointingHandCursor,
                ContentTitle =   clouddrive_desktop_hometab_photosbackedup,
                ContentText = photosCountText,

            };
            AddSubview(PhotosCountView);
            RefreshMainViewConstraints();
        }

        /// <summary>
        /// Same replace-then-relayout sequence as the photos card, using the videos icon and title.
        /// </summary>
        public void AddOrRefreshVideosCountView([NotNull] string videosCountText)
        {
            if (videosCountText == null) throw new ArgumentNullException(nameof(videosCountText));
            VideosCountView?.RemoveFromSuperview();
            VideosCountView?.Dispose();
            VideosCountView = new YourStatsContentView
            {
                Identifier = nameof(VideosCountView),
                Icon = VideosCountIcon,
                HoverCursor = NSCursor.PointingHandCursor,
                ContentTitle =  clouddrive_desktop_hometab_videosbackedup,
                ContentText = videosCountText
            };
            AddSubview(VideosCountView);
            RefreshMainViewConstraints();
        }

        /// <summary>
        /// Unlike the other cards, no icon is set here, and there is no plan-style refresh path;
        /// RefreshFunStatView updates text in place instead.
        /// </summary>
        public void AddFunStatView([NotNull] string contentTitle, [NotNull] string contentText)
        {
            if (contentTitle == null) throw new ArgumentNullException(nameof(contentTitle));
            if (contentText == null) throw new ArgumentNullException(nameof(contentText));
            FunStatsView?.RemoveFromSuperview();
            FunStatsView?.Dispose();
            FunStatsView = new YourStatsContentView
            {
                Identifier = nameof(FunStatsView),
                HoverCursor = NSCursor.PointingHandCursor,
                ContentTitle = contentTitle,
                ContentText = contentText
            };
            AddSubview(FunStatsView);
            RefreshMainViewConstraints();

        }

        public void RefreshFunStatView([NotNull] string contentTitle, [NotNull] string contentText)
        {
            if (contentTitle == null) throw new ArgumentNullException(nameof(contentTitle));
            if (contentText == null) throw new ArgumentNullException(nameof(contentText));
            // Does nothing when no fun-stat card exists; it keeps the current instance and its
            // constraints and only swaps the two text values, so no relayout happens.
            if (FunStatsView == null) return;
            FunStatsView.ContentTitle = contentTitle;
            FunStatsView.ContentText = contentText;
        }

        public void AddColdBootingView()
        {
            // Removes all cards and their constraints first; this also restarts the spinner, which
            // is stopped again once the cold-boot view is in place.
            CleanUpContentViews();
            ColdBootingView = new ColdBootingView();
            ColdBootingView.SetBackgroundColor(NSColor.Clear);
            AddSubview(ColdBootingView);
            // Pins the cold-boot view to the full width and to the space between the header's
            // bottom and this view's bottom, with no inset, unlike the 17.5-point inset the cards
            // use.
            _coldBootViewConstraints = new []
            {
                NSLayoutConstraint.Create(ColdBootingView,NSLayoutAttribute.Leading, NSLayoutRelation.Equal,this,NSLayoutAttribute.Leading,1,0),
                NSLayoutConstraint.Create(ColdBootingView,NSLayoutAttribute.Top,NSLayoutRelation.Equal,_headerView,NSLayoutAttribute.Bottom,1,0),
                NSLayoutConstraint.Create(ColdBootingView,NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,this,NSLayoutAttribute.Bottom,1,0),
                NSLayoutConstraint.Create(ColdBootingView,NSLayoutAttribute.Trailing,NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing,1.0f,0)
            };
            // The array is kept so CleanUpContentViews can remove exactly these constraints later.
            AddConstraints(_coldBootViewConstraints);
            _loadingViewIndicator.StopAnimation(this);
            NeedsDisplay = true;
        }

        /// <summary>
        /// Starts the spinner, then removes card constraints before the cards, then the cold-boot
        /// constraints before that view, leaving every content field null so the panel shows only
        /// the header and the spinning indicator.
        /// </summary>
        public void CleanUpContentViews()
        {
            _loadingViewIndicator.StartAnimation(this);
            // Null when no card layout has been built or after a previous cleanup, so the removal
            // is skipped.
            if (_mainViewConstraints != null)
                RemoveConstraints(_mainViewConstraints.ToArray());
            _mainViewConstraints = null;
            YourPlanView?.RemoveFromSuperview();
            PhotosCountView?.RemoveFromSuperview();
            VideosCountView?.RemoveFromSuperview();
            FunStatsView?.RemoveFromSuperview();
            YourPlanView?.Dispose();
            PhotosCountView?.Dispose();
            VideosCountView?.Dispose();
            FunStatsView?.Dispose();
            YourPlanView = null;
            PhotosCountView = null;
            VideosCountView = null;
            FunStatsView = null;

            // Set only while the cold-boot view is shown; removing it first keeps no constraint
            // pointing at the view about to be disposed.
            if (_coldBootViewConstraints != null)
                    RemoveConstraints(_coldBootViewConstraints);
            _coldBootViewConstraints = null;
            ColdBootingView?.RemoveFromSuperview();
            ColdBootingView?.Dispose();
            ColdBootingView = null;
        }

        /// <summary>
        /// Location, Time and Things map to the places, calendar and things icons; any other
        /// category value falls back to the plan icon.
        /// </summary>
        public static NSImage AggregationCategoryToImage(AggregationCategory category)
        {
            switch (category)
            {
                case AggregationCategory.Location:
                    return PlacesIcon;
                case AggregationCategory.Time:
                    return CalendarIcon;
                case AggregationCategory.Things:
                    return ThingsIcon;
            }
            return PlanIcon;
        }

        /// <summary>
        /// Lays the non-null cards out left to right in the order plan, photos, videos, fun stat,
        /// each spanning from 17.5 points below the header to 17.5 points above this view's bottom.
        /// </summary>
        private void RefreshMainViewConstraints()
        {
            // The first call creates the list; later calls remove the previously added constraints
            // from this view before the list is emptied and refilled.
            if (_mainViewConstraints != null)
                RemoveConstraints(_mainViewConstraints.ToArray());
            else
                _mainViewConstraints = new List<NSLayoutConstraint>();
                        
            _mainViewConstraints.Clear();
            // Kept as a float so 1 / viewCount is floating-point division; with an integer count,
            // 1 / 3 would give 0 and collapse every card width.
            float viewCount = 0;
            if (YourPlanView != null) viewCount ++;
            if (PhotosCountView != null) viewCount ++;
            if (VideosCountView != null) viewCount ++;
            if (FunStatsView != null) viewCount ++;
            // With no cards the old constraints are already removed and the list is left empty,
            // and the spinner is not stopped.
            if (viewCount <= 0) return;
            _loadingViewIndicator.StopAnimation(this);
            // Each card gets this fraction of the panel width; with three cards, 1 / 3 gives about
            // 0.333, so each card is a third as wide as the panel.
            var mainWidthMultiplier = 1 / viewCount;

            // The plan card, when present, is always the leftmost card and starts at this view's
            // leading edge.
            if (YourPlanView != null)
                _mainViewConstraints.AddRange(new []
                {
                    NSLayoutConstraint.Create(YourPlanView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this,NSLayoutAttribute.Leading,1,0),
                    NSLayoutConstraint.Create(YourPlanView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1,17.5f),
                    NSLayoutConstraint.Create(YourPlanView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom,1, -17.5f),
                    NSLayoutConstraint.Create(YourPlanView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, this,NSLayoutAttribute.Width,mainWidthMultiplier,0),
                });

            // The cast to NSObject gives both operands of ?? a common type, so the photos card
            // starts at the plan card's trailing edge when a plan card exists and at this view's
            // leading edge otherwise.
            if (PhotosCountView != null)
                _mainViewConstraints.AddRange(new[]
                {
                    NSLayoutConstraint.Create(PhotosCountView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, (NSObject)YourPlanView ?? this, YourPlanView != null ? NSLayoutAttribute.Trailing : NSLayoutAttribute.Leading,1,0),
                    NSLayoutConstraint.Create(PhotosCountView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom,1,17.5f),
                    NSLayoutConstraint.Create(PhotosCountView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom,1, -17.5f),
                    NSLayoutConstraint.Create(PhotosCountView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, this,NSLayoutAttribute.Width,mainWidthMultiplier,0),
                });

            // The videos card's leading edge is tied to the photos card's trailing edge.
            if (VideosCountView != null)
                _mainViewConstraints.AddRange(new[]
                {
                    NSLayoutConstraint.Create(VideosCountView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, PhotosCountView,NSLayoutAttribute.Trailing,1,0),
                    NSLayoutConstraint.Create(VideosCountView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom,1,17.5f),
                    NSLayoutConstraint.Create(VideosCountView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom,1,-17.5f),
                    NSLayoutConstraint.Create(VideosCountView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, this,NSLayoutAttribute.Width,mainWidthMultiplier,0),
                });

            // The fun-stat card's leading edge is tied to the videos card's trailing edge.
            if (FunStatsView != null)
                _mainViewConstraints.AddRange(new[]
                {
                    NSLayoutConstraint.Create(FunStatsView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, VideosCountView,NSLayoutAttribute.Trailing,1,0),
                    NSLayoutConstraint.Create(FunStatsView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom,1,17.5f),
                    NSLayoutConstraint.Create(FunStatsView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom,1,-17.5f),
                    NSLayoutConstraint.Create(FunStatsView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, this,NSLayoutAttribute.Width,mainWidthMultiplier,0)
                });

            // The list is copied to an array for AddConstraints, while the list itself is kept for
            // removal on the next refresh.
            AddConstraints(_mainViewConstraints.ToArray());
            NeedsDisplay = true;
        }

        /// <summary>
        /// The header strip is held so cards and the cold-boot view can anchor their tops to its
        /// bottom edge.
        /// </summary>
        private AppKit.NSView _headerView;
        private AppKit.NSBox _headerBox;
        private NSTextField _yourStatsTitleView;
        /// <summary>
        /// Started at construction and in CleanUpContentViews, stopped when cards are laid out or
        /// the cold-boot view is added.
        /// </summary>
        private ColoredProgressIndicator _loadingViewIndicator;
        private NSShadow _shadow;

        /// <summary>
        /// Null until the first card layout and again after CleanUpContentViews; otherwise holds
        /// the constraints currently added for the cards.
        /// </summary>
        private List<NSLayoutConstraint> _mainViewConstraints;
        private NSLayoutConstraint[] _coldBootViewConstraints;

        private void Initialize()
        {
            // With the autoresizing mask not turned into constraints, the containing view must
            // position this panel with explicit constraints.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = nameof(YourStatsView);
            // All four corners use the same radius of 16 through LayoutParams.FromLTRB.
            CornerRadius = LayoutParams.FromLTRB(16);
            BackgroundColor = WindowChromeLightColor;
            StrokeWidth = 0.5f;
            // The shadow is kept in a field as well, so Dispose can release it.
            Shadow = _shadow = new NSShadow
            {
                ShadowBlurRadius = 2,
                ShadowOffset = new CGSize(0, -4),
                ShadowColor = DefaultShadowColor
            };
            AddBaseViews();
        }

        private void AddBaseViews()
        {
            // The header is itself a RoundedNSView with its own corner settings and the darker
            // chrome colour, laid over the top of the panel.
            _headerView = new RoundedNSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_headerView),
                CornerRadius = new LayoutParams {T = 0, R = 0, L = 16, B = 16},
                BackgroundColor = WindowChromeDarkColor,
                StrokeWidth = 0,
            };

            // A 1-point box of the header colour is pinned along the header's bottom edge across
            // its full width.
            _headerBox = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = WindowChromeDarkColor,
                BorderColor = WindowChromeDarkColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom,
                Identifier = nameof(_headerBox)
            };

            _yourStatsTitleView = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(14),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_yourStatsTitleView),
                TextColor = WhiteButtonColor,
                StringValue = clouddrive_desktop_hometab_yourphotostats,
            };
            _headerView.AddSubview(_yourStatsTitleView);
            _headerView.AddSubview(_headerBox);
            _loadingViewIndicator = new ColoredProgressIndicator();
            _loadingViewIndicator.SetColor(WindowChromeDarkColor);
            // The spinner is running before any content exists, so the panel shows a loading state
            // from construction onward.
            _loadingViewIndicator.StartAnimation(this);

            AddSubview(_headerView);
            AddSubview(_loadingViewIndicator);

            // Header: pinned to the top, leading and trailing edges at a fixed height of 40.
            // Title: centred in the header. Spinner: 35 by 35 and centred in the whole panel, so
            // it can sit behind cards once they are added.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Height,NSLayoutRelation.Equal,null,NSLayoutAttribute.NoAttribute,1,40),

                NSLayoutConstraint.Create(_yourStatsTitleView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterX,1,0),
                NSLayoutConstraint.Create(_yourStatsTitleView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Leading,1,0),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Trailing,1,0),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom,1,0),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Height,NSLayoutRelation.Equal,null,NSLayoutAttribute.NoAttribute,1,1),

                NSLayoutConstraint.Create(_loadingViewIndicator,NSLayoutAttribute.CenterX,NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX,1,0),
                NSLayoutConstraint.Create(_loadingViewIndicator,NSLayoutAttribute.CenterY,NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1,0),
                NSLayoutConstraint.Create(_loadingViewIndicator,NSLayoutAttribute.Width,NSLayoutRelation.Equal,null,NSLayoutAttribute.NoAttribute,1,35),
                NSLayoutConstraint.Create(_loadingViewIndicator,NSLayoutAttribute.Height,NSLayoutRelation.Equal,null,NSLayoutAttribute.NoAttribute,1,35)
            });
        }

        /// <summary>
        /// The base views are released only when disposing is true, but the fields are cleared in
        /// both cases. CleanUpContentViews uses the spinner, so it is called before the spinner is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _shadow?.Dispose();
                _headerView?.Dispose();
                _headerBox?.Dispose();
                _yourStatsTitleView?.Dispose();
                CleanUpContentViews();
                _loadingViewIndicator?.Dispose();
            }
            _shadow = null;
            _headerView = null;
            _headerBox = null;
            _yourStatsTitleView = null;
            _loadingViewIndicator = null;
            base.Dispose(disposing);
        }
    }
}

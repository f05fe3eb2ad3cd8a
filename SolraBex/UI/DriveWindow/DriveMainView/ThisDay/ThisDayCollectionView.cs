/*
 * Lays out the strip beneath the photo: a caption text field at the left, the photo thumbnail
 * collection along the bottom, and the year menu inside a scroll view to the right of the caption.
 * Initialize receives the three views, which are built by the owning controller, and must be
 * called before the view is shown. All layout comes from constraints, since the view switches off
 * autoresizing translation in Initialize.
 */
using System;
using System.Reactive.Disposables;
using Amazon.CloudDrive.UI.Controls;
using ReactiveUI;
using AppKit;
using Foundation;
using CoreGraphics;
using Amazon.CloudDrive.UI.Utilities;


namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	public class ThisDayCollectionView : NSView
	{
		private NSScrollView _thisDaysContainerView;

		public ThisDayCollectionView()
		{
			WantsLayer = true;
			Layer.BackgroundColor = NSColor.Black.CGColor;
		}

		public void Initialize(ThisDayPhotoCollectionView thisDayPhotoCollectionView, ThisDayYearMenuView thisDayYearMenuView, NSTextField thisDayTextView)
		{
			if (thisDayPhotoCollectionView == null)
				throw new ArgumentNullException("thisDayPhotoCollectionView", "[NullGuard] thisDayPhotoCollectionView is null.");
			if (thisDayYearMenuView == null)
				throw new ArgumentNullException("thisDayYearMenuView", "[NullGuard] thisDayYearMenuView is null.");
			if (thisDayTextView == null)
				throw new ArgumentNullException("thisDayTextView", "[NullGuard] thisDayTextView is null.");

			TranslatesAutoresizingMaskIntoConstraints = false;
			// The scroll view holds the year menu as its document view. Both scrollers are turned
			// off and scroll elasticity is disabled in both directions.
			_thisDaysContainerView = new ControlledScrollView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				ScrollerStyle = NSScrollerStyle.Overlay,
				DrawsBackground = false,
				AutohidesScrollers = true,
				HasHorizontalScroller = false,
				VerticalScrollElasticity = NSScrollElasticity.None,
				HorizontalScrollElasticity = NSScrollElasticity.None,
				HasVerticalScroller = false,
				Identifier = "_thisDaysContainerView",
				DocumentView = thisDayYearMenuView
			};

			// text view 
			AddSubview(thisDayTextView);
			// The caption is inset 10 points from the left edge and anchored above the photo strip
			// with a -10 offset.
			AddConstraints(
				thisDayTextView
					.SameLeadingAs(this)
					.Plus(10),
				thisDayTextView
					.Above(thisDayPhotoCollectionView)
					.Plus(-10)
				);

			// photos
			AddSubview(thisDayPhotoCollectionView);
			// The photo strip is inset 10 points on each side, fixed at 78 points high and flush
			// with the bottom.
			AddConstraints(
				thisDayPhotoCollectionView
					.SameLeadingAs(this)
					.Plus(10),
				thisDayPhotoCollectionView
					.SameTrailingAs(this)
					.Plus(-10),
				thisDayPhotoCollectionView
					.WithHeight(78),
				thisDayPhotoCollectionView
					.SameBottomAs(this)
				);

			// year menu
			AddSubview(_thisDaysContainerView);
			// The year menu starts 5 points right of the caption, runs to the right edge, is 40
			// points high and is vertically centered on the caption.
			AddConstraints(
				_thisDaysContainerView
					.ToTheRightOf(thisDayTextView)
					.Plus(5),
				_thisDaysContainerView
					.SameTrailingAs(this),
				_thisDaysContainerView
					.WithHeight(40),
				_thisDaysContainerView
					.CenteredVertically(thisDayTextView)
				);
		}
	}
}

/*
 * Full photo screen: a 126-point strip at the bottom, the photo web view above it with 60-point
 * side margins, and left and right button columns filling those margins. The Add methods must run
 * in this order: collection view, web view, buttons. Each one constrains against views created by
 * the earlier ones: the web view sits above the strip, and the buttons sit beside the web view.
 * The button click streams are set only by AddButtonViews. Previous and next selection is
 * forwarded down to the strip's controller.
 */
using System;
using System.Reactive;
using CoreGraphics;
using AppKit;
using Amazon.CloudDrive.Helpers;
using ReactiveUI;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	public class ThisDayPhotoView : NSView
	{
		private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;

		private PhotoDisplayWebView _photoDisplayWebView;
		private PhotoDisplayWebViewController _photoDisplayWebViewController;

		private ThisDayCollectionViewController _thisDayCollectionViewController;
		private ThisDayCollectionView _thisDayCollectionView;

		private ThisDayPhotoLeftButtonView _thisDayPhotoLeftButtonView;
		/// <summary>
		/// Null until AddButtonViews copies the streams from the left button view.
		/// </summary>
		public IObservable<Unit> BackButtonClick;
		public IObservable<Unit> PreviousButtonClick;

		private ThisDayPhotoRightButtonView _thisDayPhotoRightButtonView;
		/// <summary>
		/// Null until AddButtonViews copies it from the right button view.
		/// </summary>
		public IObservable<Unit> NextButtonClick;

		public ThisDayPhotoView(ThisDayPhotoViewModel thisDayPhotoViewModel)
		{
			if (thisDayPhotoViewModel == null)
				throw new ArgumentNullException("thisDayPhotoViewModel", "[NullGuard] thisDayPhotoViewModel is null.");
			_thisDayPhotoViewModel = thisDayPhotoViewModel;

			WantsLayer = true;
			Layer.BackgroundColor = NSColor.Black.CGColor;
			TranslatesAutoresizingMaskIntoConstraints = false;
		}

		public void AddWebView()
		{
			_photoDisplayWebViewController = new PhotoDisplayWebViewController(_thisDayPhotoViewModel);
			_photoDisplayWebView = _photoDisplayWebViewController.View;

			AddSubview(_photoDisplayWebView);
			// Top-aligned, inset 60 points on each side, with its bottom anchored above the strip
			// by a -5 offset. The strip must already exist, so AddThisDayCollectionView has to run
			// first.
			AddConstraints(new[]
			{
				_photoDisplayWebView
					.SameTopAs(this),
				_photoDisplayWebView
					.SameLeadingAs(this)
					.Plus(60),
				_photoDisplayWebView
					.SameTrailingAs(this)
					.Plus(-60),
				_photoDisplayWebView
					.Above(_thisDayCollectionView)
					.Plus(-5)
			});
		}

		public void AddThisDayCollectionView()
		{
			_thisDayCollectionViewController = new ThisDayCollectionViewController(_thisDayPhotoViewModel);
			_thisDayCollectionView = _thisDayCollectionViewController.View;

			AddSubview(_thisDayCollectionView);
			// The strip spans the full width at a fixed 126 points, flush with the bottom. The
			// 78-point photo strip inside it is part of that height.
			AddConstraints(new[]
			{
				_thisDayCollectionView
					.SameLeadingAs(this),
				_thisDayCollectionView
					.SameTrailingAs(this),
				_thisDayCollectionView
					.WithHeight(126),
				_thisDayCollectionView
					.SameBottomAs(this)
			});
		}

		public void AddButtonViews()
		{
			_thisDayPhotoLeftButtonView = new ThisDayPhotoLeftButtonView(_thisDayPhotoViewModel);
			AddSubview(_thisDayPhotoLeftButtonView);
			// The left column runs from the left edge to the web view, and from the top down to
			// just above the strip.
			AddConstraints(new[]
			{
				_thisDayPhotoLeftButtonView
					.SameLeadingAs(this),
				_thisDayPhotoLeftButtonView
					.ToTheLeftOf(_photoDisplayWebView),
				_thisDayPhotoLeftButtonView
					.SameTopAs(this),
				_thisDayPhotoLeftButtonView
					.Above(_thisDayCollectionView)
					.Plus(-5)
			});

			_thisDayPhotoRightButtonView = new ThisDayPhotoRightButtonView(_thisDayPhotoViewModel);
			AddSubview(_thisDayPhotoRightButtonView);
			AddConstraints(new[]
			{
				_thisDayPhotoRightButtonView
					.ToTheRightOf(_photoDisplayWebView),
				_thisDayPhotoRightButtonView
					.SameTrailingAs(this),
				_thisDayPhotoRightButtonView
					.SameTopAs(this),
				_thisDayPhotoRightButtonView
					.Above(_thisDayCollectionView)
					.Plus(-5)
			});

			// Copied only after both button views exist. Anything that reads these fields earlier
			// gets null.
			BackButtonClick = _thisDayPhotoLeftButtonView.BackButtonClick;
			PreviousButtonClick = _thisDayPhotoLeftButtonView.PreviousButtonClick;
			NextButtonClick = _thisDayPhotoRightButtonView.NextButtonClick;
		}

		/// <summary>
		/// Requires AddThisDayCollectionView to have run, because it uses the controller that
		/// method creates.
		/// </summary>
		public void SelectPreviousPhoto()
		{
			_thisDayCollectionViewController.SelectPreviousPhoto();
		}

		public void SelectNextPhoto()
		{
			_thisDayCollectionViewController.SelectNextPhoto();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_photoDisplayWebView?.Dispose();
				_thisDayCollectionView?.Dispose();
				_thisDayPhotoLeftButtonView?.Dispose();
				_thisDayPhotoRightButtonView?.Dispose();
			}

			// Nulled in both dispose paths.
			_photoDisplayWebView = null;
			_thisDayCollectionView = null;
			_thisDayPhotoLeftButtonView = null;
			_thisDayPhotoRightButtonView = null;
			base.Dispose(disposing);
		}
	}
}

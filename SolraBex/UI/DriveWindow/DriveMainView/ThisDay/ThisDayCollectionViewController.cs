/*
 * Builds the strip under the photo. The photo collection controller and the year menu controller
 * share one view model, and their views plus a caption field are passed to a
 * ThisDayCollectionView. Previous and next selection requests from the parent are forwarded to the
 * photo collection controller. The caption must exist before Initialize runs, which is why
 * AddTextView is called before the view is created.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	public class ThisDayCollectionViewController : NSViewController
	{
		private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;

		private ThisDayPhotoCollectionViewController _thisDayPhotoCollectionViewController;
		private ThisDayPhotoCollectionView _thisDayPhotoCollectionView;

		private ThisDayYearMenuViewController _thisDayYearMenuViewController;
		private ThisDayYearMenuView _thisDayYearMenuView;

		private NSTextField _thisDayTextView;

		public ThisDayCollectionViewController(ThisDayPhotoViewModel thisDayPhotoViewModel)
		{
			if (thisDayPhotoViewModel == null)
				throw new ArgumentNullException("thisDayPhotoViewModel", "[NullGuard] thisDayPhotoViewModel is null.");
			_thisDayPhotoViewModel = thisDayPhotoViewModel;

			_thisDayPhotoCollectionViewController = new ThisDayPhotoCollectionViewController(_thisDayPhotoViewModel);
			_thisDayYearMenuViewController = new ThisDayYearMenuViewController(_thisDayPhotoViewModel);

			_thisDayPhotoCollectionView = _thisDayPhotoCollectionViewController.View;
			_thisDayYearMenuView = _thisDayYearMenuViewController.View;

			// Must run before Initialize, which throws if the caption is null.
			AddTextView();

			base.View = new ThisDayCollectionView();
			View = base.View as ThisDayCollectionView;
			View.Initialize(_thisDayPhotoCollectionView, _thisDayYearMenuView, _thisDayTextView);
		}

		public new ThisDayCollectionView View { get; private set; }

		private void AddTextView()
		{
			// The caption is the localized prefix, then the abbreviated month name in the current
			// culture, then the day. For example, month 3 and day 14 end in "Mar 14" under an
			// English culture. GetAbbreviatedMonthName accepts only months 1 to 13 and throws
			// otherwise.
			_thisDayTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				WantsLayer = true,
				Bordered = false,
				Editable = false,
				Alignment = NSTextAlignment.Right,
				BackgroundColor = UIExtensions.ThisDayPhotoCollectionBackground,
				Selectable = false,
				TextColor = NSColor.White,
				Font = NSFont.SystemFontOfSize(14f),
				Identifier = "_thisDayTextView",
				StringValue = $"{Strings.clouddrive_desktop_statuspopup_notification_thisdaymemoriesfrom} {CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(_thisDayPhotoViewModel.ThisDayInfo.Month)} {_thisDayPhotoViewModel.ThisDayInfo.Day}"
			};
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The container is disposed first, then the caption and the two child views it
				// hosted.
				View?.Dispose();
				_thisDayTextView?.Dispose();

				_thisDayYearMenuView?.Dispose();
				_thisDayPhotoCollectionView?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Passed straight through. The photo collection controller handles the first and last
		/// photo.
		/// </summary>
		public void SelectPreviousPhoto()
		{
			_thisDayPhotoCollectionViewController.SelectPreviousPhoto();
		}

		public void SelectNextPhoto()
		{
			_thisDayPhotoCollectionViewController.SelectNextPhoto();
		}
	}
}

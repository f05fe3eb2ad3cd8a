/*
 * Top-level controller for the photo screen. It builds ThisDayPhotoView in the required order
 * (strip, web view, buttons) and routes button clicks on the main thread: back runs the view
 * model's close command, and previous and next call the view's selection methods. All
 * subscriptions are collected in _scope.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	public class ThisDayPhotoViewController : NSViewController
	{
		private CompositeDisposable _scope;
		private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;
		public ThisDayPhotoViewController(ThisDayPhotoViewModel thisDayPhotoViewModel)
		{
			if (thisDayPhotoViewModel == null)
				throw new ArgumentNullException("thisDayPhotoViewModel", "[NullGuard] thisDayPhotoViewModel is null.");
			_scope = new CompositeDisposable();
			_thisDayPhotoViewModel = thisDayPhotoViewModel;
			base.View = new ThisDayPhotoView(_thisDayPhotoViewModel);
			View = base.View as ThisDayPhotoView;
			// Order matters, because the web view and the buttons constrain against views added
			// earlier.
			View.AddThisDayCollectionView();
			View.AddWebView();
			View.AddButtonViews();
			WireClickEvents();
		}

		private void WireClickEvents()
		{
			// Subscribed after AddButtonViews, when the streams are no longer null.
			View.BackButtonClick
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ =>
				{
					_thisDayPhotoViewModel.CloseThisDayViewCommand.Execute(null);
				}).WithScope(_scope);

			View.PreviousButtonClick
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ => 
				{
					View.SelectPreviousPhoto();
				}).WithScope(_scope);

			View.NextButtonClick
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ =>
				{
					View.SelectNextPhoto();
				}).WithScope(_scope);
		}

		public new ThisDayPhotoView View { get; private set; }
	}
}

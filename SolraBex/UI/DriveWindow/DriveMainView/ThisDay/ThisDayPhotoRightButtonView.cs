/*
 * Builds the right-hand control strip for the this-day photo view: a single next-photo toggle
 * button centred in the view. Its clicks are exposed as an observable, and its visibility is
 * driven by the view model's ToggleNextPhotoButton stream on the main thread. The button is
 * created before the subscription whose callback sets it, and that subscription is held in a scope
 * disposed with the view.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	[UsedImplicitly]
	public class ThisDayPhotoRightButtonView : AppKit.NSView
	{
		private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;
		private CompositeDisposable _scope;

		private DriveButton _nextPhotoButton;

		public ThisDayPhotoRightButtonView([NotNull] ThisDayPhotoViewModel thisDayPhotoViewModel)
		{
			WantsLayer = true;
			_scope = new CompositeDisposable();
			TranslatesAutoresizingMaskIntoConstraints = false;

			_thisDayPhotoViewModel = thisDayPhotoViewModel ?? throw new ArgumentNullException(nameof(thisDayPhotoViewModel));

			AddButtons();
			WireEvents();
		}

		/// <summary>
		/// Returns null after Dispose, since the button field is cleared.
		/// </summary>
		[UsedImplicitly]
		public IObservable<Unit> NextButtonClick => _nextPhotoButton?.AsObservable();

		private void AddButtons()
		{
			_nextPhotoButton = DriveButton.ImageToggleButton(Images.Assets[ImageType.NextArrowGray], Images.Assets[ImageType.NextArrowBlue], new CoreGraphics.CGSize(15, 25));
			AddSubview(_nextPhotoButton);
			AddConstraints(_nextPhotoButton.CenteredOn(this));
		}

		private void WireEvents()
		{
			_thisDayPhotoViewModel.ToggleNextPhotoButton
				.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(hidden => _nextPhotoButton.Hidden = hidden)
				.WithScope(_scope);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_nextPhotoButton?.Dispose();
				_scope?.Dispose();
			}
			_nextPhotoButton = null;
			base.Dispose(disposing);
		}
	}
}

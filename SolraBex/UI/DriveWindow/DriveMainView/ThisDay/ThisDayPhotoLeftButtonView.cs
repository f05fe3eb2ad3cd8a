/*
 * Builds the left-hand control strip for the this-day photo view: a back button pinned near the
 * top-left and a previous-photo toggle button centred vertically on the left edge. Clicks are
 * exposed as observables for the owner to subscribe to. The view model's TogglePreviousPhotoButton
 * stream decides whether the previous button is hidden. The buttons must exist before the
 * subscription is made, and that subscription lives in a disposable scope released in Dispose.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using CoreGraphics;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	[UsedImplicitly]
	public class ThisDayPhotoLeftButtonView : AppKit.NSView
	{
		private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;
		/// <summary>
		/// Holds the view-model subscription; disposing it stops further visibility updates to the
		/// button.
		/// </summary>
		private CompositeDisposable _scope;

		private DriveButton _backButton;
		private DriveButton _previousPhotoButton;

		public ThisDayPhotoLeftButtonView([NotNull] ThisDayPhotoViewModel thisDayPhotoViewModel)
		{
			WantsLayer = true;
			_scope = new CompositeDisposable();
			TranslatesAutoresizingMaskIntoConstraints = false;
			_thisDayPhotoViewModel = thisDayPhotoViewModel ?? throw new ArgumentNullException(nameof(thisDayPhotoViewModel));

			// Order matters: the callback set up in WireEvents writes to _previousPhotoButton, so
			// the buttons are created first.
			AddButtons();
			WireEvents();
		}

		/// <summary>
		/// Yields null once Dispose has cleared the button field.
		/// </summary>
		[UsedImplicitly]
		public IObservable<Unit> BackButtonClick => _backButton?.AsObservable();

		[UsedImplicitly]
		public IObservable<Unit> PreviousButtonClick => _previousPhotoButton?.AsObservable();

		private void AddButtons()
		{
			_backButton = DriveButton.ImageButton(Images.Assets[ImageType.BackArrowGray], new CGSize(22, 18));
			AddSubview(_backButton);
			// The back button sits flush with the leading edge, 10 points below the top.
			AddConstraints(new[]
			{
				AppKit.NSLayoutConstraint.Create(_backButton, AppKit.NSLayoutAttribute.Leading, AppKit.NSLayoutRelation.Equal, this, AppKit.NSLayoutAttribute.Leading, 1, 0),
				AppKit.NSLayoutConstraint.Create(_backButton, AppKit.NSLayoutAttribute.Top, AppKit.NSLayoutRelation.Equal, this, AppKit.NSLayoutAttribute.Top, 1, 10),
			});

			_previousPhotoButton = DriveButton.ImageToggleButton(Images.Assets[ImageType.PreviousArrowGray], Images.Assets[ImageType.PreviousArrowBlue], new CGSize(15, 25));
			AddSubview(_previousPhotoButton);
			AddConstraints(new[]
			{
				AppKit.NSLayoutConstraint.Create(_previousPhotoButton, AppKit.NSLayoutAttribute.Leading, AppKit.NSLayoutRelation.Equal, this, AppKit.NSLayoutAttribute.Leading, 1, 0),
				AppKit.NSLayoutConstraint.Create(_previousPhotoButton, AppKit.NSLayoutAttribute.CenterY, AppKit.NSLayoutRelation.Equal, this, AppKit.NSLayoutAttribute.CenterY, 1, 0),
			});
		}

		private void WireEvents()
		{
			// Each value is a hidden flag; it is moved to the main thread because AppKit views are
			// updated there.
			_thisDayPhotoViewModel.TogglePreviousPhotoButton
				.ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
				.Subscribe(hidden => _previousPhotoButton.Hidden = hidden)
				.WithScope(_scope);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_backButton?.Dispose();
				_previousPhotoButton?.Dispose();
				_scope?.Dispose();
			}
			_backButton = null;
			_previousPhotoButton = null;
			base.Dispose(disposing);
		}
	}
}

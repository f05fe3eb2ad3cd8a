/*
 * Controls the default-folders page. It shows the spinner until the view model stops fetching
 * account info, then builds and fills the page once. After that it keeps each folder's Selected
 * flag and its tile in step in both directions. The first subscription is dropped when the real
 * bindings start, and Dispose releases both sets along with the page.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
	public class ConfigureDefaultFoldersPageViewController : NSViewController
	{
		/// <summary>
		/// Hides the base View with the typed page; both point to the same instance, set in the
		/// constructor.
		/// </summary>
		public new ConfigureDefaultFoldersPage View { get; }

		/// <summary>
		/// Holds every subscription created by WireEvents; it is null until account info has
		/// finished loading.
		/// </summary>
		private CompositeDisposable _scope;

		private readonly IDisposable _baseSubscriptions;

		private readonly FtueWindowViewModel _ftueWindowViewModel;

		public ConfigureDefaultFoldersPageViewController(FtueWindowViewModel ftueWindowViewModel)
		{
			if (ftueWindowViewModel == null)
				throw new ArgumentNullException(nameof(ftueWindowViewModel), "[NullGuard] ftueWindowViewModel is null.");

			_ftueWindowViewModel = ftueWindowViewModel;

			View = new ConfigureDefaultFoldersPage();
			base.View = View;
			View.AddLoadingView();
			_baseSubscriptions = WireBaseEvents();
		}

		private IDisposable WireBaseEvents()
		{
			// Results are moved to the main thread because AppKit views must only be touched
			// there.
			return _ftueWindowViewModel
				.ObservableForPropertyValue(x => x.IsFetchingAccountInfo)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(isFetchingAccountInfo =>
				{
					// The order matters: AddMainView creates the tiles, ConfigureView fills them,
					// and WireEvents comes last because the selection observables are null until
					// the tiles exist.
					if (!isFetchingAccountInfo)
					{ 
						View.AddMainView();
						View.ConfigureView(_ftueWindowViewModel);
						WireEvents();
					}
				});
		}

		private void WireEvents()
		{
			// Ends the IsFetchingAccountInfo watch, so the main view is built only once even if
			// the flag changes again.
			_baseSubscriptions?.Dispose();

			_scope = new CompositeDisposable();

			_ftueWindowViewModel
				.ObservableForPropertyValue(x => x.IsPrimeUser)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(View.UpdateExtraInfo)
				.WithScope(_scope);
			_ftueWindowViewModel
				.ObservableForPropertyValue(x => x.Pictures.Selected)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(View.SetPicturesSelection)
				.WithScope(_scope);

			_ftueWindowViewModel
				.ObservableForPropertyValue(x => x.Movies.Selected)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(View.SetMoviesSelection)
				.WithScope(_scope);

			// A click toggles the view model flag, and that change then comes back through the
			// subscription above to set the tile's Selected state.
			View.PicturesSelectionChanged?
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ => _ftueWindowViewModel.Pictures.Selected = !_ftueWindowViewModel.Pictures.Selected)
				.WithScope(_scope);

			View.MoviesSelectionChanged?
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ => _ftueWindowViewModel.Movies.Selected = !_ftueWindowViewModel.Movies.Selected)
				.WithScope(_scope);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Subscriptions are released before the page is disposed, so no later callback
				// reaches a disposed view.
				_baseSubscriptions?.Dispose();
				_scope?.Dispose();
				View?.Dispose();
			}

			_scope = null;

			base.Dispose(disposing);
		}
	}
}

/*
 * Hosts a BackupScreenView inside a DriveTabItemView and keeps it in line with the backup view
 * model. One subscription merges changes to the aggregated backup transfer state with changes to
 * the selected backup item and, on the main thread, picks which panel the screen shows. The screen
 * view is created and initialized before the subscription is wired, because the handler calls its
 * Show methods. Disposing the controller ends the subscription together with the views.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AppKit;
using Foundation;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup
{
	public class BackupScreenViewController : NSViewController
	{
		/// <summary>
		/// Handle of the merged subscription, kept so Dispose can stop updates.
		/// </summary>
		private readonly IDisposable _subscription;
		private readonly BackupScreenView _backupScreen;

		public BackupScreenViewController(BackupScreenViewModel backupScreenViewModel)
		{
			if (backupScreenViewModel == null)
			{
				throw new ArgumentNullException(nameof(backupScreenViewModel), "[NullGuard] backupScreenViewModel is null.");
			}

			View = new DriveTabItemView();
			View = View as DriveTabItemView;
			_backupScreen = new BackupScreenView();
			// Initialize runs before WireEvents, so the screen's split view exists before any
			// change notification can call a Show method.
			Initialize(backupScreenViewModel);
			_subscription = WireEvents(backupScreenViewModel);
		}

		private IDisposable WireEvents(BackupScreenViewModel backupScreenViewModel)
		{
			// Both sources are reduced to Unit so they can be merged; the handler ignores the
			// payload and re-reads the current values from the view model. ObserveOn moves
			// handling to the main thread, since the handler changes views.
			return
				backupScreenViewModel.GlobalBackupTransferState
					.ObservableForPropertyValue(x => x.AggregatedBackupTransferState)
					.ToUnit()
					.Merge(
						backupScreenViewModel.BackupItemsViewModel
							.ObservableForPropertyValue(x => x.SelectedItem)
							.ToUnit())
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ =>
				{
					// No backups outranks any selection: if the state is NoBackups and an item is
					// still selected, the empty state is shown, not details.
					if (backupScreenViewModel.GlobalBackupTransferState.AggregatedBackupTransferState ==
					    AggregatedBackupTransferState.NoBackups)
					{
						_backupScreen.ShowEmptyStateView(backupScreenViewModel.EmptyBackupStateViewModel);
						return;
					}

					// With backups present, a selected item shows its details; otherwise the blank
					// placeholder is shown.
					if (backupScreenViewModel.BackupItemsViewModel.SelectedItem != null)
					{
						_backupScreen.ShowDetailsView(backupScreenViewModel.BackupItemsViewModel);
						return;
					}

					_backupScreen.ShowBlankView();
				});
		}

		/// <summary>
		/// Pins the screen view to all four edges of the controller's view so it fills the tab.
		/// </summary>
		private void Initialize(BackupScreenViewModel backupScreenViewModel)
		{
			_backupScreen.Initialize(backupScreenViewModel);
			View.AddSubview(_backupScreen);
			View.AddConstraints(new[]{
				NSLayoutConstraint.Create(_backupScreen, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1.0f, 0.0f),
				NSLayoutConstraint.Create(_backupScreen, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1.0f, 0.0f),
				NSLayoutConstraint.Create(_backupScreen, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View ,NSLayoutAttribute.Trailing, 1.0f, 0.0f),
				NSLayoutConstraint.Create(_backupScreen, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1.0f, 0.0f)
			});
		}

		#region IDisposable

		/// <summary>
		/// Disposes the screen, the subscription and the root view only on an explicit dispose
		/// before handing off to the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_backupScreen?.Dispose();
				_subscription?.Dispose();
				View?.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion IDisposable
	}
}

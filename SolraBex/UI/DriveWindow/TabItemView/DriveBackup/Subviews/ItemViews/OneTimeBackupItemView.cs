/*
 * Builds and maintains the right-click menu for a one-time backup item, with entries to view
 * details, clear history, cancel uploads and retry failed uploads. CreateMenu creates the menu
 * items and stores them in fields. InternalWireEvents subscribes to the item's transfer counts and
 * sets each item's Enabled state on the main thread. Dispose tears the menu down.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Resources;
using Splat;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
	public class OneTimeBackupItemView : BackupItemView
	{
		/// <summary>
		/// These fields keep the built menu and its three toggled items so the count subscriptions
		/// and Dispose can reach them after CreateMenu returns.
		/// </summary>
		NSMenu _menu;
		NSMenuItem _clearHistoryItem;
		NSMenuItem _cancelUploadsMenuItem;
		NSMenuItem _retryFailedMenuItem;

		protected override void InternalWireEvents(IBackupItem backupItem, IGlobalBackupTransferState globalBackupTransferState)
		{
			base.InternalWireEvents(backupItem, globalBackupTransferState);

			// Retry is enabled only while failures exist, e.g. FailedCount 3 enables it and 0
			// disables it.
			backupItem.State.Stats
				.ObservableForPropertyValue(x => x.FailedCount)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(failedCount =>
				{
					_retryFailedMenuItem.Enabled = failedCount > 0;
				})
				.WithScope<IDisposable>(Scope);

			// Queued and in-progress changes are merged, and Enabled is recomputed from both counts
			// on any change.
			backupItem.State.Stats
				.ObservableForPropertyValue(x => x.QueuedCount)
				.Merge(backupItem.State.Stats
					.ObservableForPropertyValue(x => x.InProgressCount))
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(queuedOrInProgressItems =>
				{
					_cancelUploadsMenuItem.Enabled = backupItem.State.Stats.QueuedCount > 0 ||
						backupItem.State.Stats.InProgressCount > 0;
				})
				.WithScope<IDisposable>(Scope);

			// Clear history is enabled when any finished item exists, whatever its outcome; e.g.
			// completed 0, canceled 0, failed 2 still enables it.
			backupItem.State.Stats
				.ObservableForPropertyValue(x => x.CompletedCount)
				.Merge(backupItem.State.Stats
					.ObservableForPropertyValue(x => x.CanceledCount))
				.Merge(backupItem.State.Stats
					.ObservableForPropertyValue(x => x.FailedCount))
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ =>
				{
					_clearHistoryItem.Enabled = backupItem.State.Stats.CompletedCount > 0 ||
						backupItem.State.Stats.CanceledCount > 0 ||
						backupItem.State.Stats.FailedCount > 0;
				})
				.WithScope<IDisposable>(Scope);
		}

		protected override void CreateMenu(IBackupItem backupItem)
		{
			// The previous menu is emptied and disposed before a new one is built, so CreateMenu
			// can be called again to rebuild.
			Menu?.RemoveAllItems();
			Menu?.Dispose();

			_menu = new NSMenu();

			var eventService = Locator.Current.GetService<IEventService>();
			// On either early return, the new empty _menu is never assigned to Menu, and the item
			// fields keep whatever they held before.
			if (eventService == null)
			{
				return;
			}

			var oneTimeBackupItem = backupItem as OneTimeBackupItem;
			if (oneTimeBackupItem == null)
			{
				return;
			}

			var viewDetailsMenuItem = new NSMenuItem(
                    Strings.clouddrive_desktop_statuswindow_scheduletab_viewdetails_button,
				(sender, e) => ClickAction?.Invoke()
			);

			_clearHistoryItem = new NSMenuItem(
				Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle,
				(sender, e) => eventService.Publish(new ClearCompletedUploadsIntent())
			);

			// The cancel command is looked up at click time; if none is registered, the click does
			// nothing.
			_cancelUploadsMenuItem = new NSMenuItem(
				Strings.clouddrive_desktop_statuswindow_canceluploadbuttontitle,
				(sender, e) => Locator.Current.GetService<CancelManualUploadsCommand>()?.Execute(null)
			);

			// Retry is limited to this item's ScheduleId, while clear-completed publishes an
			// intent with no item argument.
			_retryFailedMenuItem = new NSMenuItem(
				Strings.clouddrive_desktop_statuswindow_retryfailedbuttontitle,
				(sender, e) => eventService.Publish(new RetryErroredUploadsIntent(backupItem.ScheduleId))
			);

			// Auto-enabling is turned off so AppKit keeps the Enabled values set by the count
			// subscriptions.
			_menu.AutoEnablesItems = false;
			_menu.AddItem(viewDetailsMenuItem);
			_menu.AddItem(NSMenuItem.SeparatorItem);
			_menu.AddItem(_clearHistoryItem);
			_menu.AddItem(_cancelUploadsMenuItem);
			_menu.AddItem(_retryFailedMenuItem);

			Menu = _menu;
		}


		protected override void RefreshSummaryToolTip(string toolTip)
		{
			ToolTip = toolTip;
		}

		/// <summary>
		/// Worker state changes have no effect on this view.
		/// </summary>
		protected override void OnWorkerStateChanged(Infrastructure.State.Workers.AggregatedWorkerState workerState, IBackupTransferState backupTransferState)
		{

		}

		/// <summary>
		/// Items are removed from the menu before each is disposed; the fields are nulled whether
		/// or not disposing is true, then the base cleanup runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_menu?.RemoveAllItems();
				_clearHistoryItem?.Dispose();
				_cancelUploadsMenuItem?.Dispose();
				_retryFailedMenuItem?.Dispose();
				_menu?.Dispose();
			}

			_menu = null;
			_clearHistoryItem = null;
			_cancelUploadsMenuItem = null;
			_retryFailedMenuItem = null;

			base.Dispose(disposing);
		}
    }
}

/*
 * Turns update-available events into either a notification or an update, using _isUpdating as a
 * gate that drops new events while one is pending. With sync-style settings it publishes a toast,
 * throttled by NotifyForUpdateInSeconds. Otherwise, if the drive window is open, it posts to the
 * popup notification center and also shows a toast; if the window is closed, it runs a quiet
 * update straight away. The toast's action button logs metrics and starts an unattended update,
 * and dismissing the toast reopens the gate. UpdateAppAsync holds the gate while the update
 * service runs and shows a failure dialog when the service returns false.
 */
using Autofac;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Events.Notifications;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using JetBrains.Annotations;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Update;
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.DriveWindow;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
	/// <summary>
	/// A handler for UpdateAvailableEvents. When the event is given to this class, this class will put an event into
	/// the NotificationCenter informing listeners that there is a new update available.
	/// </summary>
	public class UpdateAvailableNotificationHandler : CloudDriveEventHandler<UpdateAvailableEvent>
	{
		private readonly IAppUpdateService _appUpdateService;
		private readonly IAppSettings _appSettings;
		private readonly IToastNotificationService _toastNotificationService;
		private readonly IPopupNotificationCenter _notificationCenter;
		private readonly IDriveWindowService _driveWindowService;
		/// <summary>
		/// Set when a notification is shown or an update starts, and cleared when the toast is
		/// dismissed or an update ends.
		/// </summary>
		private bool _isUpdating;
		/// <summary>
		/// Starts as default(DateTimeOffset), the earliest value, so the first throttle check
		/// passes.
		/// </summary>
		private DateTimeOffset _lastUpdateAvailableNotificationShown;

		public UpdateAvailableNotificationHandler(IToastNotificationService toastNotificationService, IPopupNotificationCenter notificationCenter,
			IDriveWindowService driveWindowService, IAppUpdateService appUpdateService, IAppSettings appSettings)
		{
			if (toastNotificationService == null)
			{
				throw new ArgumentNullException("toastNotificationService", "[NullGuard] toastNotificationService is null.");
			}
			if (notificationCenter == null)
			{
				throw new ArgumentNullException("notificationCenter", "[NullGuard] notificationCenter is null.");
			}
			if (driveWindowService == null)
			{
				throw new ArgumentNullException("driveWindowService", "[NullGuard] driveWindowService is null.");
			}
			if (appUpdateService == null)
			{
				throw new ArgumentNullException("appUpdateService", "[NullGuard] appUpdateService is null.");
			}
			if (appSettings == null)
			{
				throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
			}

			_toastNotificationService = toastNotificationService;
			_notificationCenter = notificationCenter;
			_driveWindowService = driveWindowService;
			_appUpdateService = appUpdateService;
			_appSettings = appSettings;
			_isUpdating = false;
		}

		public override void OnNext(UpdateAvailableEvent e)
		{
			if (e == null)
			{
				throw new ArgumentNullException(nameof(e), "[NullGuard] e is null.");
			}
			var settings = e.Settings;

			if (_isUpdating)
			{
				return;
			}

			var toastUpdateAvailableNotificaton = GetToastUpdateAvailableNotificaton(e);

			if (settings.NotifyUpdateForSync)
			{
				// When the toast is throttled the gate stays open, so a later event can still show
				// it once the interval has passed.
				if (ShouldNotifyUpdateAvailable)
				{
					_isUpdating = true;
					_lastUpdateAvailableNotificationShown = DateTimeOffset.Now;
					_toastNotificationService.Publish(toastUpdateAvailableNotificaton);
				}

				return;
			}

			// Closed before the branch so that events arriving while the popup or quiet update is
			// pending are dropped.
			_isUpdating = true;

			if (_driveWindowService.IsOpen)
			{
				_notificationCenter.Publish(new UpdateAvailableNotification(e.Settings));

				_toastNotificationService.Publish(toastUpdateAvailableNotificaton);
			}
			else
			{
				// ContinueWith runs whether the task succeeds or faults, so the gate reopens even
				// if UpdateApp throws and UpdateAppAsync never reaches its own reset.
				UpdateAppAsync(settings, StubInstallerMode.Quiet).ContinueWith(_ => _isUpdating = false);
			}
		}

		private ToastUpdateAvailableNotification GetToastUpdateAvailableNotificaton(UpdateAvailableEvent e)
		{
			var isSync = e.Settings.NotifyUpdateForSync;
			var toastUpdateAvailableNotificaton = new ToastUpdateAvailableNotification()
			{
				Title = isSync ? Strings.clouddrive_desktop_notification_syncupdate_title : string.Format(Strings.clouddrive_desktop_notification_update_title, (int)e.AutoUpdateAfter.TotalMinutes),
				ActionButtonText = isSync ? Strings.clouddrive_desktop_notification_syncupdate_button : Strings.clouddrive_desktop_notification_update_button,
				Message = isSync ? Strings.clouddrive_desktop_notification_syncupdate_message : Strings.clouddrive_desktop_notification_update_message,
				Priority = ToastNotificationPriority.High
			};
			toastUpdateAvailableNotificaton.OnActionClicked.Subscribe((n) =>
			{
				App.AddHealthMetricWithPivot(HealthMetrics.Updater.UpdateNotificationClicked, e.Settings.Source, 1);
				App.AddBusinessMetric(BusinessMetrics.UpdateNotificationClick, 1);
				// Runs the update outside the click callback, which returns without waiting for
				// it.
				Task.Run(() =>
				{
					return UpdateAppAsync(e.Settings, StubInstallerMode.Unattended);
				});
			});
			toastUpdateAvailableNotificaton.OnDismissed.Subscribe((n) =>
			{
				// Dismissal reopens the gate so the next event can notify again.
				_isUpdating = false;
			});
			return toastUpdateAvailableNotificaton;
		}

		private async Task UpdateAppAsync(IUpdateSettings settings, StubInstallerMode stubInstallerMode)
		{
			// Set here as well so the click path, which calls this method directly, also blocks
			// events while the update runs.
			_isUpdating = true;

			var updateResult = await _appUpdateService.UpdateApp(settings, stubInstallerMode).ConfigureAwait(false);
			if (updateResult == false)
			{
				await _appUpdateService.ShowUpdateFailedDialogAsync().ConfigureAwait(false);
			}

			_isUpdating = false;
		}

		/// <summary>
		/// The comparison is strictly greater: with NotifyForUpdateInSeconds of 3600 and the last
		/// toast at 09:00, a new toast is allowed only after 10:00.
		/// </summary>
		private bool ShouldNotifyUpdateAvailable => DateTimeOffset.Now - _lastUpdateAvailableNotificationShown > TimeSpan.FromSeconds(_appSettings.NotifyForUpdateInSeconds);
	}
}

/*
 * Reacts to account state events from the event stream. An over-quota state publishes a
 * high-priority toast built from subscription strings, but only if no such toast was shown within
 * the configured interval. The time of each shown toast is stored in customer settings and read
 * back by ShouldShowOverQuota. Clicking the toast's action button opens the upgrade plan page. A
 * quota-available state moves transfers that failed for being over quota back to waiting in the
 * sync database, and any other state is ignored.
 */
using System;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Services.Events.Notifications;
using Amazon.CloudDrive.Helpers;
using Autofac;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
	public class AccountStatusNotificationHandler : CloudDriveEventHandler<AccountStateEvent>
	{
		private readonly IToastNotificationService _notificationService;
		private readonly ISubscriptionStringHandler _subscriptionStringHandler;
		private readonly ICloudDriveWebNavigator _cloudDriveWebNavigator;
		private readonly IFilesSyncDatabase _filesSyncDatabase;
		private readonly IAppSettings _appSettings;
		private readonly ICustomerSettings _customerSettings;

        #region Constructor

        public AccountStatusNotificationHandler([NotNull] ICloudDriveWebNavigator cloudDriveWebNavigator, [NotNull] ISubscriptionStringHandler subscriptionStringHandler, [NotNull] IToastNotificationService notificationService, [NotNull] IFilesSyncDatabase filesSyncDatabase, [NotNull] IAppSettings appSettings, [NotNull] ICustomerSettings customerSettings)
		{
			if (cloudDriveWebNavigator == null)
			{
				throw new System.ArgumentNullException("cloudDriveWebNavigator", "[NullGuard] cloudDriveWebNavigator is null.");
			}
			if (subscriptionStringHandler == null)
			{
				throw new System.ArgumentNullException("subscriptionStringHandler", "[NullGuard] subscriptionStringHandler is null.");
			}
			if (notificationService == null)
			{
				throw new System.ArgumentNullException("notificationService", "[NullGuard] notificationService is null.");
			}
			if (filesSyncDatabase == null)
			{
				throw new System.ArgumentNullException("filesSyncDatabase", "[NullGuard] filesSyncDatabase is null.");
			}
			if (appSettings == null)
			{
				throw new System.ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
			}
			if (customerSettings == null)
			{
				throw new System.ArgumentNullException("customerSettings", "[NullGuard] customerSettings is null.");
			}
			_cloudDriveWebNavigator = cloudDriveWebNavigator;
			_subscriptionStringHandler = subscriptionStringHandler;
			_notificationService = notificationService;
			_filesSyncDatabase = filesSyncDatabase;
			_appSettings = appSettings;
			_customerSettings = customerSettings;
		}

        #endregion

        #region IAccountStatusNotificationHandler Members

        public override void OnNext(AccountStateEvent value)
		{
			if (value == null)
			{
				throw new System.ArgumentNullException("value", "[NullGuard] value is null.");
			}
			// When the account is over quota but still inside the throttle interval, the else-if
			// below is also false for this state, so the event is dropped with no effect.
			if (value.State == AccountState.OverQuota && ShouldShowOverQuota())
			{
				_notificationService.Publish(GetAccountStatusNotification());
				// Recorded after publishing, because this stored time is where the next throttle
				// interval starts.
				_customerSettings.LastShownOverQuotaNotificationTime = System.DateTimeOffset.Now;
			}
			else if (value.State == AccountState.QuotaAvailable)
			{
				// Only transfers whose error is the over-quota error are reset, so they can be
				// retried now that there is space.
				_filesSyncDatabase.ResetErroredToWaiting(TransferError.CloudDriveOverQuota);
			}
		}

		#endregion

		#region Helper Methods
		AccountStatusNotification GetAccountStatusNotification()
		{
			var notification = new AccountStatusNotification
			{
				Title = _subscriptionStringHandler.GetSubscriptionOverQuotaTitle(),
				Message = _subscriptionStringHandler.GetSubscriptionOverQuotaMessage(),
				ActionButtonText = _subscriptionStringHandler.GetSubscriptionOverQuotaButtonText(),
				Priority = ToastNotificationPriority.High
			};
			// Clicks go to OnActionClicked, which ignores the notification passed in.
			notification.OnActionClicked.Subscribe(OnActionClicked);

			return notification;
		}

		private void OnActionClicked(IToastNotification trialExpiredNotification)
		{
			_cloudDriveWebNavigator.NavigateTo(CloudDriveLink.UpgradePlan);
		}

		private bool ShouldShowOverQuota()
		{
			if (_customerSettings.LastShownOverQuotaNotificationTime != null)
			{
				// Example: last shown at 10:00:00 with NotifyOverQuotaAfterTimeInSeconds of 3600
				// gives true only after 11:00:00. At exactly 11:00:00 the strict comparison still
				// returns false.
				return _customerSettings.LastShownOverQuotaNotificationTime.Value + TimeSpan.FromSeconds(_appSettings.NotifyOverQuotaAfterTimeInSeconds) < System.DateTimeOffset.Now;
			}
			// With no recorded time, the first over-quota event always shows the toast.
			return true;
		}
		#endregion
	}
}

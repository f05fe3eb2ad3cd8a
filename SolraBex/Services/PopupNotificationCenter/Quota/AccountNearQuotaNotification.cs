/*
 * Near-quota warning: a quota text notification with a warning icon and the near-quota message,
 * also available through NotificationFactory.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Quota
{
    [ExcludeFromCodeCoverage]
    public sealed class AccountNearQuotaNotification : AccountQuotaNotification
    {
        public AccountNearQuotaNotification() : base(NotificationType.NearQuota) { }

        public override NotificationIcon Icon => NotificationIcon.Warning;

        public override string MessageText => Strings.clouddrive_desktop_statuspopup_notification_nearquota;
    }
}

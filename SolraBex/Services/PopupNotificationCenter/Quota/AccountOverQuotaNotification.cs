/*
 * Over-quota alert: a quota text notification with an error icon and the over-quota message, also
 * available through NotificationFactory.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Quota
{
    [ExcludeFromCodeCoverage]
    public sealed class AccountOverQuotaNotification : AccountQuotaNotification
    {
        public AccountOverQuotaNotification() : base(NotificationType.OverQuota) { }

        public override NotificationIcon Icon => NotificationIcon.Error;

        public override string MessageText => Strings.clouddrive_desktop_statuspopup_notification_overquota;
    }
}

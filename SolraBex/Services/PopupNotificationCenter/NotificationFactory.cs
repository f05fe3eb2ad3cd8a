/*
 * Builds a quota notification from its type alone; only OverQuota and NearQuota are supported, and
 * any other type throws ArgumentException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Quota;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    [ExcludeFromCodeCoverage]
    public static class NotificationFactory
    {
        [NotNull]
        public static INotification Create(NotificationType type, bool isNew = false)
        {
            switch (type)
            {
                case NotificationType.OverQuota:
                    return new AccountOverQuotaNotification {IsNew = isNew};
                case NotificationType.NearQuota:
                    return new AccountNearQuotaNotification {IsNew = isNew};
                default:
                    throw new ArgumentException($"Unsupported factory notification type '{type}'", nameof(type));
            }
        }
    }
}

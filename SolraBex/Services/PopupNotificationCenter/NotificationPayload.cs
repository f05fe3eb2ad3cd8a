/*
 * Pairs a notification with the non-null argument its CreateIntent needs, so that a single
 * Generate call can produce the intent later.
 */
using System;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    public sealed class NotificationPayload
    {
        private readonly object _parameter;

        [NotNull]
        public INotification Notification { get; }

        public NotificationPayload([NotNull] INotification notification, [NotNull] object parameter)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            Notification = notification;
            _parameter = parameter;
        }

        [NotNull]
        public UserIntentEvent Generate()
        {
            return Notification.CreateIntent(_parameter) ??
                   throw new InvalidOperationException("Unable to proceed due to (Notification.CreateIntent(_parameter)) being null at runtime.");
        }
    }
}

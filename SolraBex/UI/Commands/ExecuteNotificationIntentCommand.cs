/*
 * Acts on a notification by publishing its user intent event, recording health and business
 * metrics keyed by the notification's type name, and then dismissing it through the shared dismiss
 * command if it is dismissible.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.Commands
{
    public sealed class ExecuteNotificationIntentCommand : CommandBase
    {
        private readonly DismissNotificationCommand _dismissCommand;
        private readonly IEventService _eventService;

        public ExecuteNotificationIntentCommand(DismissNotificationCommand dismissCommand,
            IEventService eventService)
        {
            _dismissCommand = dismissCommand;
            _eventService = eventService;
        }

        public override void Execute(object parameter)
        {
            if (parameter is INotification notification)
            {
                // A bare notification builds its intent with CreateIntent(null), while a payload
                // generates its own intent and supplies the notification that owns it.
                ExecuteCore(notification, notification.CreateIntent(null));
                return;
            }

            // Any other parameter, including null, falls through both checks and does nothing.
            if (parameter is NotificationPayload payload)
            {
                ExecuteCore(payload.Notification, payload.Generate());
            }
        }

        private void ExecuteCore(INotification notification, UserIntentEvent intent)
        {
            _eventService.Publish(intent);
            var notificationType = notification.Type.ToString();
            App.AddHealthMetric("NotificationIntent",
                new Dictionary<string, long> { { notificationType, 1L } });
            App.AddBusinessMetric(BusinessMetrics.StatusPopupNotificationEnacted, 1L, notificationType);

            // Dismissal comes last, so the intent is published and counted even for notifications
            // that stay on screen.
            if (notification.IsDismissible)
            {
                _dismissCommand.Dismiss(notification);
            }
        }
    }
}

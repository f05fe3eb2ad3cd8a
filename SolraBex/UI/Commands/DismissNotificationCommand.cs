/*
 * Dismisses a popup notification by asking the notification center to elapse it. Execute ignores
 * any parameter that is not an INotification, and Dismiss is public so other commands can call it
 * directly.
 */
using Amazon.CloudDrive.Services.PopupNotificationCenter;

namespace Amazon.CloudDrive.UI.Commands
{
    public sealed class DismissNotificationCommand : CommandBase
    {
        private readonly IPopupNotificationCenter _notificationCenter;
        
        public DismissNotificationCommand(IPopupNotificationCenter notificationCenter)
        {
            _notificationCenter = notificationCenter;
        }

        public override void Execute(object parameter)
        {
            if (!(parameter is INotification notification))
            {
                return;
            }

            Dismiss(notification);
        }

        public void Dismiss(INotification notification)
        {
            _notificationCenter.Elapse(notification);
        }
    }
}

/*
 * Base for notifications shown as an icon, a message and an action label. They are dismissible,
 * not delighters and limited to one live instance per type. With the default null expiration they
 * get no expiry timer.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    [ExcludeFromCodeCoverage]
    public abstract class TextNotification : NotificationBase
    {
        public abstract NotificationIcon Icon { get; }

        public abstract string MessageText { get; }

        public abstract string IntentText { get; }

        protected TextNotification(NotificationType type, DateTimeOffset? expiration = null)
            : base(type, expiration)
        { }

        public override bool IsDismissible => true;
        public override bool IsDelighter => false;
        public override bool AllowMultiple => false;
    }
}

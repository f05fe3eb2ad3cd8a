/*
 * Text form of a ThisDayNotification that reuses its expiration; the private constructor means it
 * can only be created through From. It overrides TextNotification to be a non-dismissible
 * delighter, has no action label, and throws NotSupportedException from CreateIntent. Its
 * ThisDayText type differs from ThisDay, so Publish's one-per-type rule lets it coexist with a
 * ThisDayNotification.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay
{
    [ExcludeFromCodeCoverage]
    public sealed class ThisDayTextNotification : TextNotification
    {
        public static ThisDayTextNotification From([NotNull] ThisDayNotification thisDayNotification)
        {
            if (thisDayNotification == null)
            {
                throw new ArgumentNullException(nameof(thisDayNotification));
            }

            // Only the expiration is copied; the new notification gets its own fresh Id and starts
            // as new.
            return new ThisDayTextNotification(thisDayNotification.Expiration) ??
                   throw new InvalidOperationException("Unable to proceed due to (new ThisDayTextNotification(thisDayNotification.Expiration)) being null at runtime.");
        }

        private ThisDayTextNotification(DateTimeOffset? expiration) 
            : base(NotificationType.ThisDayText, expiration)
        { }

        public override NotificationIcon Icon => NotificationIcon.ThisDay;

        public override string MessageText => Strings.clouddrive_desktop_statuspopup_notification_thisdaytext;

        [CanBeNull] 
        public override string IntentText => null;

        public override bool IsDelighter => true;

        public override bool IsDismissible => false;

        public override UserIntentEvent CreateIntent([CanBeNull] object parameter)
        {
            throw new NotSupportedException("ThisDayTextNotification does not support CTAs");
        }
    }
}

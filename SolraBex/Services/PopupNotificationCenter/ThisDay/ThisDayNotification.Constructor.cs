/*
 * Creates the This Day notification from the day's info, passing an optional expiration and id to
 * the base notification.
 */
using System;
using Amazon.CloudDrive.Services.Photos.Model;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay
{
    public sealed partial class ThisDayNotification
    {
        public ThisDayNotification(ThisDayInfo thisDayInfo, DateTimeOffset? expiration, string id = null)
            : base(NotificationType.ThisDay, expiration, id)
        {
            // A null info throws before the object can be used.
            ThisDayInfo = thisDayInfo ?? throw new ArgumentNullException(nameof(thisDayInfo));
        }
    }
}

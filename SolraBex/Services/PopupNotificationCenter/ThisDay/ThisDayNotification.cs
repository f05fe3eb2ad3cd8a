/*
 * Delighter notification for a ThisDay item, shown in the status popup, not dismissible and
 * limited to one live instance of its type. Through the base default, it auto-elapses when it has
 * an expiration. Its intent needs an int argument, which selects the ThisDay link.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay
{
    [ExcludeFromCodeCoverage]
    [JsonConverter(typeof(ThisDayNotificationJsonConverter))]
    public sealed partial class ThisDayNotification : NotificationBase
    {
        public ThisDayInfo ThisDayInfo { get; set; }

        public override bool IsDismissible => false;
        public override bool IsDelighter => true;

        public override bool AllowMultiple => false;

        public override UserIntentEvent CreateIntent(object parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // The cast unboxes, so a boxed value that isn't an int throws InvalidCastException.
            return new LaunchCloudDriveLinkIntent(CloudDriveLink.GetThisDayLink((int) parameter)) ??
                   throw new InvalidOperationException("Unable to proceed due to (new LaunchCloudDriveLinkIntent(CloudDriveLink.GetThisDayLink((int)parameter))) being null at runtime.");
        }
    }
}

/*
 * Shared base for the two quota notifications. Each has a fixed type and no expiration, so it gets
 * no expiry timer. Its action, labelled manage storage, always opens the storage management link.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Quota
{
    [ExcludeFromCodeCoverage]
    public abstract class AccountQuotaNotification : TextNotification
    {
        public AccountQuotaNotification(NotificationType type) : base(type) { }

        public override string IntentText => Strings.clouddrive_desktop_preferences_manageStorage;

        [NotNull]
        public override UserIntentEvent CreateIntent([CanBeNull] object parameter)
        {
            return new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage) ??
                   throw new InvalidOperationException("Unable to proceed due to (new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage)) being null at runtime.");
        }
    }
}

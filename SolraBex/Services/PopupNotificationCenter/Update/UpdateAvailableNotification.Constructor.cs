/*
 * Creates the update-available notification around the update settings it keeps; a null settings
 * object throws ArgumentNullException.
 */
using System;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Update
{
    public sealed partial class UpdateAvailableNotification
    {
        public UpdateAvailableNotification(IUpdateSettings settings)
            : base(NotificationType.UpdateAvailable)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }
    }
}

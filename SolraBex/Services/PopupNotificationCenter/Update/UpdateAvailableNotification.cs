/*
 * Dismissible text notification announcing an available update, with an information icon and an
 * update-now action label. Its intent ignores the argument and wraps the stored update settings in
 * an UpdateAppEvent.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Update
{
    [ExcludeFromCodeCoverage]
    public sealed partial class UpdateAvailableNotification : TextNotification
    {
        /// <summary>
        /// Settings passed to every UpdateAppEvent this notification creates.
        /// </summary>
        private readonly IUpdateSettings _settings;

        public override NotificationIcon Icon => NotificationIcon.Information;

        public override string MessageText => Strings.clouddrive_desktop_statuspopup_notification_updateavailable;

        public override string IntentText => Strings.clouddrive_desktop_statuspopup_notification_updatenow;

        [NotNull]
        public override UserIntentEvent CreateIntent([JetBrains.Annotations.CanBeNull] object parameter)
        {
            return new UpdateAppEvent(_settings) ??
                   throw new InvalidOperationException("Unable to proceed due to (new UpdateAppEvent(_settings)) being null at runtime.");
        }
    }
}

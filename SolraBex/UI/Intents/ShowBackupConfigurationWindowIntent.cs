/*
 * Sealed and immutable: the only constructor requires non-null backup configuration parameters,
 * and the get-only property keeps that value for the event's lifetime.
 */
using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.Intents
{
    public sealed class ShowBackupConfigurationWindowIntent : UserIntentEvent
    {
        public ShowBackupConfigurationWindowIntent(BackupConfigurationParams param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            BackupConfigurationParams = param;
        }

        public BackupConfigurationParams BackupConfigurationParams { get; }
    }
}

/*
 * Carries a close action, which defaults to CloseAction.Close, and a backup configuration view
 * model that is null unless set.
 */
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ConfigureBackupActionIntent : UserIntentEvent
    {
        public CloseAction CloseActionType { get; set; } = CloseAction.Close;
        public BackupConfigurationViewModel BackupConfigurationViewModel { get; set; }
    }
}

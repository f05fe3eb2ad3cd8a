/*
 * Carries a scheduled backup item. Only the item constructor rejects null; the parameterless
 * constructor and the public setter leave Item possibly null.
 */
using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;

namespace Amazon.CloudDrive.UI.Intents
{
    public class RemoveBackupItemIntent : UserIntentEvent
    {
        public RemoveBackupItemIntent()
        {
        }

        public RemoveBackupItemIntent(ScheduledBackupItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            Item = item;
        }

        public ScheduledBackupItem Item { get; set; }
    }
}

/*
 * Carries a backup item. The item constructor rejects null, but the parameterless constructor and
 * the public setter let Item be null, so handlers cannot assume it is set.
 */
using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ResumeBackupItemIntent : UserIntentEvent
    {
        public ResumeBackupItemIntent()
        {
        }

        public ResumeBackupItemIntent(IBackupItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            Item = item;
        }

        public IBackupItem Item { get; set; }
    }
}

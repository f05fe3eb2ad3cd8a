/*
 * Carries the scheduled backup item to act on. Only the item constructor rejects null; the
 * parameterless constructor and the public setter leave Item possibly null.
 */
using System;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ScanAndUploadNowScheduleIntent : UserIntentEvent
    {
        public ScanAndUploadNowScheduleIntent()
        {
        }

        public ScanAndUploadNowScheduleIntent(ScheduledBackupItem item)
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

/*
 * Carries drive details that the only constructor requires to be non-null and that have no setter,
 * so DriveDetails is always set.
 */
using System;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ShowAutoConnectWindowIntent : UserIntentEvent
    {
        public ShowAutoConnectWindowIntent(DriveDetails driveDetails)
        {
            if (driveDetails == null)
            {
                throw new ArgumentNullException(nameof(driveDetails));
            }

            DriveDetails = driveDetails;
        }

        public DriveDetails DriveDetails { get; }
    }
}

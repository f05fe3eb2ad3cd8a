/*
 * Carries a link that cannot be changed from outside after construction; the parameterless
 * constructor leaves Link null, while the other constructor rejects null.
 */
using System;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Intents
{
    public class LaunchCloudDriveLinkIntent : UserIntentEvent
    {
        public LaunchCloudDriveLinkIntent()
        {
        }

        public LaunchCloudDriveLinkIntent(CloudDriveLink link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }

            Link = link;
        }

        public CloudDriveLink Link { get; private set; }
    }
}

/*
 * Intent to close the Ftue window; its read-only CompletedFtue flag is fixed at construction.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.Intents
{
    public class CloseFtueWindowIntent : UserIntentEvent
    {
        public CloseFtueWindowIntent(bool completedFtue)
        {
            CompletedFtue = completedFtue;
        }

        public bool CompletedFtue { get; }
    }
}

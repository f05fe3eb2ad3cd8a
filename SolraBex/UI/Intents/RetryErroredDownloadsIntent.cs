/*
 * Carries no data; its type alone distinguishes this user intent event.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Intents
{
    public class RetryErroredDownloadsIntent : UserIntentEvent
    {
    }
}

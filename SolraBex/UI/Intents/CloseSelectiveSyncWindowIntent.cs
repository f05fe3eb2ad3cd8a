/*
 * Carries no data; its type alone distinguishes this user intent event.
 */
namespace Amazon.CloudDrive.UI.Intents
{
    public class CloseSelectiveSyncWindowIntent : UserIntentEvent
    {
    }
}

/*
 * Sealed and carries no data; its type alone distinguishes this event.
 */
namespace Amazon.CloudDrive.UI.Intents
{
    public sealed class ResumeAllBackupsIntent : UserIntentEvent
    {
    }
}

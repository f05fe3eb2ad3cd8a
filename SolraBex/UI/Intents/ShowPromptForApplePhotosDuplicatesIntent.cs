/*
 * Marker intent with no fields; the event type alone conveys the request.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ShowPromptForApplePhotosDuplicatesIntent : UserIntentEvent
    {
    }
}

/*
 * Marker intent with no data that asks for the preferences window.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ShowPreferencesIntent : UserIntentEvent
    {

    }
}

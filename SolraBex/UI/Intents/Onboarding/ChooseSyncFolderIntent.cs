/*
 * Marker intent with no data, raised to choose the sync folder during onboarding.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.Intents.Onboarding
{
    public class ChooseSyncFolderIntent : UserIntentEvent
    {
    }
}

/*
 * Intent to disable sync; the parameterless constructor leaves ToggleSyncSource at its default,
 * and the public setter lets it be changed later.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.Intents
{
    public class DisableSyncIntent : UserIntentEvent
    {
        public ToggleSyncSource ToggleSyncSource { get; set; }

        public DisableSyncIntent()
        {
        }

        public DisableSyncIntent(ToggleSyncSource toggleSyncSource)
        {
            ToggleSyncSource = toggleSyncSource;
        }
    }
}

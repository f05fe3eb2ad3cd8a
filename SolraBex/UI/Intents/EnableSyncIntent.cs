/*
 * Intent to enable sync, the counterpart of the disable intent; ToggleSyncSource stays at its
 * default unless it is passed in or set afterwards.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.Intents
{
    public class EnableSyncIntent : UserIntentEvent
    {
        public ToggleSyncSource ToggleSyncSource { get; set; }

        public EnableSyncIntent()
        {
            
        }

        public EnableSyncIntent(ToggleSyncSource toggleSyncSource)
        {
            ToggleSyncSource = toggleSyncSource;
        }
    }
}

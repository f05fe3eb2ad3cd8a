/*
 * Carries a single SelectAll flag; the parameterless constructor leaves it false, the default for
 * bool.
 */
namespace Amazon.CloudDrive.UI.Intents
{
    public class SelectiveSyncWindowToggleFolderStateIntent : UserIntentEvent
    {
        public SelectiveSyncWindowToggleFolderStateIntent()
        {
        }

        public SelectiveSyncWindowToggleFolderStateIntent(bool selectAll)
        {
            SelectAll = selectAll;
        }

        public bool SelectAll { get; set; }
    }
}

/*
 * Intent to show the backup error window for an id, which may be null; the id is set only by the
 * constructor.
 */
using Amazon.CloudDrive.Services.Events;
using NullGuard;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ShowBackupErrorWindowIntent : UserIntentEvent
    {
        public ShowBackupErrorWindowIntent([AllowNull] string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}

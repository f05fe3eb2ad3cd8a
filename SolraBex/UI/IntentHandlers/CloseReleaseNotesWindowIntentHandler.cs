/*
 * Closes the release notes window when a close intent arrives by passing the request straight to
 * the release notes window service; nothing on the intent object is read.
 */
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    internal class CloseReleaseNotesWindowIntentHandler : IntentEventHandler<CloseReleaseNotesWindowIntent>
    {
        private readonly IReleaseNotesWindowService _releaseNotesWindowService;

        public CloseReleaseNotesWindowIntentHandler(IReleaseNotesWindowService releaseNotesWindowService)
        {
            _releaseNotesWindowService = releaseNotesWindowService;
        }

        protected override void Execute(CloseReleaseNotesWindowIntent value)
        {
            _releaseNotesWindowService.Close();
        }
    }
}

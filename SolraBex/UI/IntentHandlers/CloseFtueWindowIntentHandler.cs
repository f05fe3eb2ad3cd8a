/*
 * Handles the close-FTUE-window intent by closing the window through the window service. The
 * method has no await, so the close runs synchronously and the returned task is already complete.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    internal class CloseFtueWindowIntentHandler : AsyncIntentEventHandler<CloseFtueWindowIntent>
    {
        private readonly IFtueWindowService _ftueWindowService;

        public CloseFtueWindowIntentHandler(IFtueWindowService ftueWindowService)
        {
            _ftueWindowService = ftueWindowService;
        }

        protected async override Task ExecuteAsync(CloseFtueWindowIntent value)
        {
            _ftueWindowService.Close();
        }
    }
}

/*
 * Reacts to each AppUiReadyEvent by telling the startup window service to finish startup. A null
 * event is rejected with an exception before the service is called.
 */
using System;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.StartupWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class AppUiReadyEventHandler : CloudDriveEventHandler<AppUiReadyEvent>
    {
        private readonly IStartupWindowService _startupWindowService;

        public AppUiReadyEventHandler([NotNull] IStartupWindowService startupWindowService)
        {
            _startupWindowService = startupWindowService;
        }

        public override void OnNext(AppUiReadyEvent value)
        {
            // A null event throws here, so FinishStartup never runs for it.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _startupWindowService.FinishStartup();
        }
    }
}

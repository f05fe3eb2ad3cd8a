/*
 * Starts an app update whenever an update event arrives, passing the event's settings to the
 * update service.
 */
using System;

using Amazon.CloudDrive.Services.Events.Models;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class UpdateAppEventHandler : CloudDriveEventHandler<UpdateAppEvent>
    {
        private readonly IAppUpdateService _updateService;

        public UpdateAppEventHandler(IAppUpdateService updateService)
        {
            if (updateService == null)
            {
                throw new ArgumentNullException(nameof(updateService));
            }

            _updateService = updateService;
        }

        public override void OnNext(UpdateAppEvent value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The installer mode is fixed to Unattended here; the event carries no way to request
            // another mode.
            _updateService.UpdateApp(value.Settings, StubInstallerMode.Unattended);
        }
    }
}

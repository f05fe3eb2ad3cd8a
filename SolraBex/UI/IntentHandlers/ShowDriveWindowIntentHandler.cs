/*
 * Opens the drive window for a show-drive-window intent. The intent's initial screen, launch
 * source, transfer filter and selected year are copied into a new DriveWindowParams for the window
 * service.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowDriveWindowIntentHandler : IntentEventHandler<ShowDriveWindowIntent>
    {
        private readonly IDriveWindowService _driveWindowService;

        public ShowDriveWindowIntentHandler([AllowNull] IDriveWindowService driveWindowService)
        {
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
        }

        protected override void Execute([AllowNull] ShowDriveWindowIntent value)
        {   
            // A new parameters object is built for each request, so each Show call gets its own
            // settings rather than sharing state.
            _driveWindowService.Show(new DriveWindowParams
            {
                InitialScreen = value.Screen,
                LaunchSource = value.LaunchSource,
                TransferItemFilter = value.Filter,
                ThisDaySelectedYear = value.ThisDaySelectedYear
            });
        }
    }
}

/*
 * Names the drive window screen to show, where the request came from, a transfer filter and a
 * selected year. When the last two are omitted the filter defaults to All and the year to 0. The
 * parameterless constructor carries UsedImplicitly so JetBrains analysis does not report it
 * unused, and it leaves every property at its type default.
 */
using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ShowDriveWindowIntent : UserIntentEvent
    {
        [UsedImplicitly]
        public ShowDriveWindowIntent()
        {
        }

        public ShowDriveWindowIntent(Screen screen, DriveWindowLaunchSource launchSource, TransferItemFilter filter = TransferItemFilter.All, int thisDaySelectedYear = 0)
        {
            Screen = screen;
            LaunchSource = launchSource;
            Filter = filter;
            ThisDaySelectedYear = thisDaySelectedYear;
        }

        public Screen Screen { get; set; }
        public TransferItemFilter Filter { get; set; }
        public DriveWindowLaunchSource LaunchSource { get; set; }
        public int ThisDaySelectedYear { get; set; }
    }
}

/*
 * Holds the options a drive window opens with; Default starts on the home screen with an unknown
 * launch source and the All transfer filter.
 */
namespace Amazon.CloudDrive.UI.DriveWindow
{
    public struct DriveWindowParams
    {
        public static DriveWindowParams Default =>
            new DriveWindowParams
            {
                InitialScreen = Screen.Home,
                LaunchSource = DriveWindowLaunchSource.Unknown,
                TransferItemFilter = UI.TransferItemFilter.All
            };

        public Screen InitialScreen { get; set; }

        public DriveWindowLaunchSource LaunchSource { get; set; }

        public TransferItemFilter? TransferItemFilter { get; set; }

        /// <summary>
        /// Default leaves this at 0.
        /// </summary>
        public int ThisDaySelectedYear { get; set; }
    }
}

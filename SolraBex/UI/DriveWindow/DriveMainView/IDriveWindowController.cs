/*
 * Controller that begins a sheet on an NSWindow, with a launch source that defaults to Unknown.
 */
using AppKit;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public interface IDriveWindowController
    {
        void BeginSheet(NSWindow window, DriveWindowLaunchSource launchSource = DriveWindowLaunchSource.Unknown);
    }
}

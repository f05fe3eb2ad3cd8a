/*
 * Preferences controller that begins a sheet on an NSWindow.
 */
using AppKit;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    public interface IPreferenceWindowController
    {
        void BeginSheet(NSWindow window);
    }
}

/*
 * Closes all windows, shows or hides the dock icon, and reports whether any window is open.
 */
namespace Amazon.CloudDrive.UI
{
    public interface IWindowManager
    {
        void CloseAll();

        void ShowDockIcon();

        void HideDockIcon();

        bool IsAnyWindowOpen { get; }
    }
}

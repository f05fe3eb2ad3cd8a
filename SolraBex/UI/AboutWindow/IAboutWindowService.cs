/*
 * Marker interface for the About window's service; adds nothing to IWindowService.
 */
namespace Amazon.CloudDrive.UI.AboutWindow
{
    public interface IAboutWindowService : IWindowService
    {
    }
}

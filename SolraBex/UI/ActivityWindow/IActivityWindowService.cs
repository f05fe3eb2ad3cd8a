/*
 * Marker interface for the activity window's service; adds nothing to IWindowService.
 */
namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public interface IActivityWindowService : IWindowService
    {
    }
}

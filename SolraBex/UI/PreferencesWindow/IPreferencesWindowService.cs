/*
 * Declares a window service interface that adds no members to IWindowService.
 */
namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    public interface IPreferencesWindowService : IWindowService
    {
    }
}

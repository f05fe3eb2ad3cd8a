/*
 * Declares a window service interface that adds no members to IWindowService.
 */
namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    public interface IReleaseNotesWindowService : IWindowService
    {
    }
}

/*
 * Declares a window service interface that adds no members to IAsyncWindowService of
 * FtueWindowSource.
 */
namespace Amazon.CloudDrive.UI.FtueWindow
{
    public interface IFtueWindowService : IAsyncWindowService<FtueWindowSource>
    {
    }
}

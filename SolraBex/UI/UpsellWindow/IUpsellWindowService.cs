/*
 * Declares a window service interface that adds no members to IAsyncWindowService of UpsellType.
 */
namespace Amazon.CloudDrive.UI.UpsellWindow
{
    public interface IUpsellWindowService : IAsyncWindowService<UpsellType>
    {
    }
}

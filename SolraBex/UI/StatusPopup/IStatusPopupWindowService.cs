/*
 * Status popup service that is shown relative to a view of any type.
 */
namespace Amazon.CloudDrive.UI.StatusPopup
{
    public interface IStatusPopupWindowService : IWindowService
    {
        void ShowRelativeTo<T>(T view);
    }
}

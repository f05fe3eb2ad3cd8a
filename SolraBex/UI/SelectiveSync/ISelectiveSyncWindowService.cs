/*
 * Selective sync window service that is shown with a view model and a source. The
 * SelectiveSyncWindowSViewModel property exposes that view model.
 */
namespace Amazon.CloudDrive.UI.SelectiveSync
{
    public interface ISelectiveSyncWindowService : IWindowService
    {
        void Show(SelectiveSyncWindowViewModel selectiveSyncWindowViewModel, SelectiveSyncWindowSource source);

        SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel { get; }
    }
}

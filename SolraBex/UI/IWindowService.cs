/*
 * Window service that is shown without parameters.
 */
namespace Amazon.CloudDrive.UI
{
    public interface IWindowService : IWindowServiceBase
    {
        void Show();
    }
}

/*
 * Window service generic over its parameter type, offering Show and an awaitable ShowDialog.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI
{
    public interface IAsyncWindowService<TParam> : IWindowServiceBase
    {
        void Show(TParam param);

        Task ShowDialog(TParam param);
    }
}

/*
 * Startup window service with an awaitable FinishStartup.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.StartupWindow
{
    public interface IStartupWindowService : IWindowService
    {
        Task FinishStartup();
    }
}

/*
 * A named startup step whose asynchronous ShouldRun and Run both take a StartupContext.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public interface IStartupTask
    {
        string Name { get; }

        Task<bool> ShouldRun(StartupContext args);

        Task Run(StartupContext args);
    }
}

/*
 * Startup task whose run finishes at once with a completed task and does no work.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class InstallAutoplayTask : StartupTask
    {
        protected override Task InternalRun(StartupContext startupContext)
        {
            return Task.FromResult(true);
        }
    }
}

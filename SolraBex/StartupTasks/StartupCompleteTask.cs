/*
 * Marks startup as finished by setting the context's Enable modes to AppMode.None and completing
 * at once.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.StartupTasks
{
    public class StartupCompleteTask : StartupTask
    {
        protected override Task InternalRun(StartupContext args) {
            args.Enable = AppMode.None;
            return Task.FromResult(true);
        }
    }
}

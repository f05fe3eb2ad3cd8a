/*
 * Startup task that calls Subscribe on the injected reupload node handler during startup and then
 * completes at once; the handler stays referenced for the task's lifetime.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    using Amazon.CloudDrive.Services;
    using System;

    public class ReuploadNodeHandlerStartupTask : StartupTask
    {
        private readonly ReuploadNodeHandler _reuploadHandler;

        public ReuploadNodeHandlerStartupTask(ReuploadNodeHandler reuploadHandler)
        {
            _reuploadHandler = reuploadHandler;
        }

        protected override Task InternalRun(StartupContext args)
        {
            _reuploadHandler.Subscribe();

            return Task.FromResult(true);
        }
    }
}

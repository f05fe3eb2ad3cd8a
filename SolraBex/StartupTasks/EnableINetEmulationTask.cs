/*
 * Startup task that keeps the logger passed to its constructor but completes at once without using
 * it or doing any other work.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    public sealed class EnableINetEmulationTask : StartupTask
    {
        private readonly ILogger _logger;

        public EnableINetEmulationTask([NotNull] ILogger logger)
        {
            _logger = logger;
        }

        protected override Task InternalRun(StartupContext args)
        {
            return Task.CompletedTask;
        }
    }
}

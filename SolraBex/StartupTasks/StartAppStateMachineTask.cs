/*
 * Does no work of its own: constructing it needs a non-null IAppState, and InternalRun completes
 * immediately.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure.State;

namespace Amazon.CloudDrive.StartupTasks
{
    public sealed class StartAppStateMachineTask : StartupTask
    {
        public StartAppStateMachineTask(IAppState _)
        {
            if (_ == null) throw new ArgumentNullException(nameof(_));
        }

        protected override Task InternalRun(StartupContext args)
            => Task.CompletedTask;
    }
}

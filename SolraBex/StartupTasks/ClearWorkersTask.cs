/*
 * Stops running workers when startup is repeated. The task is skipped until a startup pass has
 * completed; on later passes it stops every worker that the context's ClearWorkersPredicate
 * selects, and does so off the calling thread.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.StartupTasks {
    [RunContext(Frequency = RunFrequency.Always)]
    public class ClearWorkersTask : StartupTask {
        private readonly IWorkersStateMachine _workersStateMachine;

        public ClearWorkersTask(IWorkersStateMachine workersStateMachine) {
            if(workersStateMachine == null) { throw new System.ArgumentNullException(nameof(workersStateMachine)); }
            _workersStateMachine = workersStateMachine;
        }

        /// <summary>
        /// HasRun only turns true after a pass finishes without an exception, so the first pass
        /// always skips this task.
        /// </summary>
        protected override Task<bool> InternalShouldRun(StartupContext args) {
            return Task.FromResult(StartupTaskManager.HasRun);
        }

        protected override Task InternalRun(StartupContext args) {
            return Task.Run(() => _workersStateMachine.StopAll(args.ClearWorkersPredicate)).ObserveFaults();
        }
    }
}

/*
 * Runs one worker type as a startup step: ShouldRun is answered by the worker type's
 * ShouldRunAtStartup, and Run hands the type to the workers state machine and awaits it, so the
 * next step in the startup list begins only after that task completes.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.StartupTasks {
    /// <summary>
    /// Adds the worker to the workers state machine and starts it, unless the worker type opts out
    /// of running at startup.
    /// </summary>
    public class WorkerTask<TWorker> : StartupTask where TWorker : class, IWorker {
        #region Fields
        private readonly IWorkersStateMachine _workersStateMachine;
        #endregion

        #region Constructor
        public WorkerTask(IWorkersStateMachine workersStateMachine) {
            // Rejecting null here lets InternalRun use the state machine without checking.
            if( workersStateMachine == null ) { throw new System.ArgumentNullException(nameof(workersStateMachine)); }
            _workersStateMachine = workersStateMachine;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Named after the worker rather than the generic wrapper, e.g. AppUpdaterWorker.
        /// </summary>
        public override string Name => typeof(TWorker).Name;
        #endregion

        #region Protected Methods
        protected override Task<bool> InternalShouldRun(StartupContext args) {
            return Task.FromResult(typeof(TWorker).ShouldRunAtStartup());
        }

        protected override async Task InternalRun(StartupContext args) {
            await _workersStateMachine.AddAndStart<TWorker>().ConfigureAwait(false);
        }
        #endregion
    }
}

/*
 * Runs a WorkflowManager subclass as a startup step when the type's ShouldRunAtStartup allows it,
 * passing it the same StartupContext object that the steps after it receive.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Workflow;

namespace Amazon.CloudDrive.StartupTasks {
    /// <summary>
    /// Resolves the workflow manager and awaits its whole run, so startup waits for the workflow to
    /// finish.
    /// </summary>
    public class WorkflowManagerTask<T> : StartupTask where T : WorkflowManager {
        #region Properties
        public override string Name => typeof(T).Name;
        #endregion

        #region Protected Methods
        protected override Task<bool> InternalShouldRun(StartupContext args) {
            return Task.FromResult(typeof(T).ShouldRunAtStartup());
        }

        protected override async Task InternalRun(StartupContext args) {
            // A registered object of the wrong type throws InvalidCastException here, before the
            // null check.
            var manager = (WorkflowManager)Locator.Current.GetService(typeof(T));
            // A missing registration is logged as fatal and thrown, which stops the remaining
            // startup steps.
            if (manager == null) {
                var message = $"The {typeof(T)} was not hooked up in AutoFac.";
                App.Logger.Fatal(message);
                throw new System.NotImplementedException(message);
            }

            await manager.Run(args).ConfigureAwait(false);
        }
        #endregion
    }
}

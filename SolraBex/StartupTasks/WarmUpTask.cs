/*
 * Startup step that resolves T from the service locator once and discards the instance, so a
 * missing registration fails startup at this point; whether it runs is decided by
 * typeof(T).ShouldRunAtStartup().
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks {
    public class WarmUpTask<T> : StartupTask {
        #region Protected Methods
        protected override Task<bool> InternalShouldRun(StartupContext args) {
            return Task.FromResult(typeof(T).ShouldRunAtStartup());
        }

        protected override Task InternalRun(StartupContext args) {
            var type = typeof(T);
            var windowManager = Locator.Current.GetService(type);
            if(windowManager == null) {
                throw new NotImplementedException($"The type \"{type.Name}\" was not hooked up in AutoFac.");
            }

            return Task.FromResult(0);
        }
        #endregion
    }
}

/*
 * Startup task limited to first-time runs that shows the startup window. It does so when the app
 * was just installed, when the login window was shown, or when the startup source is none of the
 * six excluded in ShouldLaunchStartupWindow.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.StartupWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.FirstTime)]
    public class LaunchStartupWindowTask : StartupTask
    {
        private readonly IStartupWindowService _startupWindowService;

        public LaunchStartupWindowTask(IStartupWindowService startupWindowService)
        {
            if (startupWindowService == null)
            {
                throw new ArgumentNullException(nameof(startupWindowService));
            }
            _startupWindowService = startupWindowService;
        }

        protected override Task<bool> InternalShouldRun(StartupContext args) {
            // The conditions short-circuit, so Installed returns true before the source list is
            // consulted.
            return Task.FromResult(args.StartupSource == AppStartupFlags.Installed || args.CustomerWasShownLoginWindow || ShouldLaunchStartupWindow(args));
        }

        protected override Task InternalRun(StartupContext args) {
            _startupWindowService.Show();
            // Show is called directly, and the completed task only satisfies the Task-returning
            // signature.
            return Task.FromResult(true);
        }

        /// <summary>
        /// True for any source outside the six listed, including sources not named here.
        /// </summary>
        private bool ShouldLaunchStartupWindow(StartupContext args) {
            return args.StartupSource != AppStartupFlags.Updated &&
                   args.StartupSource != AppStartupFlags.AutoStart &&
                   args.StartupSource != AppStartupFlags.Restart &&
                   args.StartupSource != AppStartupFlags.AutoPlay &&
                   args.StartupSource != AppStartupFlags.TrayActive &&
                   args.StartupSource != AppStartupFlags.TrayInactive;
        }
    }
}

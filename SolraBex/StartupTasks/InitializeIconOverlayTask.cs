/*
 * Startup step that initializes the icon overlay service synchronously, on whichever thread runs
 * the task, and then reports completion.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.IconOverlays;

namespace Amazon.CloudDrive.StartupTasks {
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class InitializeIconOverlayTask : StartupTask {
        private readonly IIconOverlayService _iconOverlayService;

        public InitializeIconOverlayTask(IIconOverlayService iconOverlayService) {
            if(iconOverlayService == null) { throw new System.ArgumentNullException(nameof(iconOverlayService)); }

            _iconOverlayService = iconOverlayService;
        }

        protected override Task InternalRun(StartupContext args) {
            _iconOverlayService.Initialize();
            // Initialize has already returned by this point, so an already-completed task is
            // handed back, and any exception from Initialize is thrown directly rather than
            // through the task.
            return Task.FromResult(true);
        }
    }
}

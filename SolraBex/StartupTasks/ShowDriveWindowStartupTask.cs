/*
 * Opens the drive window on its home screen at startup once onboarding is done, when the status
 * window was requested or the launch was user-initiated.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.OnboardingWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.Always)]
    public class ShowDriveWindowStartupTask : StartupTask
    {
        private readonly IDriveWindowService _driveWindowService;
        private readonly IOnboardingInfo _onboardingInfo;

        public ShowDriveWindowStartupTask(
            IDriveWindowService driveWindowService,
            IOnboardingInfo onboardingInfo)
        {
            if (driveWindowService == null) throw new ArgumentNullException(nameof(driveWindowService));
            if (onboardingInfo == null) throw new ArgumentNullException(nameof(onboardingInfo));

            _driveWindowService = driveWindowService;
            _onboardingInfo = onboardingInfo;
         }

        /// <summary>
        /// Overrides the base check without calling it, so the type-level run-at-startup rule is
        /// not consulted; incomplete onboarding wins over ShowStatusWindow.
        /// </summary>
        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            if (!_onboardingInfo.IsOnboardingComplete)
            {
                return Task.FromResult(false);
            }

            if (args.ShowStatusWindow)
            {
                return Task.FromResult(true);
            }

            return Task.FromResult(Helpers.ArgsFilter.IsUserInitiatedStartup(args));
        }

        protected override Task InternalRun(StartupContext args)
        {
            DriveWindowLaunchSource launchSource = DriveWindowLaunchSource.Unknown;
            // Both tray startup flags map to the dock-icon launch source; every other source,
            // including Desktop, stays Unknown.
            if (args.StartupSource == AppStartupFlags.TrayActive ||
                args.StartupSource == AppStartupFlags.TrayInactive)
            {
                launchSource = DriveWindowLaunchSource.FromDockIcon;
            }

            var driveWindowParams = new DriveWindowParams()
            {
                InitialScreen = Screen.Home,
                LaunchSource = launchSource
            };

            // Show is not awaited, and the task completes as soon as it returns.
            _driveWindowService.Show(driveWindowParams);
            return Task.CompletedTask;
        }
    }
}

/*
 * In Sync mode, reopens the drive window on its sync screen at startup for a signed-in customer
 * with onboarding complete, when the context asks for both a reopen and the sync status window.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.OnboardingWindow;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class ShowSyncStatusWindowStartupTask : StartupTask
    {
        private readonly IAppStatus _appStatus;
        private readonly IDriveWindowService _driveWindowService;
        private readonly IOnboardingInfo _onboardingInfo;

        public ShowSyncStatusWindowStartupTask(
            IAppStatus appStatus,
            IDriveWindowService driveWindowService,
            IOnboardingInfo onboardingInfo)
        {
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));
            if (driveWindowService == null) throw new ArgumentNullException(nameof(driveWindowService));
            if (onboardingInfo == null) throw new ArgumentNullException(nameof(onboardingInfo));

            _appStatus = appStatus;
            _driveWindowService = driveWindowService;
            _onboardingInfo = onboardingInfo;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // The launch source is always Unknown here, unlike the drive window task, which
            // derives it from the startup flags.
            _driveWindowService.Show(new DriveWindowParams
            {
                InitialScreen = Screen.Sync,
                LaunchSource = DriveWindowLaunchSource.Unknown
            });

            return Task.CompletedTask;
        }

        protected override Task<bool> InternalShouldRun(StartupContext args)
        {
            if (!_appStatus.IsCustomerSignedIn)
            {
                return Task.FromResult(false);
            }

            if (!_onboardingInfo.IsOnboardingComplete)
            {
                return Task.FromResult(false);
            }

            // Both flags must be set; Reopen true with ShowSyncStatusWindow false, or the reverse,
            // skips the task.
            if (!args.Reopen || !args.ShowSyncStatusWindow)
            {
                return Task.FromResult(false);
            }

            // The type-level rule in the base class is consulted only when every instance check
            // has passed.
            return base.InternalShouldRun(args);
        }
    }
}

/*
 * In Sync mode, opens the sync folder at startup for a signed-in customer whose onboarding is
 * complete, when the context asks to show it. The command and the folder are both resolved at run
 * time. The folder is opened only after onboarding was shown during this launch, or on a desktop
 * launch with a valid folder.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.OnboardingWindow;
using ReactiveUI;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class ShowSyncFolderStartupTask : StartupTask
    {
        private readonly Mutable<OpenSyncFolderCommand> _openSyncFolderCommand;
        private readonly Mutable<IAppSyncFolder> _syncFolder;
        private readonly IAppStatus _appStatus;
        private readonly IOnboardingInfo _onboardingInfo;

        public ShowSyncFolderStartupTask(
            IAppStatus appStatus,
            Mutable<OpenSyncFolderCommand> openSyncFolderCommand,
            Mutable<IAppSyncFolder> syncFolder,
            IOnboardingInfo onboardingInfo)
        {
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));
            if (openSyncFolderCommand == null) throw new ArgumentNullException(nameof(openSyncFolderCommand));
            if (syncFolder == null) throw new ArgumentNullException(nameof(syncFolder));
            if (onboardingInfo == null) throw new ArgumentNullException(nameof(onboardingInfo));

            _appStatus = appStatus;
            _openSyncFolderCommand = openSyncFolderCommand;
            _syncFolder = syncFolder;
            _onboardingInfo = onboardingInfo;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // Either one may resolve to null, and the task then does nothing and finishes.
            var command = _openSyncFolderCommand.TryInvoke();
            var syncFolder = _syncFolder.TryInvoke();

            if (command == null || syncFolder == null)
            {
                return Task.FromResult(false);
            }

            // && binds tighter than ||, so this reads as shown-onboarding OR (desktop launch AND
            // valid folder): a desktop launch with an invalid folder opens nothing, while a launch
            // that just showed onboarding opens the folder even when it is not valid.
            var shouldOpenFolder = args.CustomerWasShownOnboardingWindow ||
                               args.StartupSource == AppStartupFlags.Desktop && syncFolder.ExistsAndValid();

            if (shouldOpenFolder)
            {
                command.Execute(null);
            }

            // Return true regardless of action taken, nothing to action on startup.
            return Task.FromResult(true);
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

            if (!args.ShowSyncFolder)
            {
                return Task.FromResult(false);
            }

            // After the three instance checks pass, the type-level rule in the base class decides.
            return base.InternalShouldRun(args);
        }
    }
}

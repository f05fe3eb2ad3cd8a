/*
 * Decides whether this device may take an app update and launches it through IAppUpdater.
 * Eligibility compares a dial-up value derived from the device serial id with the threshold in the
 * update settings, and records a health metric pivoted on the settings source. UpdateApp builds
 * the stub installer's command line from the chosen mode, adds a status-window switch when the
 * drive window is open, and appends the settings' own arguments. ShowUpdateFailedDialogAsync shows
 * a modal dialog and opens the download link if the positive action is chosen.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow;
using NullGuard;

namespace Amazon.CloudDrive.Services.Settings
{
    public class AppUpdateService : IAppUpdateService
    {
        private readonly IAppUpdater _appUpdater;
        private readonly IAppInfo _appInfo;
        private readonly UI.IDialogService _dialogService;
        private readonly ICloudDriveWebNavigator _nav;
        private readonly IDriveWindowService _driveWindowService;

        /// <summary>
        /// These are command-line switches for the stub installer. Exactly one mode switch is
        /// always sent, and the status-window switch is sent only when the drive window is open.
        /// </summary>
        private const string StubInstallerQuietMode = "--quiet";
        private const string StubInstallerUnattendedMode = "--unattended";
        private const string StubInstallerShowStatusWindow = "--show-status-window";

        public AppUpdateService(IAppUpdater appUpdater, IAppInfo appInfo, ICloudDriveWebNavigator nav, IDriveWindowService driveWindowService,
            UI.IDialogService dialogService)
        {
            if (appUpdater == null)
            {
                throw new ArgumentNullException(nameof(appUpdater));
            }

            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }

            if (nav == null)
            {
                throw new ArgumentNullException(nameof(nav));
            }

            if (driveWindowService == null)
            {
                throw new ArgumentNullException(nameof(driveWindowService));
            }
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            _appUpdater = appUpdater;
            _appInfo = appInfo;
            _nav = nav;
            _dialogService = dialogService;
            _driveWindowService = driveWindowService;
        }

        public bool IsCustomerEligibleForUpdate(IUpdateSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var deviceSerialId = _appInfo.DeviceSerialId;
            var dialUpStart = deviceSerialId.ToDialupValue();
            // The comparison is strict, so a device whose value equals DialUpValue is ineligible,
            // and raising DialUpValue admits more devices.
            var eligibilityResult = dialUpStart < settings.DialUpValue;

            var result = eligibilityResult ? HealthMetrics.Updater.CustomerEligible : HealthMetrics.Updater.CustomerIneligible;
            // The metric is recorded on every call, whether the device is eligible or not.
            App.AddHealthMetricWithPivot(result, settings.Source);
            return eligibilityResult;
        }

        private string GetUpdateModeArgument(StubInstallerMode mode)
        {
            switch (mode)
            {
                case StubInstallerMode.Quiet:
                    return StubInstallerQuietMode;
                case StubInstallerMode.Unattended:
                    return StubInstallerUnattendedMode;
                default:
                    // Any other mode throws here, so UpdateApp fails before the updater is called.
                    throw new NotSupportedException($"The stub installer mode of {mode} is not supported.");
            }
        }

        /// <summary>
        ///     Start the update process asynchronously.
        /// </summary>
        public async Task<bool> UpdateApp(IUpdateSettings settings, StubInstallerMode stubInstallerMode = StubInstallerMode.Quiet)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // For example, Quiet mode with the window open and Arguments "x" gives "--quiet
            // --show-status-window x". Trim drops the trailing space left when Arguments is null
            // or empty.
            var arguments = _driveWindowService.IsOpen ?
                $"{GetUpdateModeArgument(stubInstallerMode)} {StubInstallerShowStatusWindow} {settings.Arguments}".Trim() :
                $"{GetUpdateModeArgument(stubInstallerMode)} {settings.Arguments}".Trim();

            return await _appUpdater.Update(settings, arguments).ConfigureAwait(false);
        }

        public async Task ShowUpdateFailedDialogAsync()
        {
            var result = await
                _dialogService.ShowModalDialog(Strings.clouddrive_desktop_stubupdater_notfound_title,
                    Strings.clouddrive_desktop_stubupdater_notfound_message, null, null)
                    .ConfigureAwait(false);
            // Any other dialog result leaves the user where they are.
            if (result == UI.DialogResult.PositiveActionClicked)
            {
                _nav.NavigateTo(CloudDriveLink.Download);
            }
        }
    }
}

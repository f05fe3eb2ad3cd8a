/*
 * Stops the app when the operating system is older than a configured minimum. The minimum is read
 * from app settings as a version string and compared with the environment's OS version; an equal
 * or newer version returns at once. Otherwise a warning dialog is shown, and the app quits only
 * when the dialog returns true.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public class KillAppIfOsUnsupportedTask : StartupTask
    {
        private readonly IAppSettings _appSettings;
        private readonly IAppShutdown _appShutdown;
        private readonly IDialogService _dialogService;
        private readonly IEnvironment _env;

        public KillAppIfOsUnsupportedTask([NotNull] IAppShutdown appShutdown, [NotNull] IDialogService dialogService, [NotNull] IAppSettings appSettings, [NotNull] IEnvironment env)
        {
            _appShutdown = appShutdown;
            _dialogService = dialogService;
            _appSettings = appSettings;
            _env = env;
        }

        protected override async Task InternalRun(StartupContext startup)
        {
            // new Version throws on a malformed setting, which faults the task before any
            // comparison is made.
            var minSupportedOsVersion = new Version(_appSettings.MinimumSupportedWindowsVersion);
            if (_env.OSVersion >= minSupportedOsVersion)
            {
                return;
            }

            var result = await ShowWarning(minSupportedOsVersion).ConfigureAwait(false);
            if (result)
            {
                _appShutdown.Quit();
            }
        }

        /// <returns>True for thumbs up.</returns>
        private async Task<bool> ShowWarning(Version minimumSupportedOsVersion)
        {
            // ToString(2) keeps only the major and minor parts, so a minimum of 6.1.7601 appears
            // as "6.1" in the message.
            var result = await _dialogService.ShowWarning(
                Strings.clouddrive_desktop_unsupported_osversion_title,
                string.Format(Strings.clouddrive_desktop_mac_unsupported_osversion_message, minimumSupportedOsVersion.ToString(2))).ConfigureAwait(false);

            return result;
        }
    }
}

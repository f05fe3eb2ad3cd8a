/*
 * Responds to an incompatible-update event by asking the user, inside the drive window, whether to
 * update, and runs a quiet update if they agree. OnNext rejects null events and ignores events
 * while _isUpdating is set, then dispatches on the reason. Only the DotNet reason is handled; any
 * other reason throws. The handling runs on a background task that waits for the drive window to
 * be open and shows a modal prompt. On a positive answer it calls UpdateAppAsync, which shows a
 * failure dialog when the update reports false.
 */
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;
using Serilog;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class IncompatibleUpdateAvailableNotificationHandler : CloudDriveEventHandler<IncompatibleUpdateAvailableEvent>
    {
        private readonly IAppUpdateService _appUpdateService;
        private readonly IDriveWindowService _driveWindowService;
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;
        /// <summary>
        /// Set by the background task for the span of the prompt and the update, and read by OnNext
        /// to drop repeat events in the meantime.
        /// </summary>
        private bool _isUpdating;

        public IncompatibleUpdateAvailableNotificationHandler([NotNull] IDriveWindowService driveWindowService,
            [NotNull] IAppUpdateService appUpdateService,
            [NotNull] IDialogService dialogService,
            [NotNull] ILogger logger)
        {
            if (driveWindowService == null)
                throw new ArgumentNullException(nameof(driveWindowService), $"[NullGuard] {nameof(driveWindowService)} is null.");
            if (appUpdateService == null)
                throw new ArgumentNullException(nameof(appUpdateService), $"[NullGuard] {nameof(appUpdateService)} is null.");
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService), $"[NullGuard] {nameof(dialogService)} is null.");
            if (logger == null)
                throw new ArgumentNullException(nameof(logger), $"[NullGuard] {nameof(logger)} is null.");
            _driveWindowService = driveWindowService;
            _appUpdateService = appUpdateService;
            _dialogService = dialogService;
            _logger = logger;
        }

        public override void OnNext(IncompatibleUpdateAvailableEvent e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e), $"[NullGuard] {nameof(e)} is null.");

            if (_isUpdating)
                return;

            _logger.Information($"Handling incompatibility update for reason '{e.Reason}'");
            switch (e.Reason)
            {
                case IncompatibilityReason.DotNet:
                    // Started with Task.Run and not awaited, so OnNext returns at once without
                    // waiting for the window or the user's answer.
                    Task.Run(() => HandleIncompatibleDotNetVersion(e.Settings));
                    break;
                default:
                    throw new InvalidOperationException($"Unhandled incompatibility update reason '{e.Reason}'");
            }
        }

        private async Task HandleIncompatibleDotNetVersion(IUpdateSettings settings)
        {
            _isUpdating = true;

            // When the window is closed, this waits for the first WindowOpened notification, so
            // the prompt is only requested once the window is open.
            if (!_driveWindowService.IsOpen)
                await _driveWindowService.WindowOpened.FirstAsync();

            var result = await _driveWindowService.ShowModalDialog(ds =>
                ds.ShowModalPrompt(Strings.clouddrive_desktop_update_available_title,
                    Strings.clouddrive_desktop_dotnet_update_information))
                .ConfigureAwait(false);

            // Any result other than PositiveActionClicked, such as dismissing the prompt, skips
            // the update and just clears _isUpdating.
            if (result == DialogResult.PositiveActionClicked)
            {
                await UpdateAppAsync(settings, StubInstallerMode.Quiet).ConfigureAwait(false);
            }
            _isUpdating = false;
        }

        private async Task UpdateAppAsync(IUpdateSettings settings, StubInstallerMode stubInstallerMode)
        {
            var result = await _appUpdateService.UpdateApp(settings, stubInstallerMode)
                .ConfigureAwait(false);
            // UpdateApp reports success as a bool; on false the user is shown the update-failed
            // dialog rather than an exception being raised.
            if (!result)
            {
                await _appUpdateService.ShowUpdateFailedDialogAsync()
                    .ConfigureAwait(false);
            }
        }
    }
}

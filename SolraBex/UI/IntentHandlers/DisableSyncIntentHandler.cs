/*
 * Turns off sync mode for a disable-sync intent, confirming with the user in a way that depends on
 * where the request came from. A sync folder change only shows a warning and then counts as
 * confirmed. A request from preferences shows a yes/no modal hosted by the preferences window. Any
 * other source leaves the result at cancel. Sync is disabled only after a positive result.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using NullGuard;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class DisableSyncIntentHandler : AsyncIntentEventHandler<DisableSyncIntent>
    {
        private readonly IPreferencesWindowService _preferencesWindowService;
        private readonly IDialogService _dialogService;
        private readonly IAppModeHandler _appModeHandler;

        public DisableSyncIntentHandler([AllowNull]IPreferencesWindowService preferencesWindowService,
            [AllowNull]IDialogService dialogService, [AllowNull]IAppModeHandler appModeHandler)
        {
            _preferencesWindowService = preferencesWindowService ??
                                           throw new ArgumentNullException(nameof(preferencesWindowService));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
        }

        protected async override Task ExecuteAsync([AllowNull]DisableSyncIntent value)
        {
            // When sync is already off the handler returns before any dialog is shown.
            if (!_appModeHandler.IsSyncModeOn)
            {
                return;
            }

            var isConfirmed = DialogResult.CancelClicked;

            switch (value.ToggleSyncSource)
            {
                case ToggleSyncSource.FromSyncFolderChangeEvent:
                    await _dialogService
                        .ShowWarning(Strings.clouddrive_desktop_syncfolder_changetitle,
                            Strings.clouddrive_desktop_syncfolder_changedetail)
                        .ConfigureAwait(false);
                    // The warning is informational, so once it is dismissed the change is treated
                    // as accepted no matter how it was closed.
                    isConfirmed = DialogResult.PositiveActionClicked;
                    break;
                case ToggleSyncSource.FromPreferences:
                    // The preferences window service runs the callback and returns its result, so
                    // the dialog opens over the preferences window.
                    isConfirmed = await _preferencesWindowService
                            .ShowModalDialog(ConfirmationDialog)
                            .ConfigureAwait(false);
                    break;
            }

            if (isConfirmed == DialogResult.PositiveActionClicked)
            {
                _appModeHandler.DisableSync();
            }
        }

        /// <summary>
        /// Builds the yes/no confirmation with an empty detail text. The dialog service is a
        /// parameter so the caller decides which window hosts the dialog.
        /// </summary>
        private static async Task<DialogResult> ConfirmationDialog(IDialogService dialogService)
        {
            DialogResult result = await dialogService
                .ShowModalDialog(Strings.clouddrive_desktop_disablesyncconfirmation,
                    String.Empty,
                    Strings.clouddrive_desktop_yes,
                    Strings.clouddrive_desktop_no)
                .ConfigureAwait(false);

            return result;
        }
    }
}

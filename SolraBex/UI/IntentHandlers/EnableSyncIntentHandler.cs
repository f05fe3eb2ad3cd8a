/*
 * Turns on sync mode after the user confirms a yes/no modal. When the request comes from
 * preferences the modal is shown inside the preferences window, and when it comes from the menu
 * bar it goes through the plain dialog service. A lock field keeps a second intent from opening
 * another confirmation while one is open. On confirmation the preferences window is closed before
 * sync is enabled.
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
    public class EnableSyncIntentHandler : AsyncIntentEventHandler<EnableSyncIntent>
    {
        private readonly IPreferencesWindowService _preferencesWindowService;
        private readonly IDialogService _dialogService;
        private readonly IAppModeHandler _appModeHandler;

        /// <summary>
        /// Guard used with Interlock.TryLock and Unlock so that only one confirmation is in
        /// progress at a time.
        /// </summary>
        private long _windowOpenLock;

        public EnableSyncIntentHandler([AllowNull]IPreferencesWindowService preferencesWindowService,
            [AllowNull]IDialogService dialogService, [AllowNull]IAppModeHandler appModeHandler)
        {
            _preferencesWindowService = preferencesWindowService ??
                                           throw new ArgumentNullException(nameof(preferencesWindowService));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
        }

        protected async override Task ExecuteAsync([AllowNull]EnableSyncIntent value)
        {
            if (_appModeHandler.IsSyncModeOn)
            {
                return;
            }

            // A concurrent intent that finds the lock held returns at once instead of queuing a
            // second dialog.
            if (!Interlock.TryLock(ref _windowOpenLock))
            {
                return;
            }

            DialogResult isConfirmed = DialogResult.CancelClicked;
            try
            {
                switch (value.ToggleSyncSource)
                {
                    case ToggleSyncSource.FromPreferences:
                        isConfirmed = await _preferencesWindowService
                            .ShowModalDialog(ConfirmationDialog)
                            .ConfigureAwait(false);
                        break;
                    case ToggleSyncSource.FromMenuBar:
                        isConfirmed = await ConfirmationDialog(_dialogService)
                            .ConfigureAwait(false);
                        break;
                } 
            }
            finally
            {
                // Released in finally so a dialog that throws does not leave the handler locked.
                // It is released before the result is acted on.
                Interlock.Unlock(ref _windowOpenLock);
            }

            // Sources other than preferences and the menu bar leave the result at cancel, so sync
            // stays off.
            if (isConfirmed == DialogResult.PositiveActionClicked)
            {
                _preferencesWindowService.Close();
                _appModeHandler.EnableSync();
            }
        }

        private static async Task<DialogResult> ConfirmationDialog(IDialogService dialogService)
        {
            DialogResult result = await dialogService
                .ShowModalDialog(Strings.clouddrive_desktop_enablesyncconfirmation,
                    Strings.clouddrive_desktop_enablesyncconfirmationextrainfo,
                    Strings.clouddrive_desktop_yes, 
                    Strings.clouddrive_desktop_no)
                .ConfigureAwait(false);
            return result;
        }
    }
}

/*
 * Signs the user out after a confirmation dialog shown over the preferences window. On
 * confirmation the steps run in order: sync is disabled through the app mode handler, the
 * preferences window is closed, and sign-out is awaited with a restart requested. A declined
 * dialog returns before any of them. The dialog's text and buttons come from GetUserConfirmation,
 * which the preferences window service calls with its dialog service.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using NullGuard;
using System;
using Autofac;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Resources;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.PreferencesWindow;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class DeregisterUserIntentHandler : AsyncIntentEventHandler<DeregisterUserIntent>
    {
        private readonly IPreferencesWindowService _preferencesWindowService;
        private readonly ICustomerSignOut _customerSignOut;
        private readonly IAppModeHandler _appModeHandler;

        public DeregisterUserIntentHandler([AllowNull] IPreferencesWindowService preferencesWindowService,
                                            [AllowNull] ICustomerSignOut customerSignOut,
                                            [AllowNull] IAppModeHandler appModeHandler)
        {
            if (preferencesWindowService == null)
            {
                throw new ArgumentNullException(nameof(preferencesWindowService));
            }
                        
            if (customerSignOut == null)
            {
                throw new ArgumentNullException(nameof(customerSignOut));
            }
            
            if (appModeHandler == null)
            {
                throw new ArgumentNullException(nameof(appModeHandler));
            }
            
            _preferencesWindowService = preferencesWindowService;
            _customerSignOut = customerSignOut;
            _appModeHandler = appModeHandler;
        }

        protected override async Task ExecuteAsync(DeregisterUserIntent value)
        {
            var userConfirmation = await _preferencesWindowService
                                  .ShowModalDialog(GetUserConfirmation)
                                  .ConfigureAwait(false);

            // Anything but the positive button, including cancel, counts as declined and leaves
            // sync and the session untouched.
            var isConfirmed = userConfirmation == DialogResult.PositiveActionClicked;
            if (!isConfirmed)
            {
                return;
            }
            
            // Sync is disabled first, before the window closes and sign-out begins; reordering
            // would let sign-out start while sync is still enabled.
            _appModeHandler.DisableSync();
            
            _preferencesWindowService.Close();

            // Passing true restarts the app once sign-out succeeds, so the sign-in window shows.
            await _customerSignOut.SignOut(shouldRestart: true)
                                  .ConfigureAwait(false);
        }

        /// <summary>
        /// Passed as a method group to ShowModalDialog, it returns whatever the dialog service
        /// reports, with OK as the positive button and Cancel as the other.
        /// </summary>
        private static async Task<DialogResult> GetUserConfirmation(IDialogService dialogService)
            => await dialogService.ShowModalDialog(
                Strings.clouddrive_desktop_preferences_signout_dialog_title,
                Strings.clouddrive_desktop_signout_message,
                Strings.clouddrive_desktop_preferences_okButton,
                Strings.clouddrive_desktop_cancel
            ).ConfigureAwait(false);
    }
}

/*
 * Handles the show-preferences intent by asking the preferences window service to show its window.
 * The intent's contents are not read.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowPreferencesIntentHandler : IntentEventHandler<ShowPreferencesIntent>
    {
        private readonly IPreferencesWindowService _preferencesWindowService;

        public ShowPreferencesIntentHandler([AllowNull]IPreferencesWindowService preferencesWindowService)
        {
            // A null service is rejected at construction with ArgumentNullException rather than at
            // first use.
            _preferencesWindowService =
                preferencesWindowService ?? throw new ArgumentNullException(nameof(preferencesWindowService));
        }

        protected override void Execute([AllowNull]ShowPreferencesIntent value)
        {
            _preferencesWindowService.Show();
        }
    }
}

/*
 * Opens the selective sync window for a show-selective-sync-window intent, passing along the view
 * model and source the intent carries.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.SelectiveSync;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowSelectiveSyncWindowIntentHandler : IntentEventHandler<ShowSelectiveSyncWindowIntent>
    {
        private readonly ISelectiveSyncWindowService _selectiveSyncWindowService;

        public ShowSelectiveSyncWindowIntentHandler([AllowNull]ISelectiveSyncWindowService selectiveSyncWindowService)
        {
            // Null is rejected here despite AllowNull on the parameter, so Execute can use the
            // service without checking it.
            _selectiveSyncWindowService =
                selectiveSyncWindowService ?? throw new ArgumentNullException(nameof(selectiveSyncWindowService));
        }

        protected override void Execute([AllowNull]ShowSelectiveSyncWindowIntent value)
        {
            _selectiveSyncWindowService.Show(value.SelectiveSyncWindowViewModel, value.Source);
        }
    }
}

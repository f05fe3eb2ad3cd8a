/*
 * Closes the selective sync window when a close intent arrives by calling the selective sync
 * window service; the intent's contents are ignored.
 */
using Amazon.CloudDrive.Services.Events.EventHandlers;
using NullGuard;
using System;
using Amazon.CloudDrive.UI.SelectiveSync;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class CloseSelectiveSyncWindowIntentHandler : IntentEventHandler<CloseSelectiveSyncWindowIntent>
    {
        private readonly ISelectiveSyncWindowService _selectiveSyncWindowService;

        /// <summary>
        /// With [AllowNull] suppressing NullGuard's injected check, the explicit test below is what
        /// rejects a null service with ArgumentNullException.
        /// </summary>
        public CloseSelectiveSyncWindowIntentHandler([AllowNull]ISelectiveSyncWindowService selectiveSyncWindowService)
        {
            if (selectiveSyncWindowService == null)
            {
                throw new ArgumentNullException(nameof(selectiveSyncWindowService));
            }

            _selectiveSyncWindowService = selectiveSyncWindowService;
        }

        protected override void Execute(CloseSelectiveSyncWindowIntent value)
        {
            _selectiveSyncWindowService.Close();
        }
    }
}

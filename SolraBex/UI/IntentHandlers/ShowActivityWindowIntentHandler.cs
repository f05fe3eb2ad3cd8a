/*
 * Forwards a show intent to the activity window service; the handler holds no state besides that
 * service and records no metric.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.ActivityWindow;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowActivityWindowIntentHandler : IntentEventHandler<ShowActivityWindowIntent>
    {
        private readonly IActivityWindowService _activityWindowService;

        /// <summary>
        /// A null service is rejected at construction with ArgumentNullException rather than
        /// failing on the first intent.
        /// </summary>
        public ShowActivityWindowIntentHandler([NotNull] IActivityWindowService activityWindowService)
        {
            if (activityWindowService == null)
                throw new ArgumentNullException(nameof(activityWindowService),
                    $"[NullGuard] {nameof(activityWindowService)} is null.");

            _activityWindowService = activityWindowService;
        }

        /// <summary>
        /// Shows the activity window. Any check for an already open window is left to the window
        /// service.
        /// </summary>
        protected override void Execute(ShowActivityWindowIntent value)
        {
            // The intent's contents are not read, so every intent opens the same window.
            _activityWindowService.Show();
        }
    }
}

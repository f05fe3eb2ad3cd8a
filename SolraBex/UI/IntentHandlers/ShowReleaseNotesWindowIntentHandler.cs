/*
 * Records which source opened the release notes as a health metric keyed by that source, then
 * shows the release notes window.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowReleaseNotesWindowIntentHandler : IntentEventHandler<ShowReleaseNotesWindowIntent>
    {
        private readonly IReleaseNotesWindowService _releaseNotesWindowService;

        /// <summary>
        /// A null window service fails construction with ArgumentNullException.
        /// </summary>
        public ShowReleaseNotesWindowIntentHandler([NotNull] IReleaseNotesWindowService releaseNotesWindowService)
        {
            if (releaseNotesWindowService == null)
                throw new ArgumentNullException(nameof(releaseNotesWindowService),
                    $"[NullGuard] {nameof(releaseNotesWindowService)} is null.");

            _releaseNotesWindowService = releaseNotesWindowService;
        }

        protected override void Execute(ShowReleaseNotesWindowIntent value)
        {
            // A missing source is reported as "Unknown" because the metric dictionary cannot have
            // a null key.
            var source = value.Source ?? "Unknown";
            // The metric is added before Show, so it is counted even if showing the window throws.
            // For example, an intent with a null Source records the single entry "Unknown" with a
            // count of 1.
            App.AddHealthMetric(HealthMetrics.WindowOpened.ReleaseNotes.ToString(), new Dictionary<string, long>() { { source, 1 } });
            _releaseNotesWindowService.Show();
        }
    }
}

/*
 * Handles a request to show the auto-connect prompt for a drive by passing its details to the
 * shared window queue, which decides when the prompt is displayed.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowAutoConnectWindowIntentHandler : IntentEventHandler<ShowAutoConnectWindowIntent>
    {
        private readonly IWindowQueue<DriveDetails> _autoConnectWindowQueue;

        public ShowAutoConnectWindowIntentHandler([NotNull] IWindowQueue<DriveDetails> autoConnectWindowQueue)
        {
            if (autoConnectWindowQueue == null)
                throw new ArgumentNullException(nameof(autoConnectWindowQueue),
                    $"[NullGuard] {nameof(autoConnectWindowQueue)} is null.");

            _autoConnectWindowQueue = autoConnectWindowQueue;
        }

        /// <summary>
        /// Execute is async void, so the handler returns to its caller at the first await rather
        /// than waiting for ShowNext to finish.
        /// </summary>
        protected override async void Execute(ShowAutoConnectWindowIntent value)
        {
            await _autoConnectWindowQueue.ShowNext(value.DriveDetails).ConfigureAwait(false);
        }
    }
}

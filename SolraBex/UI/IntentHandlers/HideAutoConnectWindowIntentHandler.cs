/*
 * Handles a request to hide the auto-connect prompt for a drive path. If the prompt currently on
 * screen is for that volume it is closed; otherwise the first queued prompt for that volume is
 * dropped so it is never shown.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.AutoConnectWindow;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class HideAutoConnectWindowIntentHandler : IntentEventHandler<HideAutoConnectWindowIntent>
    {
        private readonly IAutoConnectWindowService _autoConnectWindowService;
        private readonly IWindowQueue<DriveDetails> _autoConnectWindowQueue;

        /// <summary>
        /// Both the window service and the window queue are required; a null argument throws
        /// ArgumentNullException.
        /// </summary>
        public HideAutoConnectWindowIntentHandler([NotNull] IAutoConnectWindowService autoConnectWindowService,
            [NotNull] IWindowQueue<DriveDetails> autoConnectWindowQueue)
        {
            if (autoConnectWindowService == null)
                throw new ArgumentNullException(nameof(autoConnectWindowService),
                    $"[NullGuard] {nameof(autoConnectWindowService)} is null.");
            if (autoConnectWindowQueue == null)
                throw new ArgumentNullException(nameof(autoConnectWindowQueue),
                    $"[NullGuard] {nameof(autoConnectWindowQueue)} is null.");

            _autoConnectWindowService = autoConnectWindowService;
            _autoConnectWindowQueue = autoConnectWindowQueue;
        }

        protected override void Execute(HideAutoConnectWindowIntent value)
        {
            // Volumes are compared to the path ignoring case. A missing current entry or a null
            // Volume counts as no match and falls through to the queue removal.
            if (_autoConnectWindowQueue.Current?.Volume?.Equals(value.Path, StringComparison.OrdinalIgnoreCase) ?? false) {
                _autoConnectWindowService.Close();
            } else {
                // Only the first matching queued entry is removed, so a duplicate entry for the
                // same volume stays queued.
                _autoConnectWindowQueue.RemoveFirst(d => d.Volume?.Equals(value.Path, StringComparison.OrdinalIgnoreCase) ?? false);
            }
        }
    }
}

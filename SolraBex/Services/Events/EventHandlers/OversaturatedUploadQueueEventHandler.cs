/*
 * Offers an upsell dialog when the upload queue reports oversaturation, with at most one attempt
 * in flight at a time. OnNextCore takes a lock and runs the checks and the dialog on a thread-pool
 * task. A continuation then logs any failure and decides whether to release the lock. The lock is
 * released only while IsSatisfied is false, so once that returns true the lock stays held and
 * later events are ignored.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.UpsellWindow;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public sealed class OversaturatedUploadQueueEventHandler : ConditionalCloudDriveEventHandler<OversaturatedUploadQueueEvent>
    {
        /// <summary>
        /// Overlap guard: while it is held, OnNextCore drops incoming events without starting
        /// another attempt.
        /// </summary>
        private long _execLock;

        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly IUpsellWindowService _upsellWindowService;

        public OversaturatedUploadQueueEventHandler(
            ICustomerSettings customerSettings,
            IAppSettings appSettings,
            ILocalization localization,
            IUpsellWindowService upsellWindowService)
            : base(customerSettings)
        {
            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (localization == null)
            {
                throw new ArgumentNullException(nameof(localization));
            }

            if (upsellWindowService == null)
            {
                throw new ArgumentNullException(nameof(upsellWindowService));
            }

            _appSettings = appSettings;
            _localization = localization;
            _upsellWindowService = upsellWindowService;
        }

        protected override ConditionalEventHandlerKey Key => ConditionalEventHandlerKey.OversaturatedUploadQueueEventHandler;

        protected override void OnNextCore(OversaturatedUploadQueueEvent value)
        {
            if (Interlock.TryLock(ref _execLock))
            {
                // The attempt runs off the event thread, so waiting on the dialog does not hold up
                // event delivery. The continuation runs whether the task faulted or completed.
                Task.Run(TryShowUpsellWindow).ContinueWith(
                    t =>
                    {
                        if (t.Exception != null)
                        {
                            App.Logger.Error(t.Exception, "An error occurred while trying to display the upsell (OversaturatedUploadQueueEventHandler) window.");
                        }

                        // Releasing the lock only when the handler is unsatisfied means a skipped
                        // check or a failure lets a later event try again.
                        if (!IsSatisfied())
                        {
                            Interlock.Unlock(ref _execLock);
                        }
                    });
            }
        }

        /// <summary>
        /// Each early return below skips Satisfy, which leaves the handler open for the next
        /// oversaturation event.
        /// </summary>
        private async Task TryShowUpsellWindow()
        {
            if (_appSettings.UpsellWindowEnabled == false)
            {
                return;
            }

            // The upsell feature must be present and Enabled. A missing key counts as off, and the
            // ContainsKey test ensures the indexer is read only for a present key.
            if (CustomerSettings.AccountFeatures.ContainsKey(AccountFeatureName.Upsell) == false ||
                CustomerSettings.AccountFeatures[AccountFeatureName.Upsell] != AccountFeatureState.Enabled)
            {
                return;
            }

            // Inside the European Union the dialog needs the separate EU setting as well as the
            // general one.
            if (_localization.IsEuropeanUnion && _appSettings.UpsellEnabledInEuropeanUnion == false)
            {
                return;
            }

            await _upsellWindowService.ShowDialog(UpsellType.OversaturatedUploadQueue).ConfigureAwait(false);
            // Reached only after the dialog task completes without throwing. An exception skips
            // this call and surfaces in the continuation's logging.
            Satisfy();
        }
    }
}
